/*
 * Holds the parts of a select statement (table name, condition, grouping, ordering and a column
 * list) and rebuilds SQL text from them. A Sqls is made empty, with an IDao, or from text that is
 * either a JSON object with tableName, columns, condition, orderby and groupby fields or a plain
 * select statement cut apart with regular expressions. Every constructor fills Group, Order,
 * Columns and Condition with fresh objects first, so SqlText, which reads them without null
 * checks, works on a new instance. AddColumn merges column entries by name, and SqlText only
 * produces text for the Query action.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using MidaLia.data;
using MidaLia.json;
using MidaLia.lang;


namespace MidaLia.dao
{
    //select {Columns} from {TableName} {Condition} {GroupBy} {OrderBy}
    public class Sqls
    {
        public string TableName { get; set; }

        public Cnd Condition { get; set; }

        public OrderBy Order { get; set; }

        public GroupBy Group { get; set; }

        public List<FieldInfo> Columns { get; set; }


        public IDao Dao { get; set; } = null;

        /// <summary>
        /// 有些还是直接使用 sql 此时 操作类型无法自定义
        /// </summary>
        public SqlDataAction Action { get; set; } = SqlDataAction.Query;

        public Sqls()
        {
            this.Group = new GroupBy();
            this.Order = new OrderBy();
            this.Columns = new List<FieldInfo>();
            this.Condition = new Cnd();            
        }

        public static Sqls Decoder(string sqltext)
        {
            return new Sqls(sqltext);
        }

        public Sqls(IDao dao)
        {
            this.Dao = dao;
            this.Group = new GroupBy();
            this.Order = new OrderBy();
            this.Columns = new List<FieldInfo>();
            this.Condition = new Cnd();
        }

        // 解析 json 或 sql 
        public Sqls(string sqltext) : this()
        {
            sqltext = sqltext.Trim();
            // Collapses each newline and the whitespace around it into one space so the later
            // regexes see a single line, e.g. "select *\n   from t" becomes "select * from t".
            sqltext = Regex.Replace(sqltext, @"\s*\n\s*", " ");
            // Text wrapped in braces is read as JSON; each clause found there is parsed by its own
            // class, and missing ones keep the empty objects from this().
            if (sqltext.StartsWith("{") && sqltext.EndsWith("}"))
            {
                var record = sqltext.fromJson<Record>();
                this.TableName = record.GetString("tableName", true);
                this.AddColumn(record.GetString("columns", true));

                var condition = record.GetString("condition", true);
                if (!condition.isBlank()) this.Condition = new Cnd(condition);

                condition = record.GetString("orderby", true);
                if (!condition.isBlank()) this.Order = new OrderBy(condition);

                condition = record.GetString("groupby", true);
                if (!condition.isBlank()) this.Group = new GroupBy(condition);
            }
            else
            {
                // Each keyword is located once and the clauses are cut between match positions;
                // e.g. "select a,b from t where x=1 group by c order by a desc" gives columns
                // "a,b", table "t", condition "x=1", group "c" and order "a desc".
                var len = sqltext.Length;
                var reg_select = Regex.Match(sqltext, @"^\s*select\s+", RegexOptions.IgnoreCase);
                var reg_from = Regex.Match(sqltext, @"\s*from\s*", RegexOptions.IgnoreCase);
                var reg_where = Regex.Match(sqltext, @"\s*where\s*", RegexOptions.IgnoreCase);
                // The capture runs greedily to the end of the text, so everything after order by
                // belongs to the ordering.
                var reg_order = Regex.Match(sqltext, @"\s*order\sby\s*([\s\S]*)$", RegexOptions.IgnoreCase); //不能使用非贪婪模式
                // The group text stops lazily at the first "order" or at the end, which keeps the
                // order clause out of it.
                var reg_group = Regex.Match(sqltext, @"\s*group\sby\s*([\s\S]*?)(order|$)", RegexOptions.IgnoreCase);

                if (reg_select.Success && reg_from.Success)
                {
                    // Columns are the text from the end of the select match to the start of the
                    // from match; "select *" passes "*", which AddColumn ignores.
                    this.AddColumn(Strings.SubString(sqltext, reg_select.Index + reg_select.Length, reg_from.Index));
                }

                if (reg_where.Success)
                {
                    TableName = Strings.SubString(sqltext, reg_from.Index + reg_from.Length, reg_where.Index);
                    var end = -1;
                    if (reg_order.Success)
                        end = reg_order.Index;

                    // Group by comes before order by in a statement, so its position replaces
                    // order's as the end of the where text.
                    if (reg_group.Success)
                        end = reg_group.Index;

                    // With neither group nor order found, the condition runs to the end of the
                    // text.
                    if (end < 1) end = len;

                    var conditionStr = Strings.SubString(sqltext, reg_where.Index + reg_where.Length, end);
                    Condition = new Cnd(conditionStr);
                }

                if (reg_group.Success)
                {
                    // Without a where clause the table name ends at group by, else at order by,
                    // else at the end of the text.
                    if (String.IsNullOrEmpty(TableName) && reg_from.Success)
                        TableName = Strings.SubString(sqltext, reg_from.Index + reg_from.Length, reg_group.Index);
                    Group = new GroupBy(reg_group.Groups[1].Value);
                }

                if (reg_order.Success)
                {
                    if (String.IsNullOrEmpty(TableName) && reg_from.Success)
                        TableName = Strings.SubString(sqltext, reg_from.Index + reg_from.Length, reg_order.Index);
                    Order = new OrderBy(reg_order.Groups[1].Value);
                }

                if (String.IsNullOrEmpty(TableName) && reg_from.Success )
                {
                    TableName = Strings.SubString(sqltext, reg_from.Index + reg_from.Length, len);
                }

                //不带某条件的查询
                if (String.IsNullOrEmpty(TableName) && !reg_from.Success)
                {
                    TableName = Strings.SubString(sqltext, 0, len);
                }
            }
        }


        public string GetWhere()
        {
            if (Condition == null) return "";
            return Condition.ToString();
        }

        public string GetGroup()
        {
            if (Group == null) return "";
            return Group.ToString();
        }

        public string GetOrder()
        {
            if (Order == null) return "";
            return Order.ToString();
        }

        /// <summary>
        /// Example: "id,name:userName" adds {OldName "id", Name "id"} and {OldName "name", Name
        /// "userName"}; pieces are not trimmed, so spaces after commas stay in the names, and the
        /// duplicate check compares the whole piece, ":alias" included, with existing Names
        /// ignoring case.
        /// </summary>
        public Sqls AddColumn(string columnStr)
        {
            if (Strings.isBlank(columnStr))
                return this;

            // A leading "*" adds nothing, leaving the list empty so SqlText writes "*".
            if (Regex.IsMatch(columnStr, @"^\s*\*\s*"))
                return this;

            string[] columns_ds = columnStr.Split(',');
            if (Columns == null) Columns = new List<FieldInfo>();
            foreach (string col in columns_ds)
            {
                if (Columns.All(x => x.Name.ToLower() != col.ToLower()))
                {
                    var ds = col.Split(':');
                    Columns.Add(new FieldInfo { OldName=ds[0] , Name= ds.Length>1?ds[1]:col });
                }
            }
            return this;
        }

        /// <summary>
        /// A field with a blank Name is ignored; when a column with the same OldName (ignoring
        /// case) exists, no second entry is added and both are handed to Core.CopyData instead.
        /// </summary>
        public Sqls AddColumn(FieldInfo field)
        {
            if (field == null) return this;
            if (Strings.isBlank(field.Name)) return this;

            if (Columns == null) Columns = new List<FieldInfo>();
            var tmp = Columns.FirstOrDefault(a => !string.IsNullOrEmpty(a.OldName) && a.OldName.ToLower() == field.OldName.ToLower());
            if(tmp == null)
            {
                Columns.Add(field);
            } else
            {
                Core.CopyData(tmp, field);
            }

            return this;
        }

        /// <summary>
        /// Only the Query action builds text; any other Action returns "". Example: columns {id,
        /// id} and {name, userName} on table users start "select id,name as userName from users",
        /// followed by the where, group and order text; an empty column list gives "select * from
        /// users".
        /// </summary>
        public string SqlText()
        {
            var sql = "";

            //select leader.id,leader.org_number,leader.leader_name
            switch (Action)
            {
                case SqlDataAction.Query:
                    // An alias is written only when Name is non-empty and differs from OldName by
                    // a case-sensitive comparison.
                    sql = "select " + (Columns == null || Columns.Count <1 ? "*" : Strings.RightLess(Columns.Aggregate("", (c, fieldinfo) =>
                                   c += fieldinfo.OldName + (string.IsNullOrEmpty(fieldinfo.Name) || fieldinfo.Name.Equals(fieldinfo.OldName) ? "" : " as " + fieldinfo.Name) + ","), 1)) + " from "
                                   + TableName + Condition.GetWhere() + Group.ToString() + Order.ToString();
                    break;
            }

            return sql;
        }

        /// <summary>
        /// Unlike SqlText this always writes "OldName as Name", even when both are equal, e.g. "id
        /// as id"; a null list gives "*".
        /// </summary>
        public string GetColumns()
        {
            if (this.Columns == null) return "*";
            return Strings.RightLess(this.Columns.Aggregate("", (current, kv) => current + kv.OldName + " as " + kv.Name + ","), 1);
        }
    }

}
