/*
 * Keeps application settings in one static map shared across the process, each entry wrapped in a
 * ConfigItem that records its name, value and source. Settings come from a JSON file, read from a
 * given path, from Location through Reload, or from a path stored in appSettings; every top-level
 * key is then Put with source ConfigFile. Put also stores values set in code, replacing any entry
 * whose key differs only in case. GetValue and its shortcuts read entries back converted to the
 * requested type.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Configuration;
using System.Web;
using MidaLia.lang;
using MidaLia.json;
using MidaLia.data;

namespace MidaLia.web
{
    public class ConfigItem
    {
        public string Name { get; set; }
        public object Value { get; set; }
        public SourceDirection SourceDirection { get; set; } = SourceDirection.Memory;
    }
    /// <summary>
    /// 应用配置项
    /// </summary>
    public sealed class Configs
    {
        public static readonly Configs Instance;
        /// <summary>
        /// A single static map is shared by all threads; Put writes under a lock. Keys keep the casing
        /// they were first added with, but lookups through Put and GetValue ignore case.
        /// </summary>
        static ConcurrentDictionary<string, ConfigItem> _configs = new ConcurrentDictionary<string, ConfigItem>();

        public bool NoCache { get; set; } = false;

        public static string Location { get; set; }

        /// <summary>
        /// load from config file
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        public static bool LoadSettingsFromFile(string path)
        {
            if (File.Exists(path))
            {
                var fileData = path.fromFile();
                Record settings = Json.fromJson<Record>(fileData);
                if (settings == null)
                    return false;
                foreach (var kv in settings)
                {
                    Put(kv.Key, kv.Value, SourceDirection.ConfigFile);
                }
                return true;
            }
            else
                return false;
        }

        /// <summary>
        /// Location must be set first; a blank Location returns false without touching the stored
        /// settings.
        /// </summary>
        public static bool Reload()
        {
            if (Strings.isBlank(Location) )
            {
                return false;
            }
            return LoadSettingsFromFile(Location);
        }

        /// <summary>
        /// The appSettings entry, named "Settings" by default, holds the file path; a path
        /// containing "~" is mapped with Server.MapPath, which needs a current HTTP request.
        /// </summary>
        public static bool LoadSettingsFromWebConfig(string configNode)
        {
            if (string.IsNullOrEmpty(configNode))
                configNode = "Settings";
            string path = ConfigurationManager.AppSettings[configNode];
            if (path.Contains("~"))
            {
                path = HttpContext.Current.Server.MapPath(path);
            }
            if (File.Exists(path))
            {
                var fileData = path.fromFile();
                Record settings = Json.fromJson<Record>(fileData);
                if (settings == null)
                    return false;

                foreach (var kv in settings)
                {
                    Put(kv.Key, kv.Value, SourceDirection.ConfigFile);
                }
                return true;
            }
            else
                return false;
        }

        /// <summary>
        /// A missing key returns default(T): null for classes, 0 for int.
        /// </summary>
        public static T GetValue<T>(string key)
        {
            string storedKey = _configs.Keys.FirstOrDefault(x => x.ToLower().Equals(key.ToLower()));
            if (string.IsNullOrWhiteSpace(storedKey))
                return default;
            key = storedKey;

            // Non-string values are turned into text with ToString, so a stored 5 reads as "5".
            if (typeof(T) == typeof(string))
            {
                if (_configs[key].Value is string)
                    return  (T)_configs[key].Value;
                else
                {
                    object strValue = _configs[key].Value.ToString();
                    return  (T)strValue;
                }
            }
            else if (typeof(T).IsClass)
            {
                // Dictionaries are mapped onto T, a value already of type T is returned as is, and
                // anything else goes through Record.Parse before mapping.
                if (_configs[key].Value.GetType() == typeof(Dictionary<string, object>))
                    return Core.ToClass<T>((Dictionary<string, object>)_configs[key].Value);
                else
                {
                    if(_configs[key].Value.GetType() == typeof(T))
                        return (T)_configs[key].Value;
                    else
                        return Core.ToClass<T>((Dictionary<string, object>)Record.Parse(_configs[key].Value));
                }
            }
            
           // Value types are unboxed directly, so the stored value must be exactly T; a stored
           // long read as int throws InvalidCastException.
           return (T)_configs[key].Value;
        }

        public static string[] GetStringList(string key)
        {
            // This lookup and Exist match the key's stored casing exactly, unlike GetValue and
            // Put.
            if (_configs.ContainsKey(key))
            {
                ConfigItem configItem = _configs[key];
                // The value is round-tripped through JSON, so any JSON array value can come back
                // as string[].
                string value = configItem.Value.toJson();
                return value.fromJson<string[]>();
            }
            else
                return null;
        }

        public static string GetString(string key)
        {
            return GetValue<string>(key);
        }

        public static int GetInt(string key)
        {
            return GetValue<int>(key);
        }

        public static Configs Put(string prop, object value)
        {
            return Put(prop, value, SourceDirection.Memory);
        }

        public static Configs Put(string prop, object value, SourceDirection sd)
        {
            var item  = new ConfigItem
            {
                Name = prop,
                Value = value,
                SourceDirection = sd
            };
            // The lock makes the search for an existing key and the add or replace one step for
            // concurrent Put calls. Put("Port", 1) then Put("PORT", 2) keeps the key "Port" with
            // value 2.
            lock (_configs)
            {
                string storedKey = _configs.Keys.FirstOrDefault(x => x.ToLower() == prop.ToLower());
                if (string.IsNullOrWhiteSpace(storedKey))
                    _configs.TryAdd(prop, item);
                else
                    _configs[storedKey] = item;
            }
            return Instance;
        }
        public static bool Exist(string key)
        {
            return _configs.ContainsKey(key);
        }
    }

}
