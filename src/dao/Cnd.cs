/*
 * Builds the text of a SQL WHERE condition and keeps it in whereText. The Put overloads turn field
 * names, operators and values into parenthesized clauses whose names are OR-joined.
 * PushWhereString then joins each clause to the text already held, using AND or OR. FieldMapping
 * holds column dictionaries under lower-cased field and alias names, so it must be filled before
 * Put for names to be rewritten and date or time values converted. And/Or nest whole Cnd objects,
 * and GetWhere adds the leading " where ".
 */
using System.Collections.Generic;
using MidaLia.json;
using MidaLia.lang;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using MidaLia.data;
using System;

namespace MidaLia.dao
{
    public class Cnd
    {
        //条件对象
        public const int AND = 0;
        public const int OR = 1;
        /// <summary>
        /// Set to ORACLE by every constructor except the one taking a dialect, and overwritten by
        /// Where when a DaoHelp is given.
        /// </summary>
        public DbDialectType DialectType { get; set; }
        /// <summary>
        /// Keys are lower-cased field names or aliases; a column with an alias appears twice, and
        /// both keys refer to the same dictionary.
        /// </summary>
        public Dictionary<string, Dictionary<string, object>> FieldMapping { get; set; } = new();
        public string FieldNameKey { get; set; } = "fieldname";
        public string AsKey { get; set; } = "as";
        public string TypeKey { get; set; } = "type";
        /// <summary>
        /// Accumulated condition without the "where" keyword; empty means no condition.
        /// </summary>
        string whereText = "";

        public Cnd()
        {
            this.DialectType = DbDialectType.ORACLE;
        }
        public Cnd(string name, string value)
        {
            this.DialectType = DbDialectType.ORACLE;
            Put(name, value);
        }
        public Cnd(string name, string op, string value)
        {
            this.DialectType = DbDialectType.ORACLE;
            // The OR option has no effect here because whereText is still empty, so the clause is
            // stored as it is.
            Put(name, op, value, OR);
        }
        public Cnd(string conditionText)
        {
            this.DialectType = DbDialectType.ORACLE;
            Put(conditionText);
        }
        public Cnd(List<Dictionary<string, object>> fullcolumn)
        {
            this.DialectType = DbDialectType.ORACLE;
            InitFieldMapping(fullcolumn);
        }
        public Cnd UpdateMapping(string key, Dictionary<string, object> fieldMap)
        {
            if (FieldMapping == null)
                FieldMapping = new Dictionary<string, Dictionary<string, object>>();
            // Keys are lower-cased so lookups in Put, which also lower-case the name, find them.
            if (FieldMapping.ContainsKey(key.ToLower()))
            {
                FieldMapping[key.ToLower()] = fieldMap;
            }
            else
            {
                FieldMapping.Add(key.ToLower(), fieldMap);
            }
            return this;
        }
        public Cnd UpdateMapping(string key, string propName, object value)
        {
            if (FieldMapping == null)
                FieldMapping = new Dictionary<string, Dictionary<string, object>>();
            if (FieldMapping.ContainsKey(key.ToLower()))
            {
                Dictionary<string, object> fieldMap = FieldMapping[key.ToLower()];
                // An existing entry that holds null is left unchanged rather than replaced.
                if (fieldMap != null)
                    fieldMap.Put(propName, value);
            }
            else
            {
                FieldMapping.Add(key.ToLower(), new() { { propName, value } });
            }
            return this;
        }
        public void UpdateAllMapping(string propName, object value)
        {
            foreach (var k in FieldMapping)
            {
                Dictionary<string, object> fieldMap = k.Value;

                fieldMap.Put(propName, value);
            }
        }
        public Cnd(List<Dictionary<string, object>> fullcolumn, DbDialectType dbtype)
        {
            this.DialectType = dbtype;
            InitFieldMapping(fullcolumn);
        }


        /// <summary>
        /// Columns without a field name are skipped; each other column is registered under its
        /// field name and, when present, its alias.
        /// </summary>
        public void InitFieldMapping(List<Dictionary<string, object>> fullcolumn)
        {
            if (fullcolumn == null || fullcolumn.Count < 1)
                return;
            foreach (var col in fullcolumn)
            {
                var fieldname = col.Get<string>(FieldNameKey);
                if (string.IsNullOrEmpty(fieldname))
                {
                    continue;
                }
                var asname = col.Get<string>(AsKey);
                FieldMapping.Put(fieldname.ToLower(), col);
                if (!string.IsNullOrEmpty(asname))
                    FieldMapping.Put(asname.ToLower(), col);
            }
        }
        public void Clear()
        {
            this.whereText = "";
        }
        //传入属性名 操作符 值，返回数据库查询语句 
        public Cnd Put(string propnames, string op, object val, int option)
        {
            // Builds one clause per comma-separated name and ORs them together inside parentheses,
            // for example "a,b" with "=" and x gives "(a = 'x' or b = 'x')", which is then joined
            // to the existing text using option.
            if (Strings.IsBlank(propnames))
                throw new YFException("条件对象属性值不能为空");
            if (string.IsNullOrEmpty(op))
                op = "=";
            // An "=" with a null value is rejected, while operators such as "is" or "not" accept
            // null.
            if (val == null && op.Equals("="))
            {
                throw new Exception("条件对象定义值和操作符不匹配");
            }
            if (Regex.IsMatch(op, "is") && val == null)
                val = "null";
            string[] ss = null;
            // A name containing parentheses is kept whole so the commas between function arguments
            // are not taken as separate field names.
            if (Regex.IsMatch(propnames, @"\([\s\S]*\)"))
            {
                ss = new string[] { propnames };
            }
            else
            {
                ss = propnames.Split(',');
            }
            string where = "";
            for (var i = 0; i < ss.Length; i++)
            {
                var name = ss[i].Trim();
                string leftqm = "'";
                string rightqm = "'";
                if (FieldMapping != null && FieldMapping.Count > 0)
                {
                    string funcName = name;
                    // Names with a function call or any non-word character only get alias
                    // replacement, without date or time handling.
                    if (Regex.IsMatch(name, @"(\w*\(([\s\S]*)\))|(\s*\W\s*)"))
                    {
                        // Only entries whose key equals their alias value exactly are used, which
                        // means aliases that are already lower-case.
                        var items = FieldMapping.Where(x => x.Value.ContainsKey(AsKey) && x.Value[AsKey] != null && x.Key == x.Value[AsKey].ToString());
                        foreach (var item in items)
                        {
                            // The match includes the surrounding non-word characters, so for
                            // example "upper(nm)", with nm an alias of NAME, has "(nm)" replaced
                            // and becomes "upper(NAME)".
                            var m = Regex.Match(name, @"\W*(" + item.Key + @")\W*");
                            if (m.Success)
                            {
                                funcName = m.Groups[0].Value;
                                funcName = funcName.Replace(item.Key, item.Value[FieldNameKey].ToString());
                                name = name.Replace(m.Groups[0].Value, funcName);
                            }
                        }
                    }
                    else
                    {
                        // Mapping keys are lower-case.
                        if (FieldMapping.ContainsKey(name.ToLower()))
                        {
                            var type = FieldMapping[name.ToLower()].Get<string>(TypeKey);
                            name = FieldMapping[name.ToLower()].Get<string>(this.FieldNameKey);
                            // A value that is no date (such as null for "is") is compared as it is.
                            if (Regex.IsMatch(type, @"date\s*"))
                            {
                                long num = Times.Convert(val.ToString());
                                // Conversion happens only when Times.Convert returns a non-zero
                                // number.
                                if (num != 0)
                                {
                                    // The column and the value are both reduced to the day, so the
                                    // comparison ignores the time of day; the value carries its
                                    // own quotes, so the default quotes are cleared.
                                    name = "to_char(" + name + ",'yyyy-mm-dd')";
                                    val = "'" + Times.ConvertDateTime(num).ToString("yyyy-MM-dd") + "'";
                                    leftqm = "";
                                    rightqm = "";
                                }
                            }
                            else if (Regex.IsMatch(type, @"time"))
                            {
                                long num = Times.Convert(val.ToString());
                                if (num != 0)
                                {
                                    // The value becomes an unquoted to_date expression with full
                                    // seconds, so the column is compared as a date type rather
                                    // than as text.
                                    val = "to_date('" + Times.ConvertString(num) + "','yyyy-mm-dd hh24:mi:ss')";
                                    leftqm = "";
                                    rightqm = "";
                                }
                            }
                        }
                    }
                }
                // The operator is lower-cased only at this step, so each later name in the loop
                // sees the form already normalized.
                op = op.ToLower().Trim();
                switch (op)
                {
                    case "like":
                        op = " like ";
                        // The quotes become "'%" and "%'", so the value x is matched anywhere, as
                        // in "a like '%x%'".
                        leftqm = "'%";
                        rightqm = "%'";
                        break;
                    case "in":
                        // Each item of the list is quoted as a text value.
                        val = string.Join(",", val.ToString().Trim().Trim('(', ')').Split(',').Select(x => "'" + x.Trim().Trim('\'').Replace("'", "''") + "'"));
                        leftqm = "";
                        rightqm = "";
                        if (!val.ToString().StartsWith("("))
                            leftqm = "(";
                        if (!val.ToString().EndsWith(")"))
                            rightqm = ")";
                        break;
                    case "not":
                        // A real value turns "not" into "<>", while null or the text "null" turns
                        // it into "is not null".
                        if (val != null && !val.Equals("null"))
                            op = "<>";
                        else
                        {
                            val = "null";
                            leftqm = "";
                            rightqm = "";
                            op = "is not";
                        }
                        break;
                    case "is":
                        leftqm = "";
                        rightqm = "";
                        // A null, the text "null" or a blank value becomes the SQL null; any other
                        // value is rejected.
                        if (val == null || val.Equals("null") || Strings.IsBlank(val.ToString()))
                            val = "null";
                        else
                            throw new YFException("条件对象定义值和操作符不匹配");
                        break;
                    case "is not":
                        leftqm = "";
                        rightqm = "";
                        break;
                    default:
                        break;
                }
                var text = val?.ToString();
                // Single quotes are doubled only when the value is wrapped in a single quote,
                // which covers "like"; values that are built expressions, such as dates and "in"
                // lists, are left unchanged.
                if (text != null && leftqm.StartsWith("'"))
                    text = text.Replace("'", "''");
                where += $"{name} {op} {leftqm}{text}{rightqm} or ";
            }
            if (!string.IsNullOrEmpty(where))
            {
                where = "(" + Strings.RightLess(where, 4) + ")";
                PushWhereString(where, option);
            }
            return this;
        }

        //传入属性名 操作符 值，返回数据库查询语句 
        public Cnd Put(string propnames, string op, object val)
        {
            return Put(propnames, op, val, AND);
        }

        public Cnd Put(string propname, object val)
        {
            return Put(propname, "=", val, AND);
        }
        public Cnd Put(dynamic anonymous)
        {
            return Put(Record.Parse(anonymous));
        }
        /// <summary>
        /// Each key may carry an operator after a colon, such as "age:&gt;", and defaults to "=";
        /// all clauses are joined with AND.
        /// </summary>
        public Cnd Put(Dictionary<string, object> cndDic)
        {
            if (cndDic == null)
                return this;
            foreach (var k in cndDic)
            {
                //略过空对象
                if (k.Value == null)
                {
                    continue;
                }
                var items = k.Key.Split(':');
                var name = items[0];
                var op = items.Length > 1 ? items[1] : "=";
                Put(name, op, k.Value);
            }
            return this;
        }

        /// <summary>
        /// Text in braces is read as a JSON object of name-to-value pairs, text in brackets as a
        /// list of field objects, and anything else is appended as raw SQL with AND.
        /// </summary>
        public Cnd Put(string conditionText)
        {
            if (string.IsNullOrEmpty(conditionText))
                return this;
            conditionText = conditionText.Trim();
            if (conditionText.Length < 1)
                return this;
            if (conditionText.StartsWith("{") && conditionText.EndsWith("}"))
            {
                var dic = Json.fromJson<Dictionary<string, object>>(conditionText);
                Put(dic);
            }
            else if (conditionText.StartsWith("[") && conditionText.EndsWith("]"))
            {
                var list = Json.fromJson<List<Dictionary<string, object>>>(conditionText);
                foreach (var item in list)
                {
                    var name = Core.GetString(item, "fieldname");
                    if (string.IsNullOrEmpty(name))
                        name = Core.GetString(item, "name");

                    if (string.IsNullOrEmpty(name))
                        continue;
                    // The operator comes from "op" and "option" joined together, so an item
                    // normally sets one of them.
                    Put(name, Core.GetString(item, "op") + Core.GetString(item, "option"), Core.Get(item, "value"));
                }
            }
            else
            {
                //做为sql分析
                if (!string.IsNullOrEmpty(conditionText))
                {
                    PushWhereString(conditionText, AND);
                }
            }
            return this;
        }
        public Cnd And(params Cnd[] cnd)
        {
            if (cnd == null || cnd.Length < 1)
                return this;
            // An empty condition adds no "()" of its own.
            var where = string.IsNullOrEmpty(whereText) ? "" : "(" + this.ToString() + ")";
            foreach (var item in cnd)
            {
                if (item != null && !string.IsNullOrEmpty(item.whereText))
                    where += (where.Length > 0 ? " and (" : "(") + item.ToString() + ")";
            }
            this.whereText = where;
            return this;
        }
        public Cnd Or(params Cnd[] cnd)
        {
            if (cnd == null || cnd.Length < 1)
                return this;
            var where = string.IsNullOrEmpty(whereText) ? "" : "(" + this.ToString() + ")";
            foreach (var item in cnd)
            {
                if (item != null && !string.IsNullOrEmpty(item.whereText))
                    where += (where.Length > 0 ? " or (" : "(") + item.ToString() + ")";
            }
            this.whereText = where;
            return this;
        }
        public Cnd And(string fieldname, string op, object value)
        {
            this.Put(fieldname, op, value, AND);
            return this;
        }
        public Cnd Or(string fieldname, string op, object value)
        {
            this.Put(fieldname, op, value, OR);
            return this;
        }
        /// <summary>
        /// A leading "where" is removed case-insensitively, so text that already has it can be
        /// passed in.
        /// </summary>
        private void PushWhereString(string sqlStr, int option)
        {
            if (string.IsNullOrEmpty(sqlStr))
                return;
            sqlStr = Regex.Replace(sqlStr, @"^\s*(where)[\s]*", "", RegexOptions.IgnoreCase);

            if (string.IsNullOrEmpty(sqlStr))
                return;
            if (string.IsNullOrEmpty(whereText))
                whereText = sqlStr;
            else
            {
                // Fragments are appended without extra parentheses, so a mix of AND and OR
                // fragments follows SQL precedence, with "and" binding before "or".
                if (option == OR)
                    whereText += " or " + sqlStr;
                else
                    whereText += " and " + sqlStr;
            }

        }
        public override string ToString()
        {
            return whereText;
        }
        public string GetWhere()
        {
            if (string.IsNullOrEmpty(whereText))
                return "";
            return " where " + whereText;
        }
        /// <summary>
        /// With a usable DaoHelp, the column list feeds the field mapping before the condition is
        /// parsed, so names and dates are rewritten; otherwise no mapping is applied.
        /// </summary>
        public static Cnd Where(string conditionText, DaoHelp daoHelp)
        {
            if (daoHelp == null || daoHelp.IsNull())
                return Where(conditionText);
            var cnd = new Cnd(daoHelp.ParseColumnsList());
            cnd.DialectType = daoHelp.DbDialect;
            cnd.Put(conditionText);
            return cnd;
        }
        public static Cnd Where(string conditionText)
        {
            var cnd = new Cnd();
            cnd.Put(conditionText);
            return cnd;
        }
    }
}
