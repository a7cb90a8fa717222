/*
 * Builds a query description (a "data view") for a table, SQL text, procedure or exec target from
 * one of several sources: a JS/JSON template file, a row of sys_data, a DBMagic record, or the
 * field info of a live table. Each loader fills Raw, TableName, Param, Relation and the column
 * list, then FilterColumns derives the shown columns, the default sort and the expression list.
 * Callers may then narrow columns with MatchColumns and add conditions through the SqlText
 * overloads. SqlText() or PagingSqlText then builds a select string from GetColumn, GetTableName,
 * GetWhere, GetGroup and GetOrder. list_column, columns, Order and expressList are shared mutable
 * state, so call order matters: loading resets them, and each filtering call replaces list_column
 * with its narrowed result.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;
using System.Web.Script.Serialization;
using MidaLia.bean;
using MidaLia.data;
using MidaLia.entity;
using MidaLia.json;
using MidaLia.lang;

namespace MidaLia.dao
{
    /// <summary>
    /// Holds one loaded view; most public methods read or rewrite the column state below, so an
    /// instance reflects the last load or filter call made on it.
    /// </summary>
    public class DaoHelp
    {
        /// <summary>
        /// Definition of the loaded view as a dictionary: a template node, a DBDataTable converted
        /// with Core.ToDic, or one built from a DBMagic. IsNull treats null here as not loaded, and
        /// ParseColumnsList reads its "columns" entry.
        /// </summary>
        public Dictionary<string, object> Raw { get; private set; } = null;

        /// <summary>
        /// 接口专用: 连接配置
        /// </summary>
        public string Conn { get; private set; } = null;

        /// <summary>
        /// 查询条件
        /// </summary>
        public Cnd Condition { get; set; } = new Cnd();
        /// <summary>
        /// 排序
        /// </summary>
        public OrderBy Order { get; set; }
        /// <summary>
        /// 分组
        /// </summary>
        public GroupBy Group { get; set; }

        /// <summary>
        /// Database access used by the loaders; when it is null they fall back to
        /// DaoSeesion.GetDao(). Constructors read it before anything assigns it, so there it is
        /// still null.
        /// </summary>
        public IDao Dao { get; set; }

        /// <summary>
        /// Maps each shown column's field name to its output name, which is the alias or the field
        /// name itself; GetColumn turns it into the select list, and FilterColumns and MatchColumns
        /// rebuild it.
        /// </summary>
        private Dictionary<string, string> columns = new Dictionary<string, string>();
        /// <summary>
        /// 表格名称
        /// </summary>
        public string TableName { get; private set; } = null;

        /// <summary>
        /// 字段集
        /// </summary>
        private List<Dictionary<string, object>> list_column = null;
        /// <summary>
        /// Expression strings from columns that have an "expression" key. They are collected before
        /// the hide and filter checks, so hidden columns contribute too; GetWhere parses each one
        /// into the where clause.
        /// </summary>
        private List<string> expressList = new List<string>();
        /// <summary>
        /// Shown columns captured right after loading; MatchColumns assigns a new list to
        /// list_column, so narrowing does not change this list, which GetFullColumns and
        /// GetAllQueryColumns read.
        /// </summary>
        private List<Dictionary<string, object>> fullcolumn = null;
        /// <summary>
        /// value: 数据路径或 接口方式下的类名
        /// </summary>
        public string Data { get; set; } = null;

        /// <summary>
        /// Parameter definitions parsed from the view's param JSON; each has a fieldname and may
        /// have a default under defaultValue, default or dvalue, which MatchParam substitutes into
        /// @@ placeholders.
        /// </summary>
        public List<Record> Param { get; private set; } = null;
        /// <summary>
        /// 关系字典
        /// </summary>
        public Dictionary<string, object> Relation { get; private set; } = null;

        /// <summary>
        /// 数据类型
        /// </summary>
        public DaoHelpType Type { get; private set; } = DaoHelpType.Table;
        
        /// <summary>
        /// 目标数据库的类型
        /// </summary>
        public DbDialectType DbDialect { get; private set; } = DbDialectType.ORACLE;

        /// <summary>
		/// 创建数据视图    
		/// </summary>    
		public DaoHelp()
        {
        }


        /// <summary>
        /// Loads the node named nodeName from a file under App_Data/templates; HttpContext.Current
        /// must be set, because the path is resolved through Server.MapPath.
        /// </summary>
        public DaoHelp(string jspath, string nodeName)
        {
            FromJs(jspath, nodeName);
        }

        /// <summary>
        /// Loads the sys_data row named tableName and reports the FromDataTable status through
        /// parse: 0 when no row matches, -1 when the view is disabled or an sql view cannot be
        /// resolved, 1 when it loaded.
        /// </summary>
        public DaoHelp(string tableName, string param, out int parse)
        {
            DBDataTable dt = DBtoDataTable(this.Dao,tableName);
            parse = FromDataTable(dt, param);
        }


        /// <summary>
        /// Loads the sys_data row named tableName without parameter values; a null dao falls back
        /// to Dao and then to the session dao.
        /// </summary>
        public DaoHelp(YFDao dao, string tableName)
        {
            FromDataTable(dao, tableName, null);
        }

        public DaoHelp(YFDao dao, string tableName, string param)
        {
            // Unlike the two-argument constructor, a null dao or a blank name leaves the instance
            // unloaded instead of falling back to the session dao.
            if (dao == null || Strings.IsBlank(tableName)) return;
            FromDataTable(dao, tableName, param);
        }

        /// <summary>
        /// Accepts either a JSON descriptor or a template name. {"type":"magic","id":...} loads a
        /// DBMagic record and {"type":"table","tableName":...} reads the live table's field info;
        /// any other type, or a missing id or tableName, leaves the instance unloaded. Text not
        /// wrapped in braces is looked up in sys_data by name.
        /// </summary>
        public DaoHelp(string tableName)
        {
            if (tableName.StartsWith("{") && tableName.EndsWith("}"))
            {
                Record p = Json.fromJson<Record>(tableName);
                if (p == null) return;
                if (p.ContainsKey("type"))
                {
					switch (p.GetString("type").ToLower())
                    {
						case "magic":
							if (String.IsNullOrEmpty(p.GetString("id"))) return;
							// Dao has no initializer and is still null inside the constructor, so
							// this always takes the session dao.
							IDao dao = this.Dao == null?DaoSeesion.GetDao():this.Dao;
							DBMagic magic = dao.Fetch<DBMagic>(p.GetString("id"));
                            if (magic == null) return;
                            FromMagic(magic);
							break;
						case "table":
							string dbtableName = p.GetString("tableName", true);
							if (Strings.IsBlank(dbtableName))return;
							FromDbTable(dbtableName);
							break;
					}
                }
            }
            else
            {
                this.FromTemplate(tableName);
            }
        }

        public DaoHelp(DBDataTable dt)
        {
            FromDataTable(dt);
        }

        public DaoHelp(DBMagic magic)
        {
            FromMagic(magic);
        }

        /// <summary>
        /// jspath=需获取的数据路径 
        /// nodeName= 需获取的节点名称
        /// </summary>
        /// <param name="path"></param>
        /// <param name="nodeName"></param>
        /// <returns></returns>
        public Dictionary<string, object> FromJs(string path, string nodeName)
        {
            // The file is read as UTF-8; a missing or empty file returns null and leaves the
            // instance untouched.
            string thejson = "";
            var thefilepath = HttpContext.Current.Server.MapPath("~/App_Data/templates/" + path);
            if (File.Exists(thefilepath))
            {
                StreamReader read = new StreamReader(thefilepath, Encoding.UTF8);
                thejson = read.ReadToEnd();
                read.Close();
            }
            if (string.IsNullOrEmpty(thejson)) return null;
            // Template files may be JavaScript such as var cfg = {...}. When the text starts with
            // var, a name, = and then { or [, everything up to = is stripped so the rest parses as
            // JSON; var t = {"a":1} leaves {"a":1} with its leading space.
            var pattern = "^\\s*(var)\\s*\\w*\\s*=\\s*(\\{|\\[)";
            if ((Regex.IsMatch(thejson, pattern)))
            {
                thejson = Regex.Replace(thejson, "^\\s*(var)\\s*\\w*\\s*=", "");
            }
            JavaScriptSerializer json = new JavaScriptSerializer();
            // The file must hold a JSON object, and the named node must itself be an object or the
            // cast below throws; a missing node leaves Raw as it was and returns it.
            Dictionary<string, object> result = json.Deserialize<Dictionary<string, object>>(thejson);
            if (result.ContainsKey(nodeName))
            {
                Raw = (Dictionary<string, object>)result[nodeName];
                TableName = Core.GetString<object>(Raw, "tableName", true);


                string m_type = Core.GetString<object>(Raw, "type");
                // For procedure views the target name may sit under "data" instead of "tableName".
                if (m_type == "pro")
                {
                    if (Strings.IsBlank(TableName))
                        TableName = Core.GetString<object>(Raw, "data");
                }

                // ParseColumnsList turns Raw["columns"] into a list and stores it back in Raw;
                // FilterColumns then narrows it to the shown columns and rebuilds columns, Order
                // and expressList. Param stays null on this path, and Type keeps its previous
                // value.
                list_column = ParseColumnsList();
                fullcolumn = FilterColumns(null);
            }
            return Raw;
        }

        /// <summary>
        /// Builds Raw from a DBMagic record with only tableName and the formfields JSON as columns.
        /// list_column is parsed directly from formfields; the ParseColumnsList call only converts
        /// the string inside Raw into a list, and its return value is not used.
        /// </summary>
        public Dictionary<string, object> FromMagic(DBMagic magic)
        {
            if (magic == null) return null;
            Type = DaoHelpType.Table;
            Raw = new Dictionary<string, object>();
            TableName = magic.tableName;
            Core.Put(Raw, "tableName" , TableName);
            Core.Put(Raw, "columns" , magic.formfields);
            this.list_column = Json.fromJson<List<Dictionary<string, object>>>(magic.formfields);
            this.ParseColumnsList();
            fullcolumn = FilterColumns(null);
            return this.Raw;
        }

        /// <summary>
        /// Looks the name up in sys_data through DBtoDataTable and returns the FromDataTable
        /// status: 0 not found, -1 disabled or unresolved, 1 loaded.
        /// </summary>
        public int FromTemplate(string name)
        {
            DBDataTable dt = DBtoDataTable(this.Dao, name);
            return this.FromDataTable(dt);
        }


        /// <summary>
        /// Builds an enabled in-memory "table" view from the database's field info, with every key
        /// of each field info lower-cased before it becomes a column definition.
        /// </summary>
        public int FromDbTable(string table)
        {
            IDao dao = this.Dao ?? DaoSeesion.GetDao();
            var fis = dao.GetFieldInfo(table);
            var rs = new List<Record>();
            fis.ForEach(f => rs.Add(Record.Parse(f, x => x.Key = x.Key.ToLower())));
            var dt = new DBDataTable()
            {
                columns = Json.toJson(rs),
                tableName = table,
                type = "table",
                enable = 1,
            };
            return this.FromDataTable(dt);
        }

        /// <summary>
        /// Doubles single quotes so the value can sit inside a '...' SQL literal, e.g. it's becomes
        /// it''s; null stays null.
        /// </summary>
        private static string EscapeSqlValue(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

        public static DBDataTable DBtoDataTable(string tableName)
        {
            return DBtoDataTable(null, tableName);
        }
		/// <summary>
		/// Matches sys_data.name case-insensitively by applying upper() on both sides and converts
		/// the fetched row to a DBDataTable; returns null when no row matches.
		/// </summary>
		public static DBDataTable DBtoDataTable(IDao dao, string tableName)
        {
			if (dao == null) dao = DaoSeesion.GetDao();
            Record dr = dao.Fetch("select * from sys_data where upper(name)=upper('" + EscapeSqlValue(tableName) + "')");
            return dr != null ? Core.ToClass<DBDataTable>((Dictionary<string, object>)dr) : null;
        }

        /// <summary>
        /// Resolves the dao in order: argument, Dao, session dao. The result is kept in Dao so
        /// later calls such as FetchConnDao reuse it. Returns 0 when no sys_data row matches.
        /// </summary>
        public int FromDataTable(IDao dao, string tableName, string param)
        {
            if (dao == null) dao = this.Dao;
			if (dao == null) dao = DaoSeesion.GetDao();
            if (dao != null) this.Dao = dao;
            Record dr = dao != null ? dao.Fetch("select * from sys_data where upper(name)=upper('" + EscapeSqlValue(tableName) + "')") : null;
            if (dr == null) return 0;
            DBDataTable table = Core.ToClass<DBDataTable>((Dictionary<string, object>)dr);
            return this.FromDataTable(table, param);
        }
        public int FromDataTable(DBDataTable dt)
        {
            return FromDataTable(dt, null);
        }
        /// <summary>
        /// Central loader that the other sys_data paths reach. Order and Group are cleared first,
        /// so even a 0 or -1 result leaves them null. Returns 0 for a null table, -1 for a disabled
        /// one (enable below 1) or an sql view that cannot be resolved, and 1 otherwise.
        /// </summary>
        public int FromDataTable(DBDataTable dt, string param)
        {
            this.Order = null;
            this.Group = null;
            if (dt == null) return 0;
            if (dt.enable < 1) return -1;
            this.Param = Json.fromJson<List<Record>>(dt.param);
            // @@ placeholders in the column JSON are filled from param or from parameter defaults;
            // ignore=true keeps the partly filled text even when some parameter has neither.
            dt.columns = this.MatchParam(dt.columns, param, true);
            Relation = Json.fromJson<Record>(dt.relation);
            this.Conn = dt.conn;
            this.TableName = dt.tableName;
            Data = dt.data;
            list_column = Json.fromJson<List<Dictionary<string, object>>>(dt.columns);
            Raw = Core.ToDic<DBDataTable>(dt);
            // The condition is cleared and bound to the dialect and the newly read column list, so
            // filters from an earlier load do not carry over.
            this.Condition.Clear();
            this.Condition.DialectType = this.DbDialect;
            Condition.InitFieldMapping(this.ParseColumnsList());

            string type = dt.type;
            if (String.IsNullOrEmpty(type) || type.Equals("table"))
            {
                this.Type = DaoHelpType.Table;
                TableName = dt.tableName;

            }
            else if (type.Equals("exec"))
            {
                this.Type = DaoHelpType.Exec;
            }
            else if (type.Equals("pro"))
            {
                this.Type = DaoHelpType.Pro;
            }
            else if (type.Equals("sql"))
            {
                this.Type = DaoHelpType.Sql;
                // An sql view needs either data (SQL text) or a tableName. Without a tableName,
                // data must resolve completely, because strict MatchParam returns null when any
                // parameter lacks a value; the decoded SQL then supplies the table name,
                // condition, order and group.
                if (String.IsNullOrEmpty(dt.data) && String.IsNullOrEmpty(dt.tableName)) return -1;
                if (String.IsNullOrEmpty(dt.tableName))
                {
                    Data = MatchParam(Data, param);
                    if (String.IsNullOrEmpty(Data)) return -1;
                    Sqls sq = Sqls.Decoder(Data);
                    this.TableName = sq.TableName;
                    this.Condition.Put(sq.Condition == null ? null : sq.Condition.ToString());
                    this.Order = sq.Order;
                    // Sort entries decoded from the view's own SQL are marked fixed.
                    Order?.UpdateAllProperty("fixed", true);
                    this.Group = sq.Group;
                }
                else
                {
                    // With a tableName, the name itself may carry @@ placeholders and must resolve
                    // completely in the same way.
                    TableName = MatchParam(TableName, param);
                    if (String.IsNullOrEmpty(TableName)) return -1;
                }
            }
            // Builds the shown list, the column map and the sort from the loaded columns; this
            // list is kept as fullcolumn for query forms.
            fullcolumn = FilterColumns(null);
            return 1;
        }

        /// <summary>
        /// 过滤掉不需要要输出的列
        /// </summary>
        /// <param name="filterCName"></param>
        /// eg:"id,username"过滤掉id和username两个列,如果填空则全部都要输出.
        public List<Dictionary<string, object>> FilterColumns(string filterCName)
        {
            // An empty or missing list is returned as is, without clearing columns, Order or
            // expressList, so those keep their previous contents.
            if (list_column == null || list_column.Count < 1) return list_column;
            // A comma is appended so each name is matched as "name," inside the filter: with
            // "id,username" the field id matches "id," and is skipped, while a field named user is
            // kept.
            if (!String.IsNullOrEmpty(filterCName)) filterCName += ",";
            columns.Clear();
            if (Order == null) Order = new OrderBy();
            Order.Clear();
            expressList.Clear();
            List<Dictionary<string, object>> p = new List<Dictionary<string, object>>();
            foreach (Dictionary<string, object> d in list_column)
            {
                string col = Core.GetString<object>(d, "fieldname,name,oldname", true);
                string ali = Core.GetString<object>(d, "as,name", true);
                string order = Core.GetString<object>(d, "order", true);
                // A column is hidden only when isshow equals "false" in any letter case; hidden
                // columns still add their expression and sort key below.
                bool show = !Core.GetString<object>(d, "isshow", true).ToLower().Equals("false");
                if (d.ContainsKey("expression")) expressList.Add(Core.GetString<object>(d, "expression"));
                if (String.IsNullOrEmpty(col)) continue;
                if (!String.IsNullOrEmpty(filterCName) && filterCName.IndexOf(col + ",") >= 0) continue;
                if (!String.IsNullOrEmpty(filterCName) && !String.IsNullOrEmpty(ali) && filterCName.IndexOf(ali + ",") >= 0) continue;
                if (show)
                {
                    p.Add(d);
                    Core.Put<string>(columns, col, Strings.IsBlank(ali) ? col : ali);
                }
                if (!String.IsNullOrEmpty(order))
                {
                    // The sort is pushed even for hidden columns, using the field name and the
                    // alias.
                    Order.Push(col, order, ali);
                }
            }
            // list_column is replaced by the shown subset, so hidden columns are gone for every
            // later call.
            list_column = p;
            return list_column;
        }

        public List<Dictionary<string, object>> MatchColumns(string columnString)
        {
            return this.MatchColumns(columnString, null);
        }

        /// <summary>
        /// column 数据示例: {name:"别名"} 
        /// 查询任意列, Key只能是上面当中fieldname,name,oldname指定的其中一个
        /// 仅显示列 id,name,username,url
        /// 显示所有列,并屏蔽name,url列 !name,!url
        /// 
        /// 参数值: json字符串
        /// 返回的字段值前端json, fieldname属性为显示的字段,  as属性为别名 value属性为值
        /// </summary>
        /// <returns></returns>
        public List<Dictionary<string, object>> MatchColumns(string columnString, string propName)
        {
            if (list_column == null) return null;
            // Blank input keeps the current list and leaves columns and Order untouched.
            if (String.IsNullOrEmpty(columnString)) return list_column;

            if (Order != null) Order.RemoveAllAlias();

            bool isdefaultSort = true;
            // Any ':' means the caller supplies the sort, so the default sort is cleared and only
            // the directions named here are pushed.
            if (columnString.Contains(":"))
            {
                isdefaultSort = false;
                if (Order == null) Order = new OrderBy();
                Order.Clear();
            }
            string[] arr_col = columnString.Split(',');

            // Prefixing a comma puts a leading "!" at index 1, so the > 0 test finds "!" anywhere
            // in the string, including the first position.
            if (("," + columnString).IndexOf("!", StringComparison.Ordinal) > 0)
            {
                string filter_str = "";
                string reverse_str = "";
                foreach (string column in arr_col)
                {
                    if (Strings.isBlank(column) || (column.StartsWith("!") && column.Length < 2))
                    {
                        continue;
                    }
                    if (column.StartsWith("!")) filter_str += (column + ",");
                    else reverse_str += column + ",";

                }
                if (reverse_str.EndsWith(",")) reverse_str = reverse_str.Substring(0, reverse_str.Length - 1);
                // When every entry is negated, hiding is left to FilterColumns, which also
                // rebuilds the default sort; "!name,!url" is passed as "!name,!url," and its
                // substring test finds "name," and "url," there.
                if (Strings.isBlank(reverse_str)) return FilterColumns(filter_str);
                // Mixed input such as "id,name,!url" keeps only the positive entries; the negated
                // ones have no further effect, since the positive list already limits the columns.
                arr_col = reverse_str.Split(',');
            }

            columns.Clear();
            if (Strings.isBlank(propName)) propName = "fieldname";
            // Columns are looked up by propName (fieldname by default) and by alias; an alias
            // found in dic_as is mapped back to its fieldname before the lookup.
            var dic_list_col = Core.Rever(list_column, propName);
            var dic_as = Core.Rever(list_column, "as");
            var lis = new List<Dictionary<string, object>>();
            foreach (string tmp_col in arr_col)
            {
                string column = tmp_col;
                string order_name = null;
                if (column.Contains(":"))
                {
                    // The text after ':' is the sort direction: "name:desc" gives desc and "name:"
                    // gives asc; the suffix is then removed from the name.
                    var orderm = Regex.Match(column, ":(\\w*\\d*)");
                    if (orderm.Success)
                    {
                        order_name = orderm.Groups[1].Value;
                        if (String.IsNullOrEmpty(order_name)) order_name = "asc";
                    }
                    column = Regex.Replace(column, ":(\\w*\\d*)", "");
                }
                var col_name = column;
                var alias = "";
                // The greedy first group splits at the last "@@", so "user@@u" gives column user
                // with alias u, and "a@@b@@c" gives column "a@@b" with alias c.
                var m = Regex.Match(column, "([\\w\\W]*)@@(\\w*)");
                if (m.Success)
                {
                    col_name = m.Groups[1].Value;
                    alias = m.Groups[2].Value;
                }
                if (dic_as != null && dic_as.ContainsKey(col_name))
                {
                    var thedic = dic_as[col_name];
                    if (thedic.ContainsKey("fieldname")) col_name = (string)thedic["fieldname"];
                }

                if (dic_list_col.ContainsKey(col_name))
                {
                    Dictionary<string, object> theCol = dic_list_col[col_name];
                    if (Strings.HasValue(alias)) Core.Put(theCol, "as", alias);
                    bool show = !Core.GetString<object>(theCol, "isshow", true).ToLower().Equals("false");
                    if (show)
                    {
                        string theAs = Core.Get<string>(theCol, "as", true);
                        Order?.UpdateAlias(col_name, theAs);
                        lis.Add(theCol);
                        Core.Put(columns, col_name, Strings.IsBlank(theAs) ? col_name : theAs);
                    }
                    // Sorts are pushed only when some entry in the input had a ':'; entries
                    // without a direction then add no sort.
                    if (!isdefaultSort && !String.IsNullOrEmpty(order_name))
                    {
                        Order.Push(col_name, order_name, Core.Get<string>(theCol, "as", true));
                    }
                }
            }
            // Names that match no column are dropped silently, and the result follows the input
            // order rather than the template's order.
            list_column = lis;
            return list_column;
        }

        /// <summary>
        /// 解析字段列表
        /// </summary>
        /// <returns></returns>
        public List<Dictionary<string, object>> ParseColumnsList()
        {
            // Normalises Raw["columns"] to a list of dictionaries: a JSON string is parsed, and an
            // ArrayList such as JavaScriptSerializer produces is cast. The result is stored back
            // in Raw, so the next call returns the stored list directly. Returns null when Raw or
            // its columns entry is missing.
            if (Raw != null)
            {
                var columnKey = Core.HaveKey(Raw, "columns");
                if (Strings.IsBlank(columnKey)) return null;
                var obj_cols = Core.Get(Raw, "columns");
                if (obj_cols == null) return null;
                List<Dictionary<string, object>> lis_cols = null;
                if (obj_cols is string)
                {
                    lis_cols = Json.fromJson<List<Dictionary<string, object>>>((String)obj_cols);
                }
                else
                {
                    if (obj_cols is List<Dictionary<string, object>>)
                    {
                        lis_cols = (List<Dictionary<string, object>>)obj_cols;
                        return lis_cols;
                    }
                    if (obj_cols is ArrayList)
                    {
                        // The cast throws if any element is not a Dictionary<string, object>.
                        lis_cols = ((ArrayList)obj_cols).Cast<Dictionary<string, object>>().ToList();
                    }
                }
                Core.Put(Raw, "columns", lis_cols);
                return lis_cols;
            }
            return null;
        }

        public Record GenBean(string bean, int option, out string message)
        {
            // Delegates bean generation to GenBeanTool, passing this view.
            return GenBeanTool.GenBean(this, bean, option, out message);
        }

        /// <summary>
        /// Returns the bean's own spelling of the key for each column whose unique flag is exactly
        /// the lowercase string "true"; columns whose field name the bean does not contain are
        /// skipped. The full column list from Raw is used, not only the shown columns.
        /// </summary>
        public List<string> HasUniqueFields(Record bean)
        {
            List<string> lis = new List<string>();
            if (columns == null) return lis;
            foreach (var field in ParseColumnsList())
            {
                string uniquekey = Core.HaveKey(field, "unique");
                if (Strings.IsBlank(uniquekey)) continue;
                if (Core.GetString<object>(field, uniquekey) != "true") continue;

                string fieldname = Core.GetString<object>(field, "fieldname", true);
                string beankey = Core.HaveKey(bean, fieldname);
                if (Strings.IsBlank(beankey)) continue;
                lis.Add(beankey);
            }
            return lis;
        }


        /// <summary>
        /// Lists the field names whose unique flag reads true in any letter case, taken from the
        /// full column list in Raw rather than only the shown columns.
        /// </summary>
        public List<string> HasUniqueFields()
        {
            List<string> lis = new List<string>();
            if (columns == null) return lis;
            foreach (var field in ParseColumnsList())
            {
                string uniquekey = Core.HaveKey(field, "unique");
                if (Strings.IsBlank(uniquekey)) continue;
                if (Core.GetString<object>(field, uniquekey).ToLower().Equals("true"))
                    lis.Add(Core.GetString<object>(field, "fieldname", true));
            }
            return lis;
        }
        /// <summary>
        /// 从数据视图中获取字段, 支持判定模式
        /// </summary>
        /// <param name="propName">属性名称</param>
        /// <param name="val">属性的值</param>
        /// <returns>数据视图中所需的字段,既最终输出的字段</returns>
        public List<string> GetFields(string propName, params object[] val)
        {
            List<string> fieldNames = new List<string>();
            if (columns == null) return fieldNames;
            foreach (Dictionary<string, object> field in list_column)
            {
                if (!field.ContainsKey(propName)) continue;
                //Key键匹配模式/Key键名匹配模式
                if (val == null || val.Length < 1) fieldNames.Add(propName);
                //属性匹配模式
                else if (val.Any(o => Core.Get(field, propName).Equals(o))) fieldNames.Add(Core.GetString<object>(field, "fieldname"));
            }
            return fieldNames;
        }

        /// <summary>
        /// Returns the first field name, in column order, that occurs anywhere in matchStr: with
        /// fields id and then userid, "userid=5" yields id because the substring test succeeds
        /// first.
        /// </summary>
        public string FindField(string matchStr)
        {
            if (Strings.IsBlank(matchStr)) return null;
            var lis = ParseColumnsList();
            return lis.Select(item => Core.GetString<object>(item, "fieldname")).FirstOrDefault(fieldName => !Strings.IsBlank(fieldName) && matchStr.IndexOf(fieldName, StringComparison.Ordinal) > -1);
        }

        /// <summary>
        /// Turns one named relation entry into records. For any key other than "query", the entry
        /// is served only when Raw's type is empty or "table".
        /// </summary>
        public List<Record> GetRelationAction(String key)
        {
            if (Strings.IsBlank(key)) return null;
            if (Relation == null) return null;
            if (key != "query" && Strings.HasValue(Core.GetString<object>(Raw, "type")) && !Raw["type"].Equals("table")) return null;
            key = Core.HaveKey(Relation, key);
            if (Strings.IsBlank(key)) return null;
            var obj = Relation[key];
            if (obj == null) return null;
            var lis = new List<Record>();
            var datatype = obj.GetType();
            // An ArrayList gives one record per item, and so does an object[]. A string may hold a
            // JSON array, a JSON object or plain SQL, which becomes a record with a single "sql"
            // entry; any other type yields an empty list.
            if (datatype == typeof(ArrayList))
            {
                foreach (var o in (ArrayList)obj)
                {
                    lis.Add(Record.Parse(o));
                }
            }
            
            if (datatype == typeof(object[]))
            {
                lis.AddRange(((object[])obj).Select(item => Record.Parse(item)));
                return lis;
            }
            if (datatype == typeof(String))
            {
                string stritem = (String)obj;
                if (stritem.StartsWith("[") && stritem.EndsWith("]"))
                {
                    lis.AddRange(Json.fromJson<List<Record>>(stritem));
                }
                else if (stritem.StartsWith("{") && stritem.EndsWith("}"))
                {
                    lis.Add(Json.fromJson<Record>(stritem));
                }
                else
                {
                    lis.Add(new Record() { { "sql", stritem } });
                }
            }
            return lis;
        }

        public List<string> GetGenFields(string matchStr)
        {
            // Always throws YFException.
            throw new YFException("重写");
        }

        /// <summary>
        /// Adds a condition text, first creating a Condition bound to the full column list and
        /// dialect if it is null; empty text is ignored.
        /// </summary>
        public void SqlText(string conditionText)
        {
            if (String.IsNullOrEmpty(conditionText)) return;
            if (this.Condition == null) this.Condition = new Cnd(this.ParseColumnsList(), DbDialect);
            this.Condition.Put(conditionText);
        }

        public void SqlText(Dictionary<string, object> sqldic)
        {
            if (sqldic == null) return;
            if (this.Condition == null) this.Condition = new Cnd(this.ParseColumnsList(), DbDialect);
            this.Condition.Put(sqldic);
        }
        /// <summary>
        /// Adds cnd's rendered text; unlike the other overloads, this one expects Condition to be
        /// non-null.
        /// </summary>
        public void SqlText(Cnd cnd)
        {
            if (cnd == null) return;
            this.Condition.Put(cnd.ToString());
        }
        public string SqlText()
        {
            // Assembles the query from the column map, table name, where, group and order;
            // GetColumn returns an empty string when no columns are shown.
            return "select " + this.GetColumn() + " from " + this.GetTableName() + this.GetWhere() + this.GetGroup() + this.GetOrder();
        }
        public string PagingSqlText(DbDialectType dialect, Pager pager)
        {
            switch (dialect)
            {
                case DbDialectType.ORACLE:
                    // With offset 20 and page size 10, rows up to ROWNUM 30 are numbered RN, and
                    // only those with RN above 20 are returned.
                    string to_sql = ") T WHERE ROWNUM <= " + (pager.GetOffset() + pager.GetPageSize()) + ") WHERE RN > " + pager.GetOffset();
                    return "SELECT * FROM (SELECT T.*, ROWNUM RN FROM (" + this.SqlText() + to_sql;
                case DbDialectType.SQLSERVER:
                    // The first page uses a plain TOP. Later pages exclude the first offset keys
                    // with NOT IN, e.g. offset 20, size 10: top 10 rows where the key is not in
                    // the top 20 keys. The key is the first column whose gen value is id or uuid,
                    // or "id" when there is none.
                    if (pager.GetOffset() <= 0)
                    {
                        return "select top " + pager.GetPageSize() + " " + this.GetColumn() + " from " + this.GetTableName() + this.GetWhere() + this.GetGroup() + this.GetOrder();
                    }
                    else
                    {
                        var pKeys = this.GetFields("gen", "id", "uuid");
                        var pKey = pKeys?.Count > 0 ? pKeys[0] : "id";
                        var where = this.GetWhere();
                        var p_sql = pKey + " not in (select top " + pager.GetOffset() + " " + pKey + " from " + this.GetTableName() + where + this.GetGroup() + this.GetOrder() + ")";
                        return "select top " + pager.GetPageSize() + " " + this.GetColumn() + " from " + this.GetTableName() + (Strings.HasValue(where) ? (where + " and " + p_sql) : " where " + p_sql) + this.GetGroup() + this.GetOrder();
                    }
                case DbDialectType.MYSQL:
                    // The offset comes from the page number: page 3 with size 10 gives "limit
                    // 20,10".
                    return this.SqlText() + " limit " + ((pager.GetPageNumber() - 1) * pager.GetPageSize()) + "," + pager.GetPageSize();
                case DbDialectType.SQLITE:
                    return this.SqlText() + " limit " + ((pager.GetPageNumber() - 1) * pager.GetPageSize()) + "," + pager.GetPageSize();
                // Other dialects get the query without paging.
                default:
                    return this.SqlText();
            }
        }
        public void ClearSqlText()
        {
            this.Condition.Clear();
        }

        /// <summary>
        /// Returns the shown columns with fieldname overwritten by the alias. The dictionaries are
        /// the ones held in list_column, so later calls that read fieldname see the alias.
        /// </summary>
        public List<Dictionary<string, object>> GetListColumns()
        {
            var lis = new List<Dictionary<string, object>>();
            foreach (var d in list_column)
            {
                var name = Core.GetString<object>(d, "as", true);
                if (Strings.HasValue(name))
                {
                    Core.Put(d, "fieldname", name);
                    lis.Add(d);
                }
                else
                {
                    lis.Add(d);
                }
            }
            return lis;
        }

        /// <summary>
        /// Joins the column expressions with Condition. Each expression is parsed by a fresh Cnd
        /// and skipped when its text, with all whitespace removed and lower-cased, already occurs
        /// in the condition. An expression yielding "status = 1" adds nothing when the condition is
        /// "where a=2 and status=1".
        /// </summary>
        public string GetWhere()
        {
            string where = Condition?.ToString();
            StringBuilder sb = new StringBuilder();
            if (expressList.Count > 0)
            {
                Cnd preParse = new Cnd(ParseColumnsList(), DbDialect);
                foreach (string express in expressList)
                {
                    preParse.Clear();
                    string express_where = preParse.Put(express).ToString();
                    if (!string.IsNullOrEmpty(where))
                    {
                        string trimwhere = Regex.Replace(where, "\\s*", "").ToLower();
                        if (trimwhere.IndexOf(Regex.Replace(express_where, "\\s*", "").ToLower()) < 0)
                        {
                            sb.Append(express_where + " and ");
                        }
                    }
                    else sb.Append(express_where + " and ");
                }
                // Removes the trailing " and ", which is five characters.
                if (Strings.HasValue(sb.ToString()) && sb.ToString().EndsWith(" and ")) sb.Length = sb.Length - 5;
            }
            string express_syntax = sb.ToString();
            if (Strings.isBlank(where) && Strings.isBlank(express_syntax)) return "";
            where = Regex.Replace(where, "^where\\s*", "");
            if (!string.IsNullOrEmpty(express_syntax) && !string.IsNullOrEmpty(where))
            {
                express_syntax += " and ";
            }
            return " where " + express_syntax + where;
        }

        public string GetTableName()
        {
            return TableName;
        }

        public string GetColumn()
        {
            return GetColumn("", ",");
        }
        /// <summary>
        /// Joins each entry as prefix + field + " as " + alias, separated by splitStr, then cuts
        /// off the last separator. Every map value is non-blank, so each entry gets "as": {id:id,
        /// user_name:name} with prefix "t." gives "t.id as id,t.user_name as name".
        /// </summary>
        public string GetColumn(String prefix, String splitStr)
        {
            string str = "";
            if (columns == null || columns.Count == 0) return str;
            str = columns.Aggregate(str, (current, fn) => current + (prefix + fn.Key + (Strings.IsBlank(fn.Value) ? "" : " as " + fn.Value) + splitStr));
            return str.Length > splitStr.Length ? str.Substring(0, str.Length - splitStr.Length) : str;
        }

        public string GetGroup()
        {
            return Group == null ? "" : Group.ToString();
        }

        public string GetOrder()
        {
            return Order == null ? "" : Order.ToString();
        }

        public bool IsNull()
        {
            // Counts as unloaded when either the raw definition or the column list is missing.
            return Raw == null || list_column == null;
        }

        public object GetQueryForm()
        {
            return Raw == null ? null : Core.Get(Raw, "queryform", true);
        }
        /// <summary>
        ///  用来查询搜索表单的
        /// </summary>
        /// <returns></returns>
        public List<Dictionary<string, object>> GetAllQueryColumns()
        {
            // Keeps the columns from the load-time list whose isshow value does not start with
            // "-", ordered by that value as a string, so "1", "10" and "2" come out in that order.
            return fullcolumn.Where(x => !Regex.IsMatch(Core.GetString<object>(x, "isshow"), "^-")).OrderBy(v => Core.GetString<object>(v, "isshow")).ToList();
        }

        public List<Dictionary<string, object>> GetFullColumns()
        {
            return fullcolumn;
        }

        public static string GetTableName(string templateName, IDao dao)
        {
            if (dao == null)
                dao = DaoSeesion.GetDao();
            // Reads the tablename column of the sys_data row whose name matches
            // case-insensitively.
            return dao.GetValue<string>("select tablename from sys_data where upper(name)=upper('" + EscapeSqlValue(templateName) + "')");
        }

        public string MatchParam(string source, string paramDataDic)
        {
            // Strict form: returns null unless every parameter received a value.
            return MatchParam(source, paramDataDic, false);
        }

        /// <param name="ignore">是否忽略不匹配</param>
        public string MatchParam(string source, string paramDataDic, bool ignore)
        {
            if (Strings.IsBlank(source)) return null;
            if (!source.Contains("@@")) return source;
            if (Param == null) return source;
            Record pDataDic = new Record();
            if (Strings.HasValue(paramDataDic)) pDataDic = Json.fromJson<Record>(paramDataDic);
            string end = source;
            int num = Param.Count;
            foreach (Record x in Param)
            {
                string fieldname = x.GetString("fieldname", true);
                string defaultvalue_key = Core.HaveKey(pDataDic, fieldname);
                if (Strings.HasValue(defaultvalue_key))
                {
                    num--;
                    end = Strings.Mapping(end, fieldname, EscapeSqlValue(pDataDic[defaultvalue_key].ToString()));
                }
                else
                {
                    defaultvalue_key = Core.HaveKey(x, "defaultValue,default,dvalue");
                    if (Strings.HasValue(defaultvalue_key))
                    {
                        num--;
                        end = Strings.Mapping(end, fieldname, x[defaultvalue_key].ToString());
                    }
                }
            }
            if (ignore) return end;
            return num == 0 ? end : null;
        }

        /// <summary>
        /// 1,构建能解析外部参数的表视图,2,只对sql类型的表格视图起效,3,为展开式列表构建代码生成器的列配置信息
        /// </summary>
        /// <param name="param"></param>
        public void ResetParam(string param)
        {
            if (Strings.IsBlank(param)) return;
            if (Raw == null) return;
            string type = Core.GetString<object>(Raw, "type");
            if (!type.Equals("sql")) return;
            if (Param == null || Param.Count < 1) return;
            this.TableName = Core.GetString<object>(Raw, "tableName", true);
            Data = Core.GetString<object>(Raw, "data");
            Type = DaoHelpType.Sql;
            if (String.IsNullOrEmpty(Data) && String.IsNullOrEmpty(TableName)) return;
            if (String.IsNullOrEmpty(TableName))
            {
                Data = MatchParam(Data, param);
                if (String.IsNullOrEmpty(Data)) return;
                Sqls sq = Sqls.Decoder(Data);
                TableName = sq.TableName;
                Condition.Put(sq.Condition == null ? null : sq.Condition.ToString());
                Order = sq.Order;
                Order?.UpdateAllProperty("fixed", true);
                Group = sq.Group;
            }
            else
            {
                TableName = MatchParam(TableName, param);
                if (String.IsNullOrEmpty(TableName)) return;
            }
        }

        public void Reset()
        {
            // Converts Raw back into a DBDataTable and reloads it without parameters, which clears
            // Condition and rebuilds the column list from the stored columns.
            DBDataTable table = Core.ToClass<DBDataTable>(this.Raw);
            this.FromDataTable(table, null);
        }

        public IDao FetchConnDao()
        {
            // With a connection string set, a new YFDao is created for it on every call; otherwise
            // Dao is used, or the session dao when Dao is null.
            if (Strings.IsBlank(Conn))
                return this.Dao ?? DaoSeesion.GetDao();
            else
                return new YFDao(Conn);
        }
    }
}
