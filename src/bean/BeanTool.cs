/*
 * Turns loosely typed input, a dictionary or a JSON string, into a Record whose keys are database
 * column names, guided by a list of column descriptions with the keys fieldname, type, gen and
 * autonum. The descriptions and table name come either from the constructor or from
 * DaoHelp.ParseColumnsList and DaoHelp.TableName. Every static GenBean overload builds a tool and
 * ends in the instance GenBean(Dictionary, int, out string), where all generation and conversion
 * happens; option 1 means insert and 2 means update. BeanHelper reads table names from the Table
 * attribute, and DataMatch replaces placeholder values with fields from a nested Record.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections.Concurrent;
using System.Text;
using System.Text.RegularExpressions;
using MidaLia.lang;
using MidaLia.data;
using MidaLia.json;
using MidaLia.dao;

namespace MidaLia.bean
{
    /// <summary>
    /// 实体类自动生成
    /// </summary>
    public static class BeanHelper
    {
        /// <summary>
        /// Returns null when the type has no Table attribute.
        /// </summary>
        public static string TableName(Type type)
        {
            Table table = (Table)Attribute.GetCustomAttribute(type, typeof(Table));
            return table?.TableName;
        }

        public static string TableName<T>()
        {
            return TableName(typeof(T));
        }

        /// <summary>
        /// Goes through the instance, so the runtime type's attribute is used, while
        /// TableName&lt;T&gt;() uses the static type T.
        /// </summary>
        public static string TableName<T>(T bean) where T : BaseEntity
        {
            return bean.GetTableName();
        }
    }

    /// <summary>
    /// 构建对象，对应于数据库表
    /// </summary>
    public class BeanTool
    {
        /// <summary>
        /// One dictionary per column, read through the keys fieldname, type, gen and autonum.
        /// </summary>
        private List<Dictionary<string, object>> raw_columns;

        private string tableName;

        public BeanTool(List<Dictionary<string, object>> columnsModel, string tableName)
        {
            raw_columns = columnsModel;
            this.tableName = tableName;
        }

        public BeanTool(DaoHelp daoHelp)
        {
            raw_columns = daoHelp.ParseColumnsList();
            tableName = daoHelp.TableName;
        }

        public static Record GenBean(DaoHelp daoHelp, string beanstr, int option, out string message)
        {
            BeanTool beanTool = new BeanTool(daoHelp);
            return beanTool.GenBean(beanstr, option, out message);

        }

        public static Record GenBean(DaoHelp daoHelp, Dictionary<string, object> beanDic, SqlDataAction action)
        {
            BeanTool beanTool = new BeanTool(daoHelp);
            return beanTool.GenBean(beanDic, action);
        }

        /// <summary>
        /// The enum's numeric value is passed as option, which the worker compares with 1 and 2;
        /// the message is discarded, so a null return is the only sign of failure.
        /// </summary>
        public Record GenBean(Dictionary<string, object> beanDic, SqlDataAction action)
        {
            string message = "";
            return GenBean(beanDic, (int)action, out message);
        }

        public static Record GenBean(DaoHelp daoHelp, string beanStr, int option)
        {
            BeanTool beanTool = new BeanTool(daoHelp);
            string message = "";
            return beanTool.GenBean(beanStr, option, out message);
        }

        /// <summary>
        /// Always treated as an insert, so id and uuid generators run.
        /// </summary>
        public static Record GenBean(DaoHelp daoHelp, Dictionary<string, object> beanDic)
        {
            BeanTool beanTool = new BeanTool(daoHelp);
            return beanTool.GenBean(beanDic, SqlDataAction.Insert);
        }

        public static Record GenBean(DaoHelp daoHelp, Dictionary<string, object> beanDic, int option, out string message)
        {
            BeanTool beanTool = new BeanTool(daoHelp);
            return beanTool.GenBean(beanDic, option, out message);
        }

        /// <param name="option">1代表新增，2代表修改</param>
        public Record GenBean(Dictionary<string, object> beanDic, int option, out string message)
        {
            // A column with "gen" and an autonum other than "true" takes the generated path and
            // then skips normal handling; all other columns copy incoming values. The first
            // unreadable date ends the whole call with null.
            message = "";
            Record record = new Record();
            foreach (Dictionary<string, object> column in raw_columns)
            {
                string fieldName = Core.GetString(column, "fieldname");
                string datatype = Core.GetString(column, "type").ToLower();
                if (column.ContainsKey("gen") && !Core.GetString(column, "autonum").Equals("true")) //无自动标致
                {
                    string gen = Core.GetString(column, "gen").ToLower();
                    switch (gen)
                    {
                        case "id":
                            // On insert, id puts a marker string with a max-plus-one subquery; on
                            // update id and uuid put nothing, so the key column is left untouched.
                            if (option == 1) record.Put(fieldName, "{sql:'(select coalesce(Max(" + fieldName + "),0)+1 from " + tableName + ")'}");
                            break;
                        case "uuid":
                            if (option == 1) record.Put(fieldName, Core.GenUUID());
                            break;
                        case "sysdate":
                        case "date":
                        case "datetime":
                            // A blank incoming value is replaced by the current time: a DateTime
                            // for type "date", otherwise text in "yyyy-MM-dd HH:mm:ss" form.
                            if (String.IsNullOrEmpty(Core.GetString(beanDic, fieldName)))
                            {
                                if (datatype.Equals("date"))
                                {
                                    record.Put(fieldName, DateTime.Now);
                                }
                                else
                                {
                                    record.Put(fieldName, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
                                }
                            }
                            else
                            {
                                string obj = Core.GetString(beanDic, fieldName);
                                if (datatype.Equals("date"))
                                {
                                    // A given value on a "date" column must convert to a positive
                                    // number through Times.Convert, or the method fails; other
                                    // types keep the string.
                                    long lvalue = Times.Convert(obj);
                                    if (lvalue > 0L)
                                    {
                                        record.Put(fieldName, Times.ConvertDateTime(lvalue));
                                    }
                                    else
                                    {
                                        message = "时间字段不能阅读";
                                        return null;
                                    }
                                }
                                else record.Put(fieldName, obj);
                            }
                            break;
                    }
                    // A gen value outside id, uuid and the date names puts nothing for the column.
                    continue;
                }
                //常规配置
                string rel = Core.HaveKey(beanDic, fieldName);
                if (Strings.IsBlank(rel))
                {
                    continue;
                }

                if (Strings.HasValue(Core.GetString(beanDic, rel)))
                {
                    string rv = Core.GetString(beanDic, rel);
                    if (Strings.isBlank(datatype)) record.Put(fieldName, rv);
                    else
                    {
                        switch (datatype) //不是自动生成并且有值才需要转化
                        {
                            case "date":
                            case "datetime":
                                // A date value of four characters or fewer is left out without
                                // error; longer values must convert or the whole call fails.
                                if (!String.IsNullOrEmpty(rv.Trim()) && rv.Length > 4)
                                {
                                    long lvalue = Times.Convert(rv);
                                    if (lvalue > 0L)
                                    {
                                        record.Put(fieldName, Times.ConvertDateTime(lvalue));
                                    }
                                    else
                                    {
                                        message = "时间字段不能阅读";
                                        return null;
                                    }
                                }
                                break;
                            case "number":
                            case "int":
                            case "double":
                            case "float":
                            case "integer":
                            case "long":
                                // Numeric types are put as the incoming string, not parsed here.
                                if (Strings.IsBlank(rv)) record.Put(fieldName, 0);
                                else record.Put(fieldName, rv);
                                break;
                            default:
                                record.Put(fieldName, rv);
                                break;
                        }

                    }
                }
                else
                {
                    // An empty value clears the column to null on update; on insert the column is
                    // omitted.
                    if (option == 2) //修改
                    {
                        record.Put(fieldName, null);
                    }
                }
            }
            // Callers test for this exact text to detect success.
            message = "解析成功";
            return record;
        }

        public Record GenBean(string beanstr, int option, out string message)
        {
            // The message is preset to the parse-error text, which stays when the JSON does not
            // parse into a dictionary or no column descriptions exist.
            message = "数据解析错误";
            Dictionary<string, object> beanDic = Json.fromJson<Dictionary<string, object>>(beanstr);
            if (beanDic == null) return null;
            if (raw_columns == null || raw_columns.Count < 1) return null;
            return GenBean(beanDic, option, out message);
        }

        /// <summary>
        /// 根据column把字符串（json格式）转为bean
        /// </summary>
        public Record GenBean(string beanstr)
        {
            // Parses as an insert and returns the record only when the worker reported success.
            string msg = "数据解析错误";
            Record record = GenBean(beanstr, 1, out msg);
            if (msg == "解析成功") return record;
            return null;
        }

        public static Receipt DataMatch(Record source, Dictionary<string, object> target, out Record bean)
        {
            bean = new Record();
            foreach (string key in target.Keys)
            {
                string dvalue = Core.GetString(target, key);
                Match match = Regex.Match(dvalue, @"^(@@(\w*)(@@)?.(\w*)(@@)?)|(\${(\w*).(\w*)})$");
                if (match.Success)
                {
                    string group = "";
                    if (match.Groups[2].Success) group = match.Groups[2].Value;
                    if (match.Groups[7].Success) group = match.Groups[7].Value;
                    string field = "";
                    if (match.Groups[4].Success) field = match.Groups[4].Value;
                    if (match.Groups[8].Success) field = match.Groups[8].Value;
                    if (!String.IsNullOrEmpty(group) && !String.IsNullOrEmpty(field))
                    {
                        // The group entry must be exactly a Record holding the field; otherwise a
                        // failed Receipt is returned at once and bean keeps only the entries
                        // already copied.
                        if (source.ContainsKey(group) && source[group] != null && source[group].GetType().Equals(typeof(Record)) && ((Record)source[group]).ContainsKey(field))
                        {
                            bean.Put(key, ((Record)source[group])[field]);
                        }
                        else return new Receipt(false, "数据变量不能阅读");
                    }
                    else bean.Put(key, target[key]);
                }
                else bean.Put(key, target[key]);
            }
            return new Receipt();
        }
    }
}
