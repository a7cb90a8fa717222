/*
 * Builds data access objects over Enterprise Library Database instances and runs table-level
 * reads, counts, inserts, updates, deletes and saves by composing SQL text. A constructor or one
 * of the Init methods resolves a provider factory and connection string from a config file, a
 * DbInfo, a JSON string or explicit arguments, then sets DB and Dialect. Resolved DbInfo entries
 * are written into the shared Configs store under their name, so later YFDao(name) or Create(name)
 * calls can find them. Entity overloads read the Table attribute for the table and key names,
 * convert beans to Record, and defer to the Record-based methods. Those methods build statements
 * and hand them to Exec, Query and GetValue.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Web;
using Microsoft.Practices.EnterpriseLibrary.Data;
using Microsoft.Practices.EnterpriseLibrary.Data.Configuration;
using Microsoft.Practices.EnterpriseLibrary.Data.Sql;
using Oracle.ManagedDataAccess.Client;
using System.Data.SQLite;
using System.Data.Common;
using System.Data;
using MySql.Data.MySqlClient;
using System.Data.OleDb;
using System.Data.Odbc;
using System.Data.SqlClient;
using MidaLia.action;
using MidaLia.bean;
using MidaLia.data;
using MidaLia.json;
using MidaLia.lang;
using MidaLia.web;

namespace MidaLia.dao
{
    /// <summary>
    /// MarkCode holds the name the data source was resolved under; it is "defaultDatabase" for the
    /// web.config default, the connection string for the connection-string constructors, or the
    /// DbInfo name once one is registered.
    /// </summary>
    public class YFDao : DaoSupport, IDao
    {
        /// <summary>
        /// 当前Dao的数据源标识
        /// 通过此码可在Configs中取出数据源配置信息
        /// 如果是default则读取web.config内DataSource配置
        /// </summary>
        public string MarkCode { get; set; }
        /// <summary>
        /// Building with no arguments always goes through the default-database lookup, so DB stays
        /// unset if neither the config file nor Configs supplies a default.
        /// </summary>
        public YFDao()
        {
            InitFromDefault();
        }

        /// <summary>
        /// 使用连接字符串和驱动工厂创建数据源
        /// </summary>
        /// <param name="name"></param>
        /// <param name="connStr"></param>
        /// <param name="factory"></param>
        /// <param name="dialect"></param>
        public YFDao(string name, string connStr, DbProviderFactory factory, DbDialectType dialect)
            : base(new GenericDatabase(connStr, factory), dialect)
        {
            MarkCode = name;
            // The entry is stored under name unconditionally, so a later YFDao(name) or
            // Create(name) can rebuild the same source from Configs.
            Configs.Put(name, new DbInfo
            {
                Connection = connStr,
                ProviderFactory = factory,
                DbDialectType = dialect
            });
        }

        /// <summary>
        /// 创建数据源
        /// </summary>
        /// <param name="name"></param>
        /// <param name="dpType"></param>
        /// <param name="connStr"></param>
        public YFDao(string name, DbDialectType dpType, string connStr)
        {
            MarkCode = name;
            // Dialect is set before the switch, so it keeps the requested value even when the
            // default branch leaves DB unset and only fills ErrorString.
            Dialect = dpType;
            var added = false;
            switch (dpType)
            {
                case DbDialectType.ORACLE:
                    DB = new GenericDatabase(connStr, OracleClientFactory.Instance);
                    added = true;
                    break;
                case DbDialectType.SQLITE:
                    DB = new GenericDatabase(connStr, SQLiteFactory.Instance);
                    added = true;
                    break;
                case DbDialectType.SQLSERVER:
                    DB = new SqlDatabase(connStr);
                    added = true;
                    break;
                case DbDialectType.MYSQL:
                    DB = new GenericDatabase(connStr, MySqlClientFactory.Instance);
                    break;
                case DbDialectType.OleDb:
                    DB = new GenericDatabase(connStr, OleDbFactory.Instance);
                    break;
                case DbDialectType.ODBC:
                    DB = new GenericDatabase(connStr, OdbcFactory.Instance);
                    break;
                default:
                    ErrorString = "数据库驱动只支持sqlserver oracle sqlite mysql";
                    break;
            }
            // Registration in Configs happens only when a branch set added and the name is not
            // blank; the stored factory is read back from the Database that was just built.
            if (added && Strings.HasValue(name)) Configs.Put(name, new DbInfo
            {
                Connection = connStr,
                ProviderFactory = DB.DbProviderFactory,
                DbDialectType = dpType
            });
        }

        /// <summary>
        /// 读取配置文件内connectionStrings的连接字符串创建数据源,失败读取Configs中同名的数据源配置(如果有)
        /// </summary>
        /// <param name="name"></param>
        public YFDao(string name)
        {
            MarkCode = name;
            // A name wrapped in braces is treated as a serialized DbInfo, for example
            // {"Name":"rpt",...}, and is turned into a data source directly.
            if (Strings.HasValue(name) && name.StartsWith("{") && name.EndsWith("}"))
            {
                var dbInfo = Json.fromJson<DbInfo>(name);
                InitFromDbinfo(dbInfo);
            }
            // A blank name or "defaultDatabase" means the web.config default; any other name is
            // looked up first in connectionStrings and then in Configs.
            if (Strings.isBlank(name) || name.Equals("defaultDatabase"))
            {
                InitFromDefault();
            }
            else
            {
                object section = ConfigurationManager.GetSection("connectionStrings");
                if (section != null)
                {
                    var css = section as ConnectionStringsSection;
                    var cs = css?.ConnectionStrings[name];
                    if (cs != null)
                    {
                        // DatabaseFactory builds the Database from the connectionStrings entry of
                        // the same name, and the dialect is inferred from that entry's
                        // providerName; the early return skips the Configs fallback.
                        DB = DatabaseFactory.CreateDatabase(name);
                        Dialect = ProviderFactory.Assert(cs.ProviderName);
                        return;
                    }
                }
                // This fallback runs only when connectionStrings has no entry with this name; a
                // registered key whose value is null leaves DB unset.
                if (Configs.Exist(name))
                {
                    var dbInfo = Configs.GetValue<DbInfo>(name);
                    if (dbInfo == null) return;
                    InitFromDbinfo(dbInfo);
                }
            }
        }

        /// <summary>
        /// 创建数据源
        /// </summary>
        /// <param name="connstr">连接字符串</param>
        /// <param name="factory"></param>
        /// <param name="type">数据库类型</param>
        public YFDao(string connstr, DbProviderFactory factory, DbDialectType type)
            : base(connstr, factory, type)
        {
            // Here the connection string itself serves as the identifier, so two instances with
            // the same string share a MarkCode.
            MarkCode = connstr;
        }

        /// <summary>
        /// 使用数据库实例创建数据源
        /// </summary>
        /// <param name="db">数据库实例</param>
        /// <param name="dialect">数据库类型</param>
        public YFDao(Database db, DbDialectType dialect) : base(db, dialect)
        {
            // MarkCode becomes null when db is null, because of the null-conditional access.
            MarkCode = db?.ConnectionString;
        }

        /// <summary>
        /// 使用数据库配置信息创建数据源
        /// </summary>
        /// <param name="dbInfo">数据库信息</param>
        public YFDao(DbInfo dbInfo)
        {
            // MarkCode stays unset unless dbInfo carries a Name, since InitFromDbinfo assigns it
            // only in that case.
            InitFromDbinfo(dbInfo);
        }

        /// <summary>
        /// 读取web.config内DataSource配置创建数据源
        /// </summary>
        public void InitFromDefault()
        {
            // MarkCode is set before any lookup, so it reads "defaultDatabase" even if no source
            // is found; InitFromDbinfo may later replace it with the DbInfo name.
            MarkCode = "defaultDatabase";
            bool created = false;
            object section = ConfigurationManager.GetSection("dataConfiguration");
            if (section != null)
            {
                var ds = section as DatabaseSettings;
                // The dataConfiguration section's defaultDatabase attribute names the
                // connectionStrings entry to use, so both sections must be present and agree for
                // this path to succeed.
                string defaultKey = ds.DefaultDatabase;
                section = ConfigurationManager.GetSection("connectionStrings");
                if (section != null)
                {
                    var css = section as ConnectionStringsSection;
                    var cs = css?.ConnectionStrings[defaultKey];
                    if (cs != null)
                    {
                        DB = DatabaseFactory.CreateDatabase(defaultKey);
                        Dialect = ProviderFactory.Assert(cs.ProviderName);
                        created = true;
                    }
                }
            }
            // When the config file yields nothing, a DbInfo registered in Configs under
            // "defaultDatabase" is used instead.
            if (!created)
            {
                if (Configs.Exist("defaultDatabase"))
                {
                    var dbInfo = Configs.GetValue<DbInfo>("defaultDatabase");
                    if (dbInfo == null) return;
                    InitFromDbinfo(dbInfo);
                }
            }
        }

        /// <summary>
        /// 由数据库信息创建数据源
        /// </summary>
        /// <param name="dbInfo">数据库信息</param>
        public void InitFromDbinfo(DbInfo dbInfo)
        {
            // A provider factory is resolved in order: an explicit ProviderFactory, then a
            // built-in factory chosen by dialect, then a type loaded by name or from a driver
            // assembly file. The dbInfo passed in is modified along the way: Driver, Type and
            // ProviderFactory are written back.
            if (dbInfo == null) return;
            DbProviderFactory fac = null;
            if (dbInfo.ProviderFactory != null)
                fac = dbInfo.ProviderFactory;
            // With neither Type nor Driver given, Driver becomes "default", which selects the
            // built-in factories below.
            if (Strings.IsBlank(dbInfo.Type) && Strings.IsBlank(dbInfo.Driver)) dbInfo.Driver = "default";
            if (fac == null && dbInfo.Driver == "default")//采用默认驱动
            {
                // DbDialectType.Default maps to the SQL Server client factory, the same as
                // SQLSERVER.
                switch (dbInfo.DbDialectType)
                {
                    case DbDialectType.SQLSERVER:
                        fac = SqlClientFactory.Instance;
                        break;
                    case DbDialectType.Default:
                        fac = SqlClientFactory.Instance;
                        break;
                    case DbDialectType.ORACLE:
                        fac = OracleClientFactory.Instance;
                        break;
                    case DbDialectType.SQLITE:
                        fac = SQLiteFactory.Instance;
                        break;
                    case DbDialectType.MYSQL:
                        fac = MySqlClientFactory.Instance;
                        break;
                    case DbDialectType.OleDb:
                        fac = OleDbFactory.Instance;
                        break;
                    case DbDialectType.ODBC:
                        fac = OdbcFactory.Instance;
                        break;
                }
            }
            if (fac == null)//用户自定义驱动
            {
                // A missing or "default" Type is filled from the driver registered for the dialect
                // in ProviderFactory; with no registered driver the method stops and DB stays
                // unset.
                if (Strings.IsBlank(dbInfo.Type) || dbInfo.Type == "default")
                {
                    var driver = ProviderFactory.GetDriver(dbInfo.DbDialectType);
                    if (driver == null) return;
                    dbInfo.Type = driver.Type;
                }
                Type type = null;
                if (Strings.IsBlank(dbInfo.Driver))
                {
                    // Without a driver path, Type.GetType resolves the type name, which must then
                    // be assembly-qualified unless the type is already loadable.
                    type = Type.GetType(dbInfo.Type);
                }
                else
                {
                    if (Regex.IsMatch(dbInfo.Driver, "^[\\.~]"))
                    {
                        // A leading "." or "~" is replaced by the application base directory. For
                        // example, "~/drivers/x.dll" becomes BaseDirectory + "/drivers/x.dll",
                        // which GetFullPath then normalizes.
                        dbInfo.Driver = Regex.Replace(dbInfo.Driver, "^[\\.~]", AppDomain.CurrentDomain.BaseDirectory);
                    }
                    dbInfo.Driver = Path.GetFullPath(dbInfo.Driver);
                    var bytes = Files.FileToBytes(dbInfo.Driver);
                    if (bytes == null) return;
                    // The assembly is loaded from the bytes read from disk rather than from the
                    // path, and the factory type is looked up in it by the full name in Type.
                    var assembly = Assembly.Load(bytes);
                    type = assembly.GetType(dbInfo.Type);
                }
                if (type == null) return;
                // Passing true lets Activator use a non-public parameterless constructor, which
                // provider factories that expose only a static Instance tend to have.
                fac = (DbProviderFactory)Activator.CreateInstance(type, true);
            }
            if (fac == null) return;
            dbInfo.ProviderFactory = fac;
            // The connection string is taken from DbInfo only after ProviderFactory is stored on
            // it; a blank result stops before DB or Dialect change.
            string connection = dbInfo.GetConnectionString();
            if (Strings.IsBlank(connection)) return;
            DB = new GenericDatabase(connection, fac);
            Dialect = dbInfo.DbDialectType;
            // Only a named DbInfo becomes the MarkCode and is registered in Configs, replacing any
            // earlier entry with that name.
            if (Strings.HasValue(dbInfo.Name))
            {
                MarkCode = dbInfo.Name;
                Configs.Put(dbInfo.Name, dbInfo);
            }
        }

        /// <summary>
        /// 由数据库信息创建一个数据源
        /// </summary>
        /// <param name="dbInfo"></param>
        /// <returns></returns>
        public static YFDao Create(DbInfo dbInfo)
        {
            return new YFDao(dbInfo);
        }

        /// <summary>
        /// 使用Configs中的数据库配置信息创建一个数据库(Configs中数据库配置信息一般在web.config中配置)
        /// </summary>
        /// <param name="configName"></param>
        /// <returns></returns>
        public static YFDao Create(string configName)
        {
            // The stored DbInfo is written back with SourceDirection.Application after the dao is
            // built, so changes InitFromDbinfo made to it (the resolved factory, driver path or
            // type) are kept.
            var dbInfo = Configs.GetValue<DbInfo>(configName);
            if (dbInfo == null) return null;
            var dao = Create(dbInfo);
            if (dao == null) return null;
            Configs.Put(configName, dbInfo, SourceDirection.Application);
            return dao;
        }

        /// <summary>
        /// 创建数据源
        /// </summary>
        /// <param name="name">标识符</param>
        /// <param name="dpType">数据库类型</param>
        /// <param name="connStr">连接字符串</param>
        /// <returns></returns>
        public static YFDao Create(string name, DbDialectType dpType, string connStr)
        {
            return new YFDao(name, dpType, connStr);
        }

        public List<T> Query<T>(Cnd cnd) where T : BaseEntity, new()
        {
            // The whole table is read, with the condition's where text appended directly after the
            // table name.
            var sql = "select * from " + BeanHelper.TableName(typeof(T)) + (cnd == null ? "" : cnd.GetWhere());
            return Query<T>(sql);
        }

        public List<T> Query<T>(string tableName, Cnd cnd, Pager pager) where T : BaseEntity, new()
        {
            if (Strings.IsBlank(tableName)) tableName = BeanHelper.TableName(typeof(T));
            // A null result means neither the argument nor the Table attribute of T gave a table
            // name.
            if (Strings.IsBlank(tableName)) return null;
            var sql = "select * from " + tableName + (cnd == null ? "" : cnd.GetWhere());
            // The statement is paged before it runs; how the pager shapes the SQL is left to
            // PagingSqlText.
            sql = PagingSqlText(sql, pager);
            return Query<T>(sql);
        }

        public List<T> Query<T>(string sqltext, Cnd cnd) where T : BaseEntity, new()
        {
            // A whole statement is queried as a sub-query, so the condition applies to its rows.
            if (sqltext != null && Regex.IsMatch(sqltext, @"^\s*select\b", RegexOptions.IgnoreCase)) sqltext = "(" + sqltext + ") t";
            // For example, "select a from b" becomes "(select a from b) t", and the overload then
            // runs "select * from (select a from b) t" plus the condition's where text.
            return Query<T>(sqltext, cnd, null);
        }

        public List<Record> Select(string tableName, Cnd cnd)
        {
            return Query(tableName, cnd, null);
        }

        public List<T> Select<T>(Cnd cnd) where T : BaseEntity, new()
        {
            // Unlike Query<T>(Cnd), this path goes through the overload that falls back to the
            // Table attribute when the name is blank and returns null if no name is found.
            return Query<T>(BeanHelper.TableName<T>(), cnd, null);
        }

        public List<Record> Query(string tableName, Cnd cnd, Pager pager)
        {
            // An empty table name returns null instead of running a query.
            if (string.IsNullOrEmpty(tableName)) return null;
            var sql = "select * from " + tableName + (cnd == null ? "" : cnd.GetWhere());
            sql = PagingSqlText(sql, pager);
            return Query(sql);
        }

        public List<Record> QueryByPage(string sqltext, Pager pager)
        {
            return QueryByPage(sqltext, pager, null);
        }

        public List<Record> QueryByPage(string sqltext, Pager pager, HandleData handle)
        {
            // Without a pager the statement runs unchanged through the single-argument Query.
            if (pager == null)
                return Query(sqltext);
            else
            {
                sqltext = PagingSqlText(sqltext, pager);
                return Query(sqltext, handle);
            }
        }

        /// <summary>
        /// 执行sql语句并返回第一行(主要返回单行满足使用情况)
        /// </summary>
        /// <param name="sqltext"></param>
        /// <returns></returns>
        public Record Fetch(string sqltext)
        {
            // The full result is read and only the first row is kept, so a statement that returns
            // many rows still loads all of them.
            var records = Query(sqltext);
            if (records == null) return null;
            if (records.Count > 0) return records[0];
            return null;
        }

        public Record Fetch(string tableName, string value)
        {
            // Passing a null key makes the three-argument overload match on the "id" column.
            return Fetch(tableName, null, value);
        }

        public Record Fetch(string tableName, string key, string value)
        {
            if (string.IsNullOrEmpty(key)) key = "id";
            // Single quotes in value are doubled before it is placed in the literal; for example,
            // O'Neil becomes 'O''Neil'. A null value produces ''.
            return Fetch("select * from " + tableName + " where " + key + "='" + value?.Replace("'", "''") + "'");
        }

        public Record Fetch(string tableName, Cnd cnd)
        {
            // Without a condition the table text goes through OnlySqltext first, and the first row
            // read is returned.
            if (cnd != null) return Fetch("select * from " + tableName + " " + cnd.GetWhere());
            else return Fetch(OnlySqltext("select * from " + tableName));
        }

        public T Fetch<T>(Cnd cnd) where T : BaseEntity, new()
        {
            var attr = (Table)Attribute.GetCustomAttribute(typeof(T), typeof(Table));
            // Types without a Table attribute or table name give null without touching the
            // database.
            if (attr == null || string.IsNullOrEmpty(attr.TableName)) return null;
            var record = Fetch("select * from " + attr.TableName + cnd.GetWhere());
            if (record == null) return null;
            return Core.ToClass<T>(record);
        }

        public T Fetch<T>(string id) where T : BaseEntity, new()
        {
            var attr = (Table)Attribute.GetCustomAttribute(typeof(T), typeof(Table));
            if (attr == null || string.IsNullOrEmpty(attr.TableName)) return null;
            // The key column comes from the attribute's Pk, or "id" when it is empty.
            string keyName = string.IsNullOrEmpty(attr.Pk) ? "id" : attr.Pk;
            var record = Fetch("select * from " + attr.TableName + " where " + keyName + "='" + id?.Replace("'", "''") + "'");
            if (record == null) return null;
            return Core.ToClass<T>(record);
        }

        public T Fetch<T>(string value, string propName) where T : BaseEntity, new()
        {
            // Here the second argument names the column and the first is the value matched against
            // it, with quotes doubled the same way.
            if (string.IsNullOrEmpty(propName)) propName = "id";
            var attr = (Table)Attribute.GetCustomAttribute(typeof(T), typeof(Table));
            if (attr == null || string.IsNullOrEmpty(attr.TableName)) return null;
            var record = Fetch("select * from " + attr.TableName + " where " + propName + "='" + value?.Replace("'", "''") + "'");
            if (record == null) return null;
            return Core.ToClass<T>(record);
        }

        public int Count(string tableName, Cnd cnd)
        {
            // The condition's where text follows the table name after a space, and the count is
            // read through GetValue as an int.
            return GetValue<int>("select count(*) from " + tableName + " " + cnd.GetWhere());
        }

        public int Count(string tableName, string where)
        {
            // A where clause without a leading "where" gets one added. For example, "age>3"
            // becomes "select count(*) from t  where age>3", while "WHERE age>3" is used as
            // written.
            if (!string.IsNullOrEmpty(where) && !Regex.IsMatch(where, "^\\s*where", RegexOptions.IgnoreCase))
            {
                where = " where " + where;
            }
            return GetValue<int>("select count(*) from " + tableName + " " + where);
        }

        public int Delete(string tableName, string wherestr)
        {
            // A leading "where" is stripped and then added back once. For example, " WHERE id=3"
            // becomes "delete from t where id=3".
            wherestr = Regex.Replace(wherestr, "^\\s*where\\s*", "", RegexOptions.IgnoreCase);
            var sql = "delete from " + tableName + " where " + wherestr;
            return Exec(sql);
        }

        public int Delete(string tableName, Cnd cnd)
        {
            // A null or blank condition returns -1 without running anything, so this overload
            // never deletes a whole table.
            if (cnd == null || Strings.IsBlank(cnd.ToString())) return -1;
            var sql = "delete from " + tableName + cnd.GetWhere();
            return Exec(sql);
        }

        public int Delete<T>(T bean) where T : BaseEntity, new()
        {
            // Deleting is left to the bean's own Delete method, which receives this dao.
            return bean.Delete(this);
        }

        public int Update(string tableName, Record record, Cnd cnd)
        {
            // The condition's ToString text is used as the where clause; the string overload
            // strips any leading "where" from it.
            return Update(tableName, record, cnd.ToString());
        }

        public int Update<T>(T bean) where T : BaseEntity, new()
        {
            var attr = (Table)Attribute.GetCustomAttribute(bean.GetType(), typeof(Table));
            if (string.IsNullOrEmpty(attr?.TableName)) return 0;
            // A blank Pk is set to "id" on the attribute instance that GetCustomAttribute
            // returned, and the row is matched by that column's value in the record.
            if (Strings.IsBlank(attr.Pk)) attr.Pk = "id";
            Record record = Record.ParseBean(bean);
            return Update(attr.TableName, record, new Cnd(attr.Pk, record.GetString(attr.Pk)));
        }

        public int Update(string tableName, Record record, string wherestr)
        {
            // An empty record returns 0 without running anything.
            if (record == null || record.Count < 1) return 0;
            wherestr = Regex.Replace(wherestr, "^\\s*where\\s*", "", RegexOptions.IgnoreCase);
            var sql = "update " + tableName + " set ";
            int len = record.Count;
            // The first pass counts only the values that will be bound, so the parameter array is
            // sized without the inline column expressions.
            foreach (string key in record.Keys)
            {
                object value = record[key];
                if (value is string && Regex.IsMatch((string)value, SqlBasicDic.UpColumn))
                {
                    len--;
                }
            }
            DbParameter[] paras = null;
            // When every value is an inline expression, paras stays null and Exec runs without
            // parameters.
            if (len > 0)
                paras = new DbParameter[len];
            int i = 0;
            foreach (string key in record.Keys)
            {
                object obj = record[key];
                // Only a column expression such as {upcol:hits+1} is written into the statement;
                // any other value is bound as a parameter.
                if (obj is string && Regex.IsMatch((string)obj, SqlBasicDic.UpColumn))
                {
                    string val = (string)obj;
                    // The first 7 characters and the last one are dropped. For example,
                    // "{upcol:hits+1}" (14 characters) keeps 6 characters starting at index 7,
                    // "hits+1", giving "hits = hits+1".
                    val = val.Substring(7, val.Length - 8);
                    sql += key + " = " + val + ",";
                    continue;
                }
                // Parameters are named with a colon prefix and the column name, so each key in the
                // record must be a valid parameter name.
                sql += key + " = :" + key + ",";
                if (obj == null) obj = DBNull.Value;
                // Only the generated key form (GenType.ID) is run as SQL; any other value is data.
                else if (obj is string && Regex.IsMatch((string)obj, SqlBasicDic.GenKeySql))
                {
                    var keySql = Json.fromJson<Record>((string)obj);
                    if (keySql != null && keySql.Count == 1)
                    {
                        string sqlKey = Core.HaveKey(keySql, "sql");
                        if (Strings.HasValue(sqlKey))
                        {
                            // The generated-key SQL runs at once through GetValue, and its result
                            // is bound in place of the JSON text.
                            obj = GetValue<object>(keySql.GetString(sqlKey));
                        }
                    }
                }
                paras[i++] = CreateParameter(key, obj);
            }
            // The trailing comma is removed before the where text is appended.
            sql = sql.Substring(0, sql.Length - 1) + " where " + wherestr;
            return Exec(sql, paras);
        }

        public int Insert(string tableName, Record record)
        {
            if (record == null || record.Count < 1) return 0;
            var sql = "insert into " + tableName + " (";
            var vars = " values (";
            // Unlike Update, Insert binds every column, so the array matches the record's count.
            var paras = new DbParameter[record.Count];
            int i = 0;
            foreach (string key in record.Keys)
            {
                sql += key + ",";
                vars += ":" + key + ",";
                var value = record[key];
                if (value == null) value = DBNull.Value;
                // Only the generated key form (GenType.ID) is run as SQL; any other value is data.
                else if (value is string && Regex.IsMatch((string)value, SqlBasicDic.GenKeySql))
                {
                    var keySql = Json.fromJson<Record>((string)value);
                    if (keySql != null && keySql.Count == 1)
                    {
                        string sqlKey = Core.HaveKey(keySql, "sql");
                        if (Strings.HasValue(sqlKey))
                        {
                            // With GenType.ID this runs "(select coalesce(Max(id),0)+1 from t)".
                            // If the largest id is 41 the bound value is 42; on an empty table
                            // coalesce turns the null into 0, giving 1.
                            value = GetValue<object>(keySql.GetString(sqlKey));
                        }
                    }
                }
                paras[i++] = CreateParameter(key, value);
            }
            // The trailing commas are trimmed from both the column list and the placeholder list
            // before they are joined.
            sql = sql.Substring(0, sql.Length - 1) + ")";
            vars = vars.Substring(0, vars.Length - 1) + ")";
            return Exec(sql + vars, paras);
        }

        public int Insert<T>(T bean) where T : BaseEntity, new()
        {
            var attr = (Table)Attribute.GetCustomAttribute(bean.GetType(), typeof(Table));
            if (attr == null || string.IsNullOrEmpty(attr.TableName)) return 0;
            // The bean supplies its own record for insert through GenBean, so which properties
            // become columns is up to the entity.
            return Insert(attr.TableName, bean.GenBean(SqlDataAction.Insert));
        }

        public int Save<T>(T bean) where T : BaseEntity, new()
        {
            var attr = (Table)Attribute.GetCustomAttribute(bean.GetType(), typeof(Table));
            if (attr == null || string.IsNullOrEmpty(attr.TableName)) return 0;
            // The key column comes from the attribute's Pk, or "id" when it is blank, and the key
            // generation from the attribute's GenType.
            return Save(attr.TableName, Record.ParseBean(bean), Strings.IsBlank(attr.Pk) ? "id" : attr.Pk, attr.GenType);
        }

        public int Save<T>(string tableName, T bean) where T : BaseEntity, new()
        {
            // This overload always uses "id" as the key column, and the generation type comes from
            // the bean.
            return Save(tableName, Record.ParseBean(bean), "id", bean.GetGenType());
        }

        public int Save(string tableName, Record record, string keyName, GenType gentype)
        {
            // An empty key means a new row: a key is generated and the record is inserted.
            // Otherwise the row with that key is updated, with quotes in the key doubled.
            if (string.IsNullOrEmpty(record.GetString(keyName)))
            {
                object obj = null;
                switch (gentype)
                {
                    case GenType.UUID:
                        obj = Core.UUID();
                        break;
                    case GenType.ID:
                        // The value is JSON text rather than a number; Insert recognizes it and
                        // evaluates the inner select to get the next key.
                        obj = "{sql: '(select coalesce(Max(" + keyName + "),0)+1 from " + tableName + ")'}";
                        break;
                    case GenType.TimeCode:
                        obj = Times.TimeCode();
                        break;
                }
                // For a GenType not listed above obj stays null, so the key column is inserted as
                // DBNull.
                record.Put(keyName, obj);
                return Insert(tableName, record);
            }
            else
            {
                return Update(tableName, record, keyName + "='" + record.GetString(keyName).Replace("'", "''") + "'");
            }
        }

        public int Save<T>(string tableName, T bean, string keyName, string genid) where T : BaseEntity, new()
        {
            if (string.IsNullOrEmpty(keyName)) keyName = "id";
            if (string.IsNullOrEmpty(genid)) genid = "uuid";
            Record record = Record.ParseBean(bean);
            // The name is parsed ignoring case, so "uuid" maps to GenType.UUID. A name that
            // matches no member makes Enum.Parse throw ArgumentException.
            var gentype = (GenType)Enum.Parse(typeof(GenType), genid, true);
            return Save(tableName, record, keyName, gentype);
        }

        public bool Create(Type type)
        {
            var table = new TableAction(type);
            // Table creation is left to TableAction built from the type; only the receipt's Result
            // flag is returned.
            Receipt receipt = table.CreateTable(this);
            return receipt.Result;
        }

        public string PagingSqlText(string sqltext, int getCount)
        {
            // This wraps the count in a Pager starting at 0 and uses the Pager overload.
            return PagingSqlText(sqltext, new Pager(0, getCount));
        }

        public bool FlashBack(string tableName, DateTime dt, string fieldName)
        {
            if (Strings.IsBlank(tableName)) return false;
            if (Strings.IsBlank(fieldName)) fieldName = "id";
            // The rows are read as they were at dt using Oracle's "as of timestamp" query, with dt
            // written in yyyy-MM-dd HH:mm:ss form to match the to_timestamp mask.
            var oldRecords = Query("select * from  " + tableName + " as of timestamp to_timestamp('" + dt.ToString("yyyy-MM-dd HH:mm:ss") + "','yyyy-mm-dd hh24:mi:ss')", false, null);
            foreach (Record record in oldRecords)
            {
                string idVal = record.GetString(fieldName)?.Replace("'", "''");
                // Each past row is checked against the current table by fieldName: a missing row
                // is inserted and an existing one is overwritten with its earlier values.
                int cnt = Count(tableName, fieldName + "='" + idVal + "'");
                if (cnt < 1)
                {
                    Insert(tableName, record);
                }
                else
                {
                    Update(tableName, record, fieldName + "='" + idVal + "'");
                }
            }
            // The result is true whenever a table name was given; the counts returned by Insert
            // and Update are not checked.
            return true;
        }

        public Sqls CreateSqls()
        {
            return new Sqls(this);
        }

        /// <summary>
        /// 判断是否为默认数据源
        /// web.config中配置名称为defaultDatabase
        /// </summary>
        /// <returns></returns>
        public bool IsDefaultDataBase()
        {
            // This compares only MarkCode, so a source built from a DbInfo with a different Name
            // no longer counts as the default even if it was loaded through InitFromDefault.
            return MarkCode == "defaultDatabase";
        }
    }
}
