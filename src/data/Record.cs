/*
 * Record is a string-keyed dictionary of loosely typed values, used as a flexible row or parameter
 * bag. It is filled from dictionaries, JSON text, anonymous objects or beans through Parse and
 * ParseBean. Its lookups tolerate missing keys, alternative key lists, positions and case
 * differences. Merge, Filter, ReName and ToLower reshape it in place. Turn indexes a list of
 * records by one field, and CopyTo writes values back onto an object's properties. Put replaces
 * existing keys, so later writes win wherever records are combined.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using MidaLia.lang;
using MidaLia.bean;
using MidaLia.json;
using Microsoft.Practices.EnterpriseLibrary.Common.Utility;
using System.Text.RegularExpressions;
using System.Reflection;

namespace MidaLia.data
{
    public class Record : Dictionary<string, object> {

        public Record() { }
	  
	    public Record(Dictionary<string, object> dic)
	    {
		    foreach (KeyValuePair<string, object> kv in dic) {
		    	Put(kv.Key, kv.Value);
		    }		
	    }

        //使用匿名对象构造Record 如 new Record(new {age = 20, name = "tom"})
        public Record(dynamic anonymous)
        {
            // Each public property is read through its getter and stored with case-insensitive
            // Put. A property whose name differs only in case from an earlier one therefore
            // overwrites it instead of adding a key.
            PropertyInfo[] ps = anonymous.GetType().GetProperties();

            foreach (PropertyInfo p in ps)
            {
                MethodInfo mi = p.GetGetMethod();
                Put(p.Name, mi.Invoke(anonymous, new object[] { }), true);
            }
        }
	

	    public Record(string source) {
	    	// Text not wrapped in braces leaves the record empty.
	    	if (source.StartsWith("{") && source.EndsWith("}"))
	    	{
	    		Merge(Json.fromJson<Record>(source));
	    	}	
	    }
	
	    public Dictionary<string, object> GetDic() {
		    return this;
	    }

        public String GetString(String key)
        {
            // The key may list alternatives separated by | or a comma, and the first with a value
            // wins. For example, "name|title" returns title when name is empty, and "" when
            // neither has a value.
            string[] keys = Regex.Split(key, "\\||,");
            if (keys.Length == 1) return Core.GetString(this, key);
            foreach (string k in keys)
            {
                string v = Core.GetString(this, k);
                if (Strings.HasValue(v)) return v;
            }
            return "";
        }

        public String GetString(String key, bool ignoreCase)
        {
            string[] keys = Regex.Split(key, "\\||,");
            if (keys.Length == 1) return Core.GetString(this, key, ignoreCase);
            foreach (string k in keys)
            {
                string v = Core.GetString(this, k, ignoreCase);
                if (Strings.HasValue(v)) return v;
            }
            return "";
        }

        public string GetString(int index)
        {
            // Position follows the dictionary's enumeration order, which is not guaranteed to
            // match insertion order once keys have been removed.
            object o = this.Get(index);
            if (o == null) return "";
            // Strings and value types use ToString; any other object is serialized to JSON text.
            if (o is string)
                return o.ToString();
            else if (o.GetType().IsValueType)
                return o.ToString();
            else
                return Json.toJson(o);
        }

        public object Get(string key)
        {
            if (String.IsNullOrEmpty(key)) return null;
            if (this.ContainsKey(key))
                return this[key];
            return null;
        }


        public object Get(string key, bool ignoreCase)
        {
            // With ignoreCase set, keys are compared in lower case. If several keys match, the
            // first in enumeration order is used.
            var k = this.Keys.Where(x => ignoreCase ? x.ToLower().Equals(key.ToLower()) : x.Equals(key));
            if(key.Length == 0) return null;
            return k.Select(s => this[s]).FirstOrDefault();
           
        }

        public object Get(int index)
        {
            int i = 0;
            foreach (String s in this.Keys)
            {
                if (i.Equals(index))
                    return this[s];
                i++;
            }
            return null;
        }


        public object Get(int index, Type type)
        {
            string k = "";
            int i = 0;
            foreach (String s in this.Keys)
            {
                if (i.Equals(index))
                {
                    k = s; break;
                }
                i++;
            }
            return Core.Get(this, k, false, type);
        }


        public Record Put(string key, object value)
        {
		    if (String.IsNullOrEmpty(key)) return this;		
		    // Remove then Add replaces the value under the same key. An empty key is ignored, and
		    // the record is returned for chaining.
		    if (this.ContainsKey(key))
                this.Remove(key);
            this.Add(key, value);        
		    return this;
	    }


        public Record Put(string key, object value, bool ignoreCase)
        {
		    if (String.IsNullOrEmpty(key)) return this;
		    if (ignoreCase) {
		    	// Every key equal to key ignoring case is updated and keeps its own spelling. For
		    	// example, with "Name" present, Put("NAME", 1, true) sets "Name" to 1. A new key
		    	// is added only when none matches.
		    	List<string> list = this.Keys.Where(x=> x.ToLower() == key.ToLower()).ToList();
		    	if(list.Count > 0)
				{
					foreach(string k in list) this[k] = value;
				}
                else
                   this.Add(key, value);
			    return this;
		    }else {
			    if (this.ContainsKey(key))
				    this[key] = value;
			    else this.Add(key, value);
			    return this;
		    }
	    }

        public int GetInt(int index)
        {
            object v = this.Get(index);
            if (v == null) return 0;
            int d;
            // Values that do not parse as an integer, such as "12.5", give 0, the same as a
            // missing key.
            if (int.TryParse(v.ToString(), out d))
            {
                return d;
            }
            return 0;
        }


        public int GetInt(String key)
        {
            String v = GetString(key);
            if (String.IsNullOrEmpty(v)) return 0;
            int d;
            if (int.TryParse(v, out d))
            {
                return d;
            }
            return 0;

        }

        public int GetInt(String key, bool ignoreCase)
        {
            String v = GetString(key, ignoreCase);
            if (String.IsNullOrEmpty(v)) return 0;
            int d;
            if (int.TryParse(v, out d))
            {
                return d;
            }
            return 0;

        }




        public Record Merge(Dictionary<string, object> dic)
	    {
		    if (dic == null) return this;
		    foreach (var k in dic.Keys)
		    {
			    // Put makes entries from dic overwrite existing entries with the same key.
			    Put(k, dic[k]);
		    }
		    return this;
	    }

        public static Record Turn(List<Record> rs)
        {
            return Turn(rs, "id");
        }

	    /// <summary>
	    /// Maps each record's propName value (default "id") to the record itself. A later record
	    /// with the same value replaces an earlier one. Records whose value is empty are dropped,
	    /// because Put ignores empty keys. Null is returned for an empty input or when nothing was
	    /// kept.
	    /// </summary>
	    public static Record Turn(List<Record> rs, String propName) {
		    if (rs == null || rs.Count < 1) return null;
		    Record _rs = new Record();
		    if (String.IsNullOrEmpty(propName))
			    propName = "id";
		    foreach(var r in rs)
		    {
			    _rs.Put(r.GetString(propName), r);
		    }
            if (_rs.Count < 1) return null;
		    return _rs;
	    }


        public void CopyTo<T>(T dest)
        {
            // Properties are taken from dest's runtime type. The stored value is assigned as is,
            // without conversion, so its type must fit the property.
            PropertyInfo[] props = dest.GetType().GetProperties(); //目标属性集合
            foreach (PropertyInfo prop in props)
            {
                string key = Core.HaveKey(this, prop.Name);
                if (Strings.IsBlank(key))
                {
                    continue;
                }

                prop.SetValue(dest, this.Get(key), null);
            }
        }

        public static Record ParseBean<T>(T bean)
        {
            Record r = new Record();

            // Uses the static type T, so properties that exist only on a derived runtime type are
            // not read. Non-public properties are listed, but only public getters are invoked, and
            // the rest yield null.
            PropertyInfo[] props = typeof(T).GetProperties(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic); //bean属性集合
            foreach (PropertyInfo prop in props)
            {
                object newValue = null;
                string propName = prop.Name;
                MethodInfo mi = prop.GetGetMethod();
                if (mi != null && mi.IsPublic)
                    newValue = mi.Invoke(bean, null);

                // A Column attribute can rename the key and supply a default when the value is
                // null. IsExt and ReadOnly properties are skipped entirely.
                Column col = (Column)Attribute.GetCustomAttribute(prop, typeof(Column));
                if (col != null)
                {
                    if (Strings.HasValue(col.Name))
                        propName = col.Name;
                    if ((col.Dvalue != null) && (newValue == null))
                        newValue = col.Dvalue;
                    if (col.IsExt || col.ReadOnly) //扩展属性和只读属性不写入
                    {
                        continue;
                    }
                }
                r.Put(propName, newValue);
            }

            return r;
        }

        /// <summary>
        /// 将一个对象 或者 匿名对象解析到 Record中
        /// </summary>
        public static Record Parse(object obj)
        {
            return Parse(obj, null);
        }
        public static Record Parse(object obj, Action<KeyValue<string, object>> callback)
        {
            if (obj == null) return null;
            Record retRecord = new Record();
            Type type = obj.GetType();
            // Value types are stored under "value", strings are parsed as JSON, and a Record is
            // returned as the same instance rather than a copy.
            if (type.IsValueType)
                return retRecord.Put("value", obj);
            else if (obj is string)
                return Json.fromJson<Record>((string)obj);
            else if (type == typeof(Record))
                return (Record)obj;

            if (type == typeof(Dictionary<string, object>))
            {
                foreach (var k in ((Dictionary<string, object>)obj).Keys)
                {
                    KeyValue<string, object> e = new KeyValue<string, object>()
                    {
                        Key = k,
                        Value = ((Dictionary<string, object>)obj)[k]
                    };
                    // The callback may change Key or Value before insertion; setting a blank key
                    // drops the entry.
                    if (callback == null)
                        retRecord.Add(e.Key, e.Value);
                    else
                    {
                        callback(e);
                        if (Strings.HasValue(e.Key))
                            retRecord.Add(e.Key, e.Value);
                    }
                }
                return retRecord;
            }

            // Non-generic classes other than arrays and anonymous types are read through their
            // public getters. A duplicate key makes Add throw.
            if ((type.IsClass && !type.IsGenericType && !type.IsArray) || Regex.IsMatch(type.FullName, "AnonymousType", RegexOptions.IgnoreCase))
            {
                PropertyInfo[] pis = type.GetProperties();
                foreach (PropertyInfo pi in pis)
                {
                    MethodInfo mi = pi.GetGetMethod();
                    if (mi != null && mi.IsPublic)
                    {
                        KeyValue<string, object> e = new KeyValue<string, object>()
                        {
                            Key = pi.Name,
                            Value = mi.Invoke(obj, new object[0])
                        };
                        if (callback == null)
                            retRecord.Add(e.Key, e.Value);
                        else
                        {
                            callback(e);
                            if (Strings.HasValue(e.Key))
                                retRecord.Add(e.Key, e.Value);
                        }
                    }
                }
            }
            else if (type.IsGenericType && type == typeof(List<string>))
            {
                // The list is read as alternating key and value items, and an odd count leaves the
                // last key with null. Example: ["a", "1", "b"] gives a = "1" and b = null. A
                // repeated key makes Add throw.
                int i = 0;
                var li = (List<string>)obj;
                while (i < li.Count)
                {
                    KeyValue<string, object> e = new KeyValue<string, object>()
                    {
                        Key = li[i],
                        Value = i + 1 < li.Count ? li[i + 1] : null
                    };
                    if (callback == null)
                        retRecord.Add(e.Key, e.Value);
                    else
                    {
                        callback(e);
                        if (Strings.HasValue(e.Key))
                            retRecord.Add(e.Key, e.Value);
                    }
                    i = i + 2;
                }
            }

            // The same pairing applies to string arrays. Other generic types and other arrays fall
            // through every branch and yield an empty record.
            if (type.IsArray && type == typeof(string[]))
            {
                int i = 0;
                string[] li = (string[])obj;
                while (i < li.Length)
                {
                    KeyValue<string, object> e = new KeyValue<string, object>()
                    {
                        Key = li[i],
                        Value = i + 1 < li.Length ? li[i + 1] : null
                    };
                    if (callback == null)
                        retRecord.Add(e.Key, e.Value);
                    else
                    {
                        callback(e);
                        if (Strings.HasValue(e.Key))
                            retRecord.Add(e.Key, e.Value);
                    }
                    i = i + 2;
                }
            }

            return retRecord;
        }

        public bool ReName(string oldkey, string newKey)
        {
            // Returns false without change when oldkey is missing or newKey already exists, so no
            // value is overwritten.
            if (this.ContainsKey(oldkey) && !this.ContainsKey(newKey))
            {
                this.Add(newKey, this[oldkey]);
                this.Remove(oldkey);
                return true;
            }
            return false;
        }

        public Record Filter(String keys)
        {
            String[] arr = keys.Split(',');
            foreach (String k in arr)
            {
                // Each comma-separated name is resolved through Core.HaveKey before removal. Names
                // that resolve to nothing are skipped.
                String key = Core.HaveKey(this, k);
                if (Strings.HasValue(key))
                    this.Remove(key);
            }
            return this;
        }

        public void Filter(Regex reg)
        {
            // Matching keys are copied into a list first, so the dictionary is not changed while
            // its Keys are being enumerated.
            List<String> keys = this.Keys.Where(key=> reg.IsMatch(key)).ToList();

            foreach (String word in keys)
                this.Remove(word);
        }

        public Dictionary<string, object> Match(String keys)
        {
            Dictionary<string, object> dic = new Dictionary<string, object>();
            String[] arr = keys.Split(',');
            foreach (String k in arr)
            {
                String key = Core.HaveKey(this, k);
                if (Strings.HasValue(key))
                    Core.Put(dic, key, this[key]);
            }
            return dic;
        }

        public Record Clone()
        {
            // The copy is shallow: reference-type values are shared with the original.
            Record rs = new Record();
            foreach (var o in this)
            {
                rs.Put(o.Key, o.Value);
            }
            return rs;
        }

        public Record ToLower()
        {
            if (this.Keys.Count < 1) return this;
            // Pairs each key with its lower-case form, then renames. A key whose lower-case form
            // already exists, such as "Name" beside "name", stays unchanged, because ReName
            // refuses to overwrite.
            KeyRename<string, string>[] _keys = this.Keys.Select(x => new KeyRename<string, string>(x, x.ToLower())).ToArray();
            _keys.ForEach(x => { this.ReName(x.old, x.key); });
            return this;
        }

    }
}
