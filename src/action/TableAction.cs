/*
 * Builds an in-memory list of column descriptions for one table and turns it into DDL statements
 * or JSON. The list is filled by one of the constructors and then by the chainable PushField
 * overloads. Those overloads pass strings, JSON, dictionaries and DaoHelp column rows down to
 * PushField(FieldInfo). CreateTable, AddColumns and ReName each pick only the fields whose
 * ActionCode matches their SqlTableAction value, and run the resulting SQL through the given dao.
 * These three also copy the dao's Dialect into the Dialect property, which OutJson later uses to
 * name types, so calling OutJson before any of them leaves Dialect at Default.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using MidaLia.bean;
using MidaLia.lang;
using MidaLia.dao;
using MidaLia.data;
using MidaLia.json;
namespace MidaLia.action{
    public class TableAction
    {
        public TableAction(string tableName)
        {
            FieldInfoList = new List<FieldInfo>();
            TableName = tableName;
        }
        /// <summary>
        /// Keeps the caller's list itself, not a copy, so later pushes also change that list;
        /// TableName stays null until it is set.
        /// </summary>
        public TableAction(List<FieldInfo> fis)
        {
            FieldInfoList = fis;
        }

        /// <summary>
        /// Reads the Table attribute for the name and one FieldInfo per instance property; if the
        /// name is blank, FieldInfoList stays null.
        /// </summary>
        public TableAction(Type type)
        {
            // Without a Table attribute, table is null and TableName becomes null, so the blank
            // check below returns early.
            Table table =
                (Table)Attribute.GetCustomAttribute(type, typeof(Table));
            TableName = table?.TableName;
            if (Strings.IsBlank(TableName)) return;
            FieldInfoList = new List<FieldInfo>();
            // Non-public instance properties are read too, not only public ones.
            System.Reflection.PropertyInfo[] items =
                type.GetProperties(System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic |
                                   System.Reflection.BindingFlags.Instance);
            foreach (System.Reflection.PropertyInfo prop in items)
            {
                FieldInfo fi = new FieldInfo();
                fi.OldName = prop.Name;
                fi.Name = prop.Name;
                // Type text comes from the CLR type name: System.Int32 lowercases to system.int32,
                // loses system. and becomes int; System.DateTime becomes date and System.String
                // becomes string.
                fi.Type = prop.PropertyType.ToString().ToLower().Replace("system.", "").Replace("datetime", "date")
                    .Replace("int32", "int");
                Column att = (Column)Attribute.GetCustomAttribute(prop, typeof(Column));
                if (att != null)
                {
                    // Properties marked IsExt get no FieldInfo at all.
                    if (att.IsExt)
                    {
                        continue;
                    }
                    if (Strings.HasValue(att.Name)) fi.Name = att.Name;
                    fi.Length = att.Length;
                    // DataType and Holden are copied only when above zero, so the FieldInfo keeps
                    // its own value otherwise; Gen, IsNull, Pk and Descr are always copied from
                    // the attribute.
                    if (att.DataType > 0) fi.DataType = (int)att.DataType;
                    if (att.Holden>0) fi.Holden = att.Holden ;
                    if (att.Dvalue != null) fi.Dvalue = att.Dvalue.ToString();
                    fi.Gen = (int)att.Gen;
                    fi.IsNull = att.IsNull;
                    fi.Pk = att.Pk;
                    fi.Descr = att.Descr;
                }
                FieldInfoList.Add(fi);
            }
        }

        //自动循环字段集合
        public TableAction PushField(DaoHelp daoHelp)
        {
            // Returns the instance unchanged when there is no helper or no column rows; each row
            // goes through the dictionary overload.
            if (daoHelp == null || daoHelp.IsNull()) return this;
            List<Dictionary<string, object>> list = daoHelp.GetFullColumns();
            if (list == null || list.Count < 1) return this;
            list.ForEach(x => PushField(x));
            return this;
        }

        //从普通字符串表述的
        public TableAction PushField(string tplStr)
        {
            // Only text wrapped in braces (one record) or brackets (an array of records) is read;
            // any other text adds nothing.
            if (tplStr.StartsWith("{") && tplStr.EndsWith("}"))
            {
                Record rec = Json.fromJson<Record>(tplStr);
                return PushField(rec);
            }
            if (tplStr.StartsWith("[") && tplStr.EndsWith("]"))
            {
                List<Record> list = Json.fromJson<List<Record>>(tplStr);
                foreach (Record item in list)
                {
                    PushField(item);
                }
            }
            return this;
        }
        public TableAction PushField(Dictionary<string,object> dic)
        {
            FieldInfo fi = new FieldInfo();
            // These keys match the ones OutJson writes (fieldname, type, length, title and a
            // *value key such as defaultValue), so its records can be pushed back in.
            fi.Name = Core.GetString(dic, "fieldname", true);
            fi.Type = Core.GetString(dic, "type", true);
            fi.Length = Core.Get<int>(dic, "length", true);
            // Missing or non-positive lengths are stored as -1; OutJson writes no length below 1.
            if (fi.Length < 1) fi.Length = -1;
            string gen = Core.GetString(dic, "gen", true);

            // Dvalue comes from a key matched by \w*value ignoring case, e.g. defaultValue or
            // value.
            fi.Dvalue = Core.GetString(dic, new Regex(@"\w*value", RegexOptions.IgnoreCase));
            fi.Descr = Core.GetString(dic, "title", true);
            // gen is not stored on the field; it only clears IsNull when it contains id, which
            // also covers uuid, while autonum leaves IsNull untouched.
            if (!string.IsNullOrEmpty(gen) && Regex.IsMatch(gen, @"(uuid)|(id)", RegexOptions.IgnoreCase))
            {
                fi.IsNull = false;
            }
            PushField(fi);
            return this;
        }
        public TableAction PushField(FieldInfo fi)
        {
            // Creates the list on first use, e.g. after the Type constructor left it null, and
            // appends without checking for duplicate names.
            if (FieldInfoList == null) FieldInfoList = new List<FieldInfo>();
            FieldInfoList.Add(fi);
            return this;
        }
        public List<FieldInfo> FieldInfoList { get; set; }
        public string TableName { get; set; }
        public DbDialectType Dialect { get; set; }
        public string GetColumnStr()
        {
            string str = "";
            // Joins names with commas and cuts the last one: fields a and b give "a,b," and then
            // "a,b"; an empty list gives an empty string.
            foreach (FieldInfo fi in FieldInfoList)
            {
                str += fi.Name + ",";
            }
            if (str.Contains(",")) str = str.Substring(0, str.Length - 1);
            return str;
        }
        public Receipt CreateTable(IDao dao)
        {
            Dialect = dao.Dialect;
            // These guards run before any SQL: a missing name, no fields, or a table the dao
            // reports as existing each return a Receipt with a message and execute nothing.
            if (string.IsNullOrEmpty(TableName)) return new Receipt(false, "未携带数据库表名");
            if (FieldInfoList == null || FieldInfoList.Count < 1) return new Receipt(false, "字段集合不能为空");
            if (dao.Exists(TableName)) return new Receipt(false, "数据库表已经存在");

            DbDialectType type = dao.Dialect;
            string str = "create table " + TableName + "(";
            List<string> incrs = new List<string>();
            foreach (FieldInfo fi in FieldInfoList)
            {
                // Only fields coded Create (0) enter the statement; the name check comes after
                // this filter, so unnamed fields with other codes are ignored here.
                if (fi.ActionCode != (int)SqlTableAction.Create) continue;// code!=0为非创建指令

                if (string.IsNullOrEmpty(fi.Name)) return new Receipt("字段名不能空");
                // FieldAdaptor returns the column definition first; an empty first entry skips the
                // field, and any further entries are separate statements kept until the table
                // exists.
                List<string> ls = FieldAdaptor.FieldTypeText(fi, type);
                if (string.IsNullOrEmpty(ls[0]))
                {
                    continue;
                }
                str += ls[0] + ",";
                if (ls.Count > 1)
                {
                    incrs.AddRange(ls.GetRange(1, ls.Count - 1));
                }
            }
            str = Strings.RightLess(str, 1);
            str += ")";
            int code = dao.Exec(str);
            if (code < 0)
            {
                return new Receipt("执行语句失败");
            }
            // Extra statements run only after create table succeeds, with ${T} replaced by the
            // table name; the first negative result stops the loop, and statements already run
            // stay applied.
            foreach (string fi in incrs)
            {
                string fn = fi;
                if (fi.Contains("${T}"))
                {
                    fn = fn.Replace("${T}", TableName);
                }
                code = dao.Exec(fn);
                if (code < 0)
                {
                    return new Receipt("执行语句失败");
                }
            }
            return new Receipt();
        }

        public Receipt AddColumns(IDao dao)
        {
            if (string.IsNullOrEmpty(TableName)) return new Receipt("数据库表名不存在");
            if (FieldInfoList == null || FieldInfoList.Count < 1) return new Receipt(false, "字段集合不能为空");
            Dialect = dao.Dialect;
            // All Add-coded columns go into a single alter table ... add statement, separated by
            // commas.
            string str = "alter table " + TableName + " add ";
            List<string> incrs = new List<string>();
            foreach (FieldInfo fi in FieldInfoList)
            {
                // Unlike CreateTable, the name check comes before the ActionCode filter, so any
                // unnamed field in the list aborts the call.
                if (string.IsNullOrEmpty(fi.Name)) return new Receipt("字段名不能空");
                if (fi.ActionCode != (int)SqlTableAction.Add) continue;//2为添加指令
                List<string> ls = FieldAdaptor.FieldTypeText(fi, Dialect);
                if (string.IsNullOrEmpty(ls[0]))
                {
                    continue;
                }
                str += ls[0] + ",";
                if (ls.Count > 1)
                {
                    incrs.AddRange(ls.GetRange(1, ls.Count - 1));
                }
            }
            str = Strings.RightLess(str, 1);
            int code = dao.Exec(str);
            if (code < 0)
            {
                return new Receipt("执行语句失败");
            }
            // Follow-up statements are handled as in CreateTable: ${T} is substituted and the loop
            // stops at the first negative result.
            foreach (string fi in incrs)
            {
                string fn = fi;
                if (fi.Contains("${T}"))
                {
                    fn = fn.Replace("${T}", TableName);
                }
                code = dao.Exec(fn);
                if (code < 0)
                {
                    return new Receipt("执行语句失败");
                }
            }
            return new Receipt();
        }

        //更名字段
        public Receipt ReName(YFDao dao)
        {

            Dialect = dao.Dialect;
            foreach (FieldInfo fi in FieldInfoList)
            {
                // One rename statement per field coded Rename with a non-empty OldName; the first
                // failure returns with dao.ErrorString, and earlier renames stay done.
                if (fi.ActionCode == (int)SqlTableAction.Rename && (!string.IsNullOrEmpty(fi.OldName)))
                {
                    int code = dao.Exec("alter table " + TableName + " rename column " + fi.OldName + " to " + fi.Name);
                    if (code < 0) return new Receipt("语句执行失败:" + dao.ErrorString);
                }

            }
            return new Receipt();
        }

        public string OutJson()
        {
            List<Record> ls = new List<Record>();
            foreach (FieldInfo fi in FieldInfoList)
            {
                Record rc = new Record();
                // Unnamed fields are skipped, and the title falls back to the name when Descr is
                // empty.
                if (string.IsNullOrEmpty(fi.Name)) continue;
                rc.Put("fieldname", fi.Name);
                if (!string.IsNullOrEmpty(fi.Descr)) rc.Put("title", fi.Descr);
                else rc.Put("title", fi.Name);
                string type = fi.Type;
                // A DataType of 0 or more is mapped through FieldAdaptor using Dialect; otherwise
                // the stored Type text is used, and empty text becomes string.
                if (fi.DataType > -1) type = FieldAdaptor.GetType(fi.DataType, Dialect);
                if (string.IsNullOrEmpty(type)) type = "string";
                rc.Put("type", type);
                if (fi.Length > 0) rc.Put("length", fi.Length);
                if (!string.IsNullOrEmpty(fi.Dvalue)) rc.Put("defaultValue", fi.Dvalue);
                // AutoNum (-1) is written as autonum; other values of 0 or more use the lowercased
                // GenType name, e.g. 101 gives timecode and 1 gives uuid; values below -1 write no
                // gen.
                if (fi.Gen == (int)GenType.AutoNum)
                {
                    rc.Put("gen", "autonum");
                }else if (fi.Gen > -1)
                    rc.Put("gen", Enum.Format(typeof(GenType), fi.Gen, "g").ToLower());
                ls.Add(rc);
            }
            return Json.toJson(ls);
        }
        /// <summary>
        /// 修正指定字段
        /// </summary>
        /// <param name="fieldName"></param>
        /// <param name="handle">操作字段闭包</param>
        /// <returns></returns>
        public bool RepairFieldInfo(string fieldName, Action<FieldInfo> handle)
        {
            bool ok = false;
            // Returns false for an empty name, no fields, no case-insensitive name match, or no
            // handler; only the first matching field is passed to the handler.
            if (string.IsNullOrEmpty(fieldName) || FieldInfoList == null || FieldInfoList.Count < 1) return ok;
            FieldInfo fi =
            FieldInfoList.FirstOrDefault(x => x.Name.ToLower() == fieldName.ToLower());
            if (fi == null) return ok;
            if (handle == null) return ok;
            // Exceptions from the handler reach the caller instead of becoming a false result.
            try
            {
                handle(fi);
                ok = true;
            }
            catch (Exception)
            {
                ok = false;
                throw;
            }
            return ok;
        }
    }
}
