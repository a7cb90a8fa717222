/*
 * Extension helpers over string-keyed dictionaries, plus GUID text and array joining. The Get and
 * GetString lookups return a typed default (0, "" or null) for a null dictionary, a blank key or a
 * missing key instead of indexing into the map. With ignoreCase they first resolve the stored
 * spelling of the key through HaveKey. Keys given to the non-generic HaveKey and to GetString may
 * list alternatives separated by "|" or ",", tried left to right. ToClass, ToDic and CopyData move
 * values between dictionaries and objects by matching property or field names, and ToClass<T>
 * converts each value through ChangeType, which compares the short lowercase type names from
 * GetShortType.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using MidaLia.data;
using MidaLia.json;

namespace MidaLia.lang
{
    public static class Core
    {
        /// <summary>
        /// 获取UUID
        /// </summary>
        /// <returns>An string</returns>
        public static string GenUUID()
        {
            // Removing the hyphens from the standard GUID text leaves 32 hexadecimal characters.
            return Guid.NewGuid().ToString().Replace("-", string.Empty);
        }
        /// <summary>
        /// 获取UUID
        /// </summary>
        /// <returns>An string</returns>
        public static string UUID()
        {
            // Same result as GenUUID: 32 hexadecimal characters with no hyphens.
            return Guid.NewGuid().ToString().Replace("-", string.Empty);
        }
        /// <summary>
        /// 获取object
        /// </summary>
        /// <param name="map"></param>
        /// <param name="key"></param>
        /// <param name="ignoreCase">忽略大小写</param>
        /// <returns></returns>
        public static object Get(this Dictionary<string, object> map, string key, bool ignoreCase)
        {
            // The resolved key is whatever spelling the map actually stores. A key that matches
            // nothing becomes null, and the next call then returns null for it.
            if (ignoreCase) key = map.HaveKey(key);
            return map.Get(key);
        }
        /// <summary>
        /// Returns null for a null map, an empty key or a missing key. A key that is present may
        /// still hold null, and that null is returned as stored.
        /// </summary>
        public static object Get( this Dictionary<string, object> map,string key)
        {
            if (map == null) return null;
            if (string.IsNullOrEmpty(key)) return null;
            if (!map.ContainsKey(key)) return null;
            return map[key];
        }
        /// <summary>
        /// 获取object
        /// </summary>
        /// <param name="dic"></param>
        /// <param name="key"></param>
        /// <param name="ignoreCase">忽略大小写</param>
        /// <param name="type">类型</param>
        /// <returns></returns>
        public static object Get(this Dictionary<string, object> dic, string key, bool ignoreCase, Type type)
        {
            // The fallback value depends on the requested type: a boxed int 0 for any value type,
            // "" for string, and null for every other type.
            Func<object> NullValue = () =>
            {
                object v = null;
                if (type.IsValueType) v = 0;
                if (type == typeof(string)) v = "";
                return v;
            };
            // A null dictionary returns the fallback before any key resolution is attempted.
            if (dic == null) return NullValue.Invoke();

            if (ignoreCase) key = dic.HaveKey(key);
            // A blank key gives the fallback rather than a lookup.
            if (key.IsBlank()) return NullValue.Invoke();
            // A key that is present but holds null is treated the same as a missing key.
            if (!dic.ContainsKey(key) || dic.Get(key) == null) return NullValue.Invoke();

            // Strings go through GetString, so a stored object that is not a string or a value
            // type comes back as its JSON text.
            if (type == typeof(string))
                return dic.GetString(key);
            // Int goes through Get<int>, which uses Convert.ChangeType; a stored "42", for
            // example, becomes 42.
            if (type == typeof(int))
                return dic.Get<int>(key);
            if (type.IsValueType)
                return Convert.ChangeType(dic.Get(key), type);

            /////集合
            if (typeof(Dictionary<string, object>).IsAssignableFrom(type))
            {
                string json = dic.GetString(key);
                return json.fromJson<Record>();
            }
            // Other classes take the same JSON round trip and are then built by ToClass, so the
            // stored value can be any object whose member names match the target's properties.
            if (type.IsClass) //对象
            {
                string json = dic.GetString(key);
                Record vo = json.fromJson<Record>();
                return ((Dictionary<string, object>)vo).ToClass(type);
            }

            // Types that are neither classes nor value types, such as interfaces, come back as
            // null.
            return null;
        }


        /// <summary>
        /// 获取object
        /// </summary>
        /// <param name="map"></param>
        /// <param name="key"></param>
        /// <param name="ignoreCase">忽略大小写</param>
        /// <returns></returns>
        public static T Get<T>(this Dictionary<string, object> dic, string key, bool ignoreCase)
        {
            // HaveKey resolves the stored spelling of the key, so "NAME" finds an entry stored as
            // "Name".
            if (ignoreCase) key = dic.HaveKey(key);
            return dic.Get<T>(key);
        }
        /// <summary>
        /// 获取object
        /// </summary>
        /// <param name="dic"></param>
        /// <param name="key"></param>
        /// <returns></returns>
        public static T Get<T>(this Dictionary<string, object> dic, string key)
        {
            // Each of the three fallback branches builds the same default: 0 for a value type,
            // converted to T (so 0 becomes 0.0 when T is double), "" for string, and null for any
            // other T. A value that is present is converted with Convert.ChangeType, so "3"
            // becomes 3 when T is int.
            Object obj = null;
            if (dic == null || key.IsBlank())
            {
                if (typeof(T).IsValueType) obj = 0;
                if (typeof(T) == typeof(string)) obj = "";
                return (T)Convert.ChangeType(obj, typeof(T));
            }
            else if (!dic.ContainsKey(key))
            {
                if (typeof(T).IsValueType) obj = 0;
                if (typeof(T) == typeof(string)) obj = "";
                return (T)Convert.ChangeType(obj, typeof(T));
            }
            else if (dic[key] == null)
            {
                if (typeof(T).IsValueType) obj = 0;
                if (typeof(T) == typeof(string)) obj = "";
                return (T)Convert.ChangeType(obj, typeof(T));
            }
            else
                return (T)Convert.ChangeType(dic[key], typeof(T));
        }
        /// <summary>
        /// 获取字符串
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="map"></param>
        /// <param name="key"></param>
        /// <returns></returns>
        public static string GetString<T>(this Dictionary<string, T> map, string key)
        {
            // Looks the key up with its exact spelling; no case folding is applied.
            return map.GetString(key, false);
        }
        
        /// <summary>
        /// Returns the value of the first key, in enumeration order, that the pattern matches, or
        /// "" when no key matches.
        /// </summary>
        public static string GetString<T>(this Dictionary<string, T> dic, Regex reg)
        {
            if (dic == null) return "";
            if (reg == null) return "";
            // When nothing matches, FirstOrDefault yields a default pair whose Key is null.
            var k = dic.FirstOrDefault(x => reg.IsMatch(x.Key));
            if (k.Key.IsBlank()) return "";
            return dic.GetString(k.Key);
        }
        /// <summary>
        /// 获取字符串
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="map"></param>
        /// <param name="key"></param>
        /// <param name="ignoreCase"></param>
        /// <returns></returns>
        public static string GetString<T>(this Dictionary<string, T> map, string key, bool ignoreCase)
        {
            // Returns "" when the map is null or empty, or when the key is blank.
            if (!(map != null && map.Count >= 1 && !key.IsBlank())) return "";
            // A key such as "mobile|phone" is split into its alternatives. Each is tried in turn,
            // and the first result that HasValue accepts is returned.
            var skey = Regex.Split(key, @"\||,");
            if (skey.Length == 1)
            {
                if (ignoreCase)
                {
                    // The generic HaveKey tries an exact match first and then a case-insensitive
                    // one. It does not split the key on separators.
                    key = map.HaveKey<T>(key);
                    if (key.IsBlank()) return "";
                }
                else
                {
                    // ContainsKey is the only new test here, because null and blank were already
                    // rejected above.
                    if (!(map != null && !key.IsBlank() && map.ContainsKey(key))) return "";
                }
                T v = map[key];
                if (v == null) return "";
                // Strings and value types are returned through ToString (3.5 gives "3.5", true
                // gives "True"). Any other object is serialized with toJson.
                if (v is string || v.GetType().IsValueType) return v.ToString();
                return v.toJson();
            }
            else
            {
                foreach (var k in skey)
                {
                    // Each alternative recurses. Because a part contains no separator, it takes
                    // the single-key branch.
                    var vr = map.GetString(k, ignoreCase);
                    if (vr.HasValue()) return vr;
                }
                return "";
            }
        }
        /// <summary>
        /// 设置字典值,若存在则覆盖,不存在则新建
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="dic"></param>
        /// <param name="key"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        public static Dictionary<string, T> Put<T>( this Dictionary<string, T> dic, string key, T value)
        {
            // A blank key returns the dictionary unchanged, even when that dictionary is null.
            if (key.IsBlank()) return dic;
            // A null dictionary is replaced by a new one, so callers must keep the returned
            // reference.
            if (dic == null) dic = new Dictionary<string, T>();
            // An existing key is overwritten and a new key is added; in both cases the value is
            // stored.
            if (dic.ContainsKey(key))
                dic[key] = value;
            else
                dic.Add(key, value);
            return dic;
        }
        /// <summary>
        /// 设置字典值,若存在则覆盖,不存在则新建
        /// </summary>
        /// <param name="dic"></param>
        /// <param name="key"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        public static Dictionary<string, object> Put(this Dictionary<string, object> dic, string key, object value)
        {
            // Forwards to the generic Put; the blank-key check matches the one there.
            if (key.IsBlank()) return dic;
            return dic.Put<object>(key, value);
        }
        /// <summary>
        /// 是否有键,忽略大小写
        /// </summary>
        /// <param name="dic"></param>
        /// <param name="key"></param>
        /// <returns></returns>
        public static string HaveKey(this Dictionary<string, object> dic, string key)
        {
            // Comparison lowercases both sides, and the method returns the key exactly as the
            // dictionary stores it. With alternatives, an earlier alternative wins: "id|code" on
            // {Code, Id} returns "Id".
            if (dic == null || key.IsBlank()) return null;
            var skey = Regex.Split(key, @"\||,");
            if (skey.Length == 1)
            {
                var k = dic.FirstOrDefault(x => x.Key.ToLower() == key.ToLower());
                if (k.Key.HasValue()) return k.Key;
            }
            else
            {
                foreach (var sk in skey)
                {
                    var k = dic.FirstOrDefault(x => x.Key.ToLower() == sk.ToLower());
                    if (k.Key.HasValue()) return k.Key;
                }

            }
            return null;
        }
        /// <summary>
        /// Unlike the object-map overload, this one prefers an exact match, then the first
        /// case-insensitive match in enumeration order, and it treats "a|b" as one literal key.
        /// </summary>
        public static string HaveKey<T>(this Dictionary<string, T> dic, string key)
        {
            if (dic == null || key.IsBlank()) return null;
            if (dic.ContainsKey(key)) return key;
            var dr = dic.Where(x => x.Key.ToLower() == key.ToLower());
            if (dr.Any()) return dr.FirstOrDefault().Key;
            return null;
        }
        /// <summary>
        /// Builds a T through its parameterless constructor. It then sets each public property
        /// whose name matches a map key regardless of case, converting the value through
        /// ChangeType.
        /// </summary>
        public static T ToClass<T>(this Dictionary<string, object> map)
        {
            Dictionary<string, string> lkeys = new Dictionary<string, string>();
            Type type = typeof(T);
            Object v = Activator.CreateInstance(type); //构建对象
            foreach (string key in map.Keys)
                lkeys.Put(key.ToLower(), key);
            PropertyInfo[] props = type.GetProperties(); //获取现有属性

            foreach (PropertyInfo p in props)
            {
                if (lkeys.ContainsKey(p.Name.ToLower()))
                {
                    var key = lkeys[p.Name.ToLower()];
                    var val = map[key];
                    // A null or empty-text value leaves the property at its initial value.
                    // A property without a setter is left as it is.
                    if (p.CanWrite && val != null && val.ToString().HasValue())
                        p.SetValue(v, ChangeType(val, p.PropertyType), null);
                }
            }
            return (T)v;
        }
        /// <summary>
        /// 转换成对象
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="dic"></param>
        /// <returns></returns>
        public static object ToClass<T>(this Dictionary<string, T> dic, Type type)
        {
            // Returns null for a null or empty dictionary, and for a type that is not a class.
            if (dic == null || dic.Count < 1) return null;
            if (!type.IsClass) return null;
            //实例化对象
            Object v = Activator.CreateInstance(type); //构建对象
            PropertyInfo[] props = type.GetProperties(); //获取现有属性
            foreach (PropertyInfo pro in props)
            {
                // Takes the first key in enumeration order that equals the property name under
                // current-culture case-insensitive comparison.
                var key = dic.Keys.FirstOrDefault(x => string.Equals(x, pro.Name, StringComparison.CurrentCultureIgnoreCase));
                // A null value or a property without a setter leaves the property as it is.
                if (!string.IsNullOrEmpty(key) && dic[key] != null && pro.CanWrite)//存在
                {
                    // This uses Convert.ChangeType directly rather than the ChangeType helper, so
                    // the helper's blank and bool rules do not apply here.
                    pro.SetValue(v, Convert.ChangeType(dic[key], pro.PropertyType), null);
                }
            }
            return v;
        }
        /// <summary>
        /// 把类转换成dict
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="o"></param>
        /// <returns></returns>
        public static Dictionary<string, object> ToDic<T>(T o) where T : class
        {
            // Any IEnumerable, including a string, returns null instead of a dictionary.
            if (o is System.Collections.IEnumerable) return null;
            var map = new Dictionary<string, object>();
            // 拿到类的类型
            var type = o.GetType();
            // 使用类型获取到该类的字段
            var fieldInfos = type.GetFields(BindingFlags.NonPublic | BindingFlags.Public |
                                            BindingFlags.Instance);
            // 遍历这些字段
            foreach (var fieldInfo in fieldInfos)
            {
                // 获取到字段的值
                var val = fieldInfo.GetValue(o);
                // A field name of the form "<Age>k__BackingField" is reduced to "Age", so
                // auto-properties appear under their property names.
                var x = Regex.Match(fieldInfo.Name, @"<(\w*)>");
                if (x.Success)
                {
                    // Put overwrites, so when a field and a property share a name, whichever comes
                    // later keeps its value.
                    map.Put(x.Groups[1].Value, val);
                    continue;
                }
                // 以字段的名字为键, 以字段的值为值, 存储进字典
                map.Put(fieldInfo.Name, val);
            }
            return map;
        }
      
        /// <summary>
        /// 数组转字符串
        /// </summary>
        /// <param name="array"></param>
        /// <param name="_separate">分隔符</param>
        /// <param name="_wrap">包裹符</param>
        /// <returns></returns>
        public static string ArrayToString(object array, string _separate, string _wrap)
        {
            // Only string arrays, List<string> and ArrayList are joined; any other type returns
            // "". An empty separator becomes "," and an empty wrap becomes nothing.
            if (array == null) return "";
            if (string.IsNullOrEmpty(_separate)) _separate = ",";
            if (string.IsNullOrEmpty(_wrap)) _wrap = "";
            StringBuilder sb = new StringBuilder();
            Type t = array.GetType();
            // Arrays are read as string[].
            if (t.IsArray) //数组
            {
                string[] sarray = (string[])array;
                foreach (string s in sarray)
                    sb.Append(_wrap + s + _wrap + _separate);
            }
            // The type must match List<string> exactly, so a subclass of it is not joined.
            if (t == typeof(List<string>))
            {
                List<string> sarray = (List<string>)array;
                foreach (string s in sarray)
                    sb.Append(_wrap + s + _wrap + _separate);
            }
            if (t == typeof(ArrayList))
            {
                ArrayList arr = (ArrayList)array;
                foreach (object s in arr)
                    sb.Append(_wrap + (string)s + _wrap + _separate);
            }
            // Every element leaves a trailing separator, which is cut off here: ["a","b"] with ","
            // and "'" builds "'a','b'," and returns "'a','b'".
            return sb.Length > 0 ? sb.ToString().Substring(0, sb.Length - _separate.Length) : "";
        }
        /// <summary>
        /// 转换成Dict
        /// </summary>
        /// <param name="dlist"></param>
        /// <param name="propName">主键</param>
        /// <returns></returns>
        public static Dictionary<string, Dictionary<string, object>> Rever(List<Dictionary<string, object>> dlist, string propName)
        {
            // Indexes the rows by the text of propName. A later row with the same key replaces an
            // earlier one, and the method returns null when no row yields a key.
            if (dlist == null) return null;
            if (propName == null) return null;
            var dics= new Dictionary<string, Dictionary<string, object>>();
            foreach (var dic in dlist)
            {
                // propName may list alternatives separated by "|" or ",", as GetString accepts.
                var str = dic.GetString(propName);
                if (!str.isBlank())
                    dics.Put(str,dic);
            }
            if (dics.Count < 1) return null;
            return dics;
        }

        /// <summary>
        /// 拷贝类属性
        /// </summary>
        /// <param name="target"></param>
        /// <param name="source"></param>
        public static void CopyData(object target, object source)
        {
            // Copies only when both objects have exactly the same runtime type; otherwise nothing
            // happens.
            if (source.GetType().IsClass && source.GetType() == target.GetType())
            {
                var props = source.GetType().GetProperties();
                foreach (PropertyInfo prop in props)
                {
                    MethodInfo getter = prop.GetGetMethod();
                    MethodInfo setter = prop.GetSetMethod();
                    // Get-only or set-only properties are skipped.
                    if (getter == null || setter == null) continue;
                    object val = getter.Invoke(source, new Object[] { });
                    setter.Invoke(target, new object[] { val });
                }
            }
        }
        /// <summary>
        /// 类型转换
        /// </summary>
        /// <param name="obj"></param>
        /// <param name="type"></param>
        /// <returns></returns>
        public static object ChangeType(this object obj, Type type)
        {
            // Comparisons use the short lowercase names from GetShortType, such as "int", "bool"
            // and "datetime".
            var ctype = type.GetShortType();
            // Null or blank input gives false for bool, DateTime.MinValue for DateTime, a boxed
            // int 0 for any other value type, and null otherwise.
            if (obj == null || obj.ToString().IsBlank())
            {
                if (ctype == "bool") return false;
                if (ctype == "datetime") return DateTime.MinValue;
                if (type.IsValueType) return 0;
                return null;
            }
            if (obj.GetType() == type) return obj;
            var vtype = obj.GetShortType();
            // Types that share a short name are converted directly; Int64 to Int32, for example,
            // are both "int".
            if (vtype == ctype) return Convert.ChangeType(obj, type);
            // Only bool has conversion rules of its own. Every other target goes through
            // Convert.ChangeType.
            switch (ctype)
            {
                case "bool":
                    {
                        if (vtype == "null") return false;
                        // Any text other than "0" is true, so "false" gives true and "0" gives
                        // false.
                        if (vtype == "string")
                        {
                            var s = obj.ToString();
                            if (s.Length > 0 && !s.Equals("0")) return true;
                            return false;
                        }
                        // Numbers of any type are compared with zero as numbers, so 0L and 0.0 are false.
                        if (obj.GetType().IsValueType) return !(obj.GetType().IsPrimitive || obj is decimal ? Convert.ToDouble(obj) == 0 : obj.Equals(0));
                        // A reference-typed value that is not a string is returned as it is.
                        return obj;
                    }
                default:
                    return Convert.ChangeType(obj, type);
            }
        }
        /// <summary>
        /// 获取类
        /// </summary>
        /// <param name="type"></param>
        /// <returns></returns>
        public static string GetShortType(this Type type)
        {
            // Takes the last dot-separated part of the lowercased full name: typeof(int) gives
            // "system.int32", which becomes "int32" and then "int"; typeof(DateTime) gives
            // "datetime".
            var vts = type.ToString().ToLower().Split('.');
            var vt = vts[vts.Length - 1];
            // Any name starting with "int" (int16, int32, int64) becomes "int", and "boolean"
            // becomes "bool".
            if (Regex.IsMatch(vt, @"^int\d*", RegexOptions.IgnoreCase)) vt = "int";
            if (Regex.IsMatch(vt, @"^bool\d*", RegexOptions.IgnoreCase)) vt = "bool";
            return vt;
        }

        public static string GetShortType(this object obj)
        {
            return obj.GetType().GetShortType();
        }
    }
}
