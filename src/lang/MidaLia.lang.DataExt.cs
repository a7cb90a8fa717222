/*
 * Converts between record lists and DataTable and reshapes table columns. ToDataTable builds
 * string-typed columns from the union of all record keys, in the order they first appear.
 * MappingColumn renames columns from a mapping or from column-description dictionaries, and
 * RemoveColumn drops columns named in separated lists.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text.RegularExpressions;
using Microsoft.Practices.EnterpriseLibrary.Common.Utility;
using MidaLia.data;

namespace MidaLia.lang
{
    public static class DataExt
    {
        /// <summary>
        /// Returns null for a null or empty list, and skips null records.
        /// </summary>
        public static DataTable ToDataTable(this List<Record> rs)
        {
            if (rs == null || rs.Count == 0) return null;

            DataTable dt = new DataTable();
            foreach (Record map in rs)
            {
                if (map == null) continue;
                foreach (string key in map.Keys)
                {
                    // Rows added before a column first appears hold DBNull in that column.
                    if (!dt.Columns.Contains(key)) dt.Columns.Add(key);
                }
                DataRow r = dt.NewRow();
                foreach (KeyValuePair<string, object> pair in map)
                {
                    r[pair.Key] = pair.Value;
                }
                dt.Rows.Add(r);
            }
            return dt;
        }
        /// <summary>
        /// In each description, "as" (or "fieldname" when "as" is blank) names the column, and
        /// "title" gives the new header, falling back to that name.
        /// </summary>
        public static DataTable MappingColumn(this DataTable dt, List<Dictionary<string, object>> fullColumns)
        {
            if (dt == null || fullColumns == null) return dt;
            Dictionary<string, string> mapping = new Dictionary<string, string>();//映射表
            foreach (Dictionary<string, object> column in fullColumns)
            {
                var ColumnName = column.Get<string>("as");
                if (ColumnName.IsBlank())
                    ColumnName =column.Get<string>("fieldname");
                var Title = column.Get<string>("title");
                if (Title.IsBlank()) Title = ColumnName;
                // A blank name is skipped, and a repeated name keeps the later title.
                mapping.Put(ColumnName, Title);
            }
            return dt.MappingColumn(mapping);
        }
        /// <summary>
        /// 转换列
        /// </summary>
        /// <param name="dt"></param>
        /// <param name="mapping">映射表</param>
        /// <returns></returns>
        public static DataTable MappingColumn(this DataTable dt, Dictionary<string, string> mapping)
        {
            if (dt == null || mapping == null) return dt;
            for (int i = 0; i < dt.Columns.Count; i++)
            {
                DataColumn d = dt.Columns[i];
                // The generic HaveKey matches column names exactly first and then regardless of
                // case.
                string key = mapping.HaveKey(d.ColumnName);
                if (!key.IsBlank())
                    d.ColumnName = mapping[key];
            }
            return dt;
        }
        /// <summary>
        /// Renames oldName when it exists; otherwise it adds an empty column called newName.
        /// </summary>
        public static DataTable MappingColumn(this DataTable dt, string oldName, string newName)
        {
            if (dt.Columns.Contains(oldName))
            {
                dt.Columns[oldName].ColumnName = newName;
            }
            else
            {
                dt.Columns.Add(newName);
            }

            return dt;
        }
        /// <summary>
        /// 移除列
        /// </summary>
        /// <param name="dt"></param>
        /// <param name="columnName">可以是 ,隔开,或|隔开</param>
        /// <returns></returns>
        public static DataTable RemoveColumn(this DataTable dt, params string[] columnName)
        {
            if (dt == null) return dt;
            if (columnName == null || columnName.Length < 1) return dt;
            foreach (String s in columnName)
            {
                // The capturing groups keep the separators in the result, so "a,b" splits into
                // "a", "," and "b".
                String[] sa = Regex.Split(s, @"(,)|(\|)");
                sa.ForEach((x) =>
                    {
                        // Separator pieces are filtered out here. Removing a name the table lacks
                        // makes DataColumnCollection.Remove throw.
                        if (x.HasValue() && !Regex.IsMatch(x,@"(,)|(\|)")) dt.Columns.Remove(x);
                    });
            }
            return dt;
        }
    }
}
