/*
 * Collects order-by entries keyed by field name and renders them as an SQL order by clause.
 * Entries come from parsed text such as "name desc, id" or from the two field-based Push
 * overloads. A key that differs only in case replaces the earlier entry, but the first spelling
 * stays as the dictionary key. ToString sorts entries by their Index, not by insertion order, and
 * prefers an entry's Alias over its lowercased key. Fixed entries survive Clear, and UpdateAlias,
 * UpdateAllProperty and RemoveAllAlias change stored entries in place after they are pushed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Data;
using MidaLia.lang;
using Microsoft.Practices.EnterpriseLibrary.Common.Utility;


namespace MidaLia.dao
{
    public class OrderStruct
    {
        public OrderStruct()
        {
        }

        public OrderStruct(string key)
        {
            this.Key = key;
        }

        /// <summary>
        /// Field name as pushed; ToString lowercases it when no Alias is set.
        /// </summary>
        public string Key { get; set; }

        public string Od { get; set; } = "asc";

        /// <summary>
        /// Sort position used by ToString: lower values come first, so an entry pushed later can
        /// still be rendered earlier, and equal values keep the dictionary's enumeration order.
        /// </summary>
        public int Index { get; set; } = 0;

        /*
            key 对应表的名称
            alias order by 后面的字段一般都是tableName.FieldName 这种格式
            那么在添加条件时 要加上别名
            _orderby.UpdateAlias("AppId", $"a");
         */
        public string Alias { get; set; } = null;
        /// <summary>
        /// When true, Clear leaves the entry in place; UpdateAllProperty("fixed", true) sets it on
        /// every entry at once.
        /// </summary>
        public bool Fixed { get; set; } = false;
    }

    public class OrderBy
    {
        //Asc Desc 属于后期加入的参数 
        public const int Asc = 0;
        public const int Desc = 1;

        //orderKey -> OrderStruct
        readonly Dictionary<string, OrderStruct> _orders = new Dictionary<string, OrderStruct>();

        public OrderBy()
        {
        }

        /// <summary>
        /// Parses an order-by text at construction, with the same rules as Push(string).
        /// </summary>
        public OrderBy(string orderText)
        {
            Push(orderText);
        }

        /// <summary>
        /// 绝对排序结果
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            if (this._orders == null) return "";
            if (this._orders.Count < 1) return "";

            // Example: entries Name (desc, Index 1) and Id (asc, Index 0) come out as id asc, then
            // name desc.
            var tmp = this._orders.OrderBy(x => x.Value.Index)
                .Select(x => new { Key = Strings.IsBlank(x.Value.Alias)? x.Value.Key.ToLower(): x.Value.Alias, Od = x.Value.Od }); 
            // The seed already holds " order by " and a comma follows each entry, so the example
            // gives " order by id asc,name desc," before RightLess.
            var str = tmp.Aggregate(" order by ", (current, kv) => current + kv.Key + " " + kv.Od + ",");
            return Strings.RightLess(str, 1);
        }

        public void Clear()
        {
            if (_orders == null || _orders.Count == 0) return;
            // With no fixed entry everything goes at once; otherwise the non-fixed keys are copied
            // to a list first, because removing from a dictionary while enumerating it throws.
            if( _orders.Count(x => x.Value.Fixed) == 0)
            {
                _orders.Clear();
                return;
            }

            var tmp = _orders.Where(x => x.Value.Fixed == false).Select(x => x.Key).ToList();
            if (tmp.Count < 1) return;
            foreach (var o in tmp) _orders.Remove(o);
        }

        /// <summary>
        /// Stores the direction exactly as given, with no check against asc or desc; only a blank
        /// one becomes "asc".
        /// </summary>
        public OrderBy Push(string fieldName, string od, int index)
        {
            if (Strings.IsBlank(od)) od = "asc";
            // The lookup ignores case, so "Name" and "name" share one entry; the replacement is
            // stored under the key spelling of the first push.
            var raw_key = _orders.Keys.FirstOrDefault(x => x.ToLower() == fieldName.ToLower());

            var d = new OrderStruct()
            {
                Key = fieldName,
                Od = od,
                Index = index,
            };

            if(Strings.IsBlank(raw_key)) _orders.Add(fieldName, d);
            else  _orders[raw_key] = d;

            return this;
        }

        /// <summary>
        /// The pattern joins direction and index: "desc2" gives Od "desc" and Index 2, while a
        /// pattern that is not letters followed by digits, such as "desc 2", leaves Od "asc" and
        /// Index 0.
        /// </summary>
        public OrderBy Push(string fieldName, string pattern ,string alias)
        {
            if (Strings.IsBlank( fieldName)) return this;

            if (Strings.IsBlank(pattern)) pattern = "asc"; //默认为asc

            var m = Regex.Match(pattern, @"^\s*([a-zA-Z]*)(\d*)$", RegexOptions.IgnoreCase);

            var d = new OrderStruct
            {
                Key = fieldName,
                Alias = alias,
            };

            //不要放到全局做实例 ，这样会影响后面的调用 导致参数不对
            if (m.Success)
            {
                d.Index = Strings.ToInt(m.Groups[2].Value);
                // The letters are copied as written, so "DESC" stays uppercase here, unlike
                // Push(string), which writes only "asc" or "desc".
                d.Od = m.Groups[1].Value;
            }

            var raw_key = _orders.Keys.FirstOrDefault(x => x.ToLower() == fieldName.ToLower());
            if( Strings.IsBlank(raw_key)) _orders.Add(fieldName, d);
            else _orders[raw_key] = d;

            return this;
        }

        public OrderBy Push(string orderText)
        {
            orderText = Regex.Replace(orderText, @"^\s*order\s*by\s*", "", RegexOptions.IgnoreCase);
            if (Strings.IsBlank(orderText)) return this;

            // 统计分割的逗号
            List<string> ds = new List<string>();
            // Splits only at top-level commas: a prefix is cut off only when its "(" and ")"
            // counts match, so "nvl(a,b) desc, id" yields "nvl(a,b) desc" and " id" instead of
            // splitting inside the parentheses.
            var readIndex = orderText.IndexOf(",", 0, StringComparison.Ordinal);
            for (; readIndex > 0; readIndex = orderText.IndexOf(",", readIndex+ 1, StringComparison.Ordinal))
            {
                //当如果有子查询是 统计“（” 和 ”）“的数量是不是相等 相等说明分割完成
                var s = orderText.Substring(0, readIndex);
                if (Strings.RepeatCount(s, "(") == Strings.RepeatCount(s, ")"))
                {
                    ds.Add(s);
                    orderText = orderText.Substring(readIndex + 1);
                    // After a cut the search goes on in the shortened remainder.
                    readIndex = 0;
                }

            }

            // Whatever follows the last top-level comma is the final entry.
            ds.Add(orderText);

            //在进行正则
            ds.ForEach(o =>
            {
                // The key is taken lazily, then an optional asc/desc, then trailing digits as the
                // index: " name desc2" gives key "name", od "desc", index 2; " id" gives key "id"
                // with asc.
                var match = Regex.Match(o, @"^\s*([\s\S]*?)(asc|desc)?(\d*)$", RegexOptions.IgnoreCase);

                if (match.Success)
                {
                    var key = match.Groups[1].Value.Trim();
                    var od = match.Groups[2].Value;
                    var index = Strings.ToInt(match.Groups[3].Value);
                    var d = new OrderStruct
                    {
                        Key = key,
                        Od = "asc",
                        Index = index,
                    };

                    var raw_key = _orders.Keys.FirstOrDefault(x => x.ToLower() == key.ToLower());
                    if (Strings.IsBlank(raw_key)) _orders.Add(key, d);
                    else _orders[raw_key] = d;

                    // d is already stored in the dictionary, so setting Od here changes the stored
                    // entry; any matched direction starting with d becomes "desc".
                    if (Regex.IsMatch(od, @"^[d]", RegexOptions.IgnoreCase))
                        d.Od = "desc";

                }
                else
                {
                    var raw_key = _orders.Keys.FirstOrDefault(x => x.ToLower() == o.ToLower());
                    if (Strings.IsBlank(raw_key)) _orders.Add(raw_key, new OrderStruct(o));
                    else _orders[raw_key] = new OrderStruct(o);
                }
            });
            return this;
        }

        /// <summary>
        /// An unknown key changes nothing.
        /// </summary>
        public void UpdateAlias(string key, string alias)
        {
            // Keys keep the case they were pushed with.
            var raw_key = _orders.Keys.FirstOrDefault(x => x.ToLower() == key.ToLower());
            if (Strings.HasValue(raw_key))
            {
                var d = _orders[raw_key];
                if (d != null) d.Alias = alias;
            }
        }

        public void UpdateAllProperty(string propName, object value)
        {
            switch(propName)
            {
                case "fixed":
                    // Only "fixed" is handled, and value must be a bool or the cast throws
                    // InvalidCastException; any other property name is ignored.
                    _orders.ForEach(x => x.Value.Fixed = (bool)value);
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Afterwards ToString falls back to the lowercased keys.
        /// </summary>
        public void RemoveAllAlias()
        {
            foreach (var kv in _orders)
            {
                var d = kv.Value;
                if (d != null) d.Alias =  null;
            }
        }


        /// <summary>
        /// Returns the live dictionary, not a copy, so changes made by the caller alter this
        /// OrderBy.
        /// </summary>
        public Dictionary<string, OrderStruct> GetRaw()
        {
            return this._orders;
        }
    }
}
