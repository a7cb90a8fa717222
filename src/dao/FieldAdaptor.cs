/*
 * Maps the integer field type codes to column type strings for each dialect and builds column
 * definitions for CREATE statements. FieldDic holds a pipe-separated type list per dialect,
 * indexed by code. The $nL and $nH placeholders in those types stand for length and precision,
 * with n as the default. FieldTypeText resolves a FieldInfo's type, fills the placeholders, and
 * appends the primary key, auto-numbering, not-null and default clauses. For Oracle auto-numbering
 * it also returns sequence and trigger statements.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace MidaLia.dao
{
    /// <summary>
    /// 字段数据类型
    /// </summary>
    public class FieldAdaptor
    {
        /// <summary>
        /// Codes 0 to 7 index the lists in FieldDic; FLOAT and DOUBLE have no entry there or in
        /// TypeTextDic.
        /// </summary>
        public const int DEFAULT = 0;
        public const int STRING = 1;
        public const int INT = 2;
        public const int DATE = 3;
        public const int NUMBER = 4;
        public const int TEXT = 5;
        public const int FILE = 6;
        public const int BOOL = 7;
        public const int FLOAT = 8;
        public const int DOUBLE = 9;

        DbDialectType dbtype = DbDialectType.ORACLE;

        /// <summary>
        /// Generic type text per code; DEFAULT and STRING both read "string".
        /// </summary>
        public static readonly Dictionary<int, string> TypeTextDic = new Dictionary<int, string>() {
            {DEFAULT,"string" },
            {STRING,"string" },
            {INT,"int"},
            {DATE,"date"},
            {NUMBER,"number" },
            {TEXT,"text" },
            {FILE,"file" },
            {BOOL,"bool" }
        };


        /// <summary>
        /// 获得字段类型
        /// </summary>
        public static readonly Dictionary<DbDialectType, string> FieldDic = new Dictionary<DbDialectType, string>()
        {
            {DbDialectType.ORACLE,"varchar2($100L)|varchar2($100L)|int|date|number($1L,$0H)|clob|blob|char(1)" },
            {DbDialectType.SQLITE,"text|varchar($100L)|integer|date|real|text|blob|integer" },
            {DbDialectType.MYSQL,"varchar($100L)|varchar($100L)|int|date|float|text|blob|bit" }
        };

        /// <summary>
        /// 构造函数
        /// </summary>

        public FieldAdaptor() { }
        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="dbDialectType">数据库类型</param>

        public FieldAdaptor(DbDialectType dbDialectType) { dbtype = dbDialectType; }
        /// <summary>
        /// 获取字段类型描述
        /// </summary>
        /// <param name="index">字段类型</param>
        /// <param name="dbDialectType">数据库类型</param>
        /// <returns></returns>
        public static string GetType(int index, DbDialectType dbDialectType)
        {
            // Only Oracle, SQLite and MySQL have lists; any other dialect, or a code past the end
            // of the list (8 and 9 included), gives "". GetType(4, ORACLE) gives
            // "number($1L,$0H)", whose placeholders FieldTypeText fills.
            if (FieldDic.ContainsKey(dbDialectType))
            {
                var types = FieldDic[dbDialectType].Split('|');
                if (types.Count() > index)
                {
                    return types[index];
                }
            }

            return "";
        }
        /// <summary>
        /// 获取日期类型默认值
        /// </summary>
        /// <param name="dbDialectType"></param>
        /// <returns></returns>
        public static string DateDefaultValue(DbDialectType dbDialectType)
        {
            // Only Oracle has a date default, its sysdate function; every other dialect gets "".
            switch (dbDialectType)
            {
                case DbDialectType.ORACLE:
                    return "sysdate";
                default:
                    break;
            }
            return "";
        }
        /// <summary>
        /// 查找字段数据对应数据类型 
        /// </summary>
        /// <param name="type">数据类型名称</param>
        /// <returns></returns>
        public static FieldDataType FindFieldType(string type)
        {
            // Names are compared case-insensitively, and no match gives DEFAULT.
            foreach (var s in Enum.GetNames(typeof(FieldDataType)))
            {
                if (s.ToLower().Equals(type.ToLower()))
                {
                    return (FieldDataType)Enum.Parse(typeof(FieldDataType), s);
                }
            }
            return FieldDataType.DEFAULT;
        }
        /// <summary>
        /// 查找字段数据对应数据类型文本
        /// </summary>
        /// <param name="type">数据类型名称</param>
        /// <returns></returns>
        public static string FindFieldTypeText(string type)
        {
            // The matched enum member's integer value is the key into TypeTextDic; no match, or a
            // value missing there, gives "string".
            foreach (var s in Enum.GetNames(typeof(FieldDataType)))
            {
                if (s.ToUpper().Equals(type.ToUpper()))
                {
                    var ft = (int)(FieldDataType)Enum.Parse(typeof(FieldDataType), s);
                    if (TypeTextDic.ContainsKey(ft))
                    {
                        return TypeTextDic[ft];
                    }
                }
            }
            return "string";
        }
        /// <summary>
        /// 字段文本数组
        /// </summary>
        /// <param name="fi">字段信息</param>
        /// <param name="dbtType">数据库类型</param>
        /// <returns></returns>
        public static List<string> FieldTypeText(FieldInfo fi, DbDialectType dbtType)
        {
            // list[0] is the column definition, and any further entries, which only Oracle
            // auto-numbering adds, are separate statements. A null field or an empty name yields a
            // single empty string.
            var list = new List<string>() { "" };
            if (fi == null) return list;
            if (string.IsNullOrEmpty(fi.Name)) return list;
            list[0] = fi.Name;
            var type = fi.Type;
            // A Type name takes precedence over DataType and, when it parses as a FieldDataType
            // name, is written back into fi.DataType. An unknown name, like an empty Type with
            // DataType -1, ends at the DEFAULT code.
            if (string.IsNullOrEmpty(type) && fi.DataType > -1)
                type = GetType(fi.DataType, dbtType);
            else
            {
                if (!string.IsNullOrEmpty(type))
                {
                    try
                    {
                        var ft = (FieldDataType)Enum.Parse(typeof(FieldDataType), type, true);
                        fi.DataType = (int)ft;
                        type = GetType((int)ft, dbtType);
                    }
                    catch (Exception)
                    {
                        type = "";
                    }
                }
            }
            if (string.IsNullOrEmpty(type))
                type = GetType(DEFAULT, dbtType);
            // $nL takes fi.Length, or takes n when Length is -1 and then stores n back into
            // Length: "varchar2($100L)" becomes "varchar2(100)" for Length -1 and "varchar2(50)"
            // for Length 50.
            var M = Regex.Match(type, @"\$(\d*)L");
            if (M.Success)
            {
                var v = fi.Length.ToString();
                if (v.Equals("-1"))
                {
                    v = M.Groups[1].ToString();
                    fi.Length = int.Parse(v);
                }
                type = Regex.Replace(type, @"\$(\d*)L", v);
            }
            var HM = Regex.Match(type, @"\$(\d*)H");
            if (HM.Success)
            {
                // Holden defaults to 0, so the $nH default applies only when Holden is set to -1.
                // For Oracle NUMBER with Length -1 and Holden 0, "number($1L,$0H)" becomes
                // "number(1,$0H)" and then "number(1,0)".
                var v = fi.Holden.ToString();
                if (v.Equals("-1"))
                {
                    v = HM.Groups[1].ToString();
                }
                type = Regex.Replace(type, @"\$(\d*)H", v);
            }
            list[0] += " " + type;
            if (fi.Pk)
                list[0] += " primary key";
            // Auto-numbering is a column keyword for SQLite, SQL Server, MySQL and H2. Oracle
            // instead gets a sequence plus a before-insert trigger that fills the column from it
            // when an insert leaves the column null. ${T} stays in both texts as the table-name
            // placeholder.
            if (fi.Gen == (int)GenType.AutoNum)
            {
                switch (dbtType)
                {
                    case DbDialectType.SQLITE:
                        list[0] += " autoincrement";
                        break;
                    case DbDialectType.SQLSERVER:
                        list[0] += " identity(1,1)";
                        break;
                    case DbDialectType.MYSQL:
                        list[0] += " AUTO_INCREMENT";
                        break;
                    case DbDialectType.ORACLE:
                        list.Add("Create SEQUENCE ${T}_" + fi.Name + "_SEQ  MINVALUE 1 MAXVALUE 999999999999 INCREMENT BY 1 START WITH 1 CACHE 20 NOORDER  NOCYCLE");
                        list.Add("create or replace trigger ${T}_" + fi.Name + "_ST BEFORE INSERT ON ${T} FOR EACH ROW BEGIN  IF :new." + fi.Name + " IS NULL THEN SELECT ${T}_" + fi.Name + "_seq.nextval into :new." + fi.Name + " FROM dual; END IF; END ${T}_" + fi.Name + "_ST;");
                        break;
                    case DbDialectType.H2:
                        list[0] += " AUTO_INCREMENT";
                        break;
                    default:
                        list[0] = list[0] ?? "";
                        break;
                }

            }
            // Clauses follow in the order type, primary key, auto-numbering, not null, default: an
            // int key named id with auto-numbering on MySQL and IsNull set gives "id int primary
            // key AUTO_INCREMENT not null".
            if (fi.IsNull)
                list[0] += " not null";
            // Dvalue is appended as written, so text defaults must carry their own quotes.
            if (!string.IsNullOrEmpty(fi.Dvalue))
            {
                list[0] += " default " + fi.Dvalue;
            }

            return list;
        }
    }
}
