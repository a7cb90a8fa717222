/*
 * Extends a string-keyed dictionary with lookups that return a default instead of throwing on a
 * missing key, and with a Put that ignores empty keys.
 */
using System;
using System.Collections.Generic;

namespace MidaLia.data
{
    /// <summary>
    /// 外开的公共字典类 如 HashMap<string>对象
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public class HashMap<T> : Dictionary<string, T>
    {
        /// <summary>
        /// 以指定的Key 获取Value,并转换为String 注意null对象
        /// </summary>
        public string GetString(String key)
        {
            // There are three outcomes. An empty key or a stored null gives null, a missing key
            // gives an empty string, and otherwise the value's ToString is returned.
            if (string.IsNullOrEmpty(key))
                return null;
            if (this.ContainsKey(key))
            {
                if (this[key] == null)
                    return null;
                else
                    return this[key].ToString();
            }
            return  "";
        }
        /// <summary>
        /// 以指定的Key 获取Value
        /// </summary>
        public T Get(string key)
        {
            if (string.IsNullOrEmpty(key)) return default;
            if (this.ContainsKey(key)) return this[key];
            return default;
        }
        public void Put(String key, T value)
        {
            // Empty keys are dropped silently, and an existing key is overwritten rather than
            // rejected as Add would.
            if (string.IsNullOrEmpty(key)) return;
            if (this.ContainsKey(key))
                this[key] = value;
            else this.Add(key, value);
        }
    }
}
