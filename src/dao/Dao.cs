/*
 * Builds SQL text for table reads, counts, deletes, inserts and updates over an ADO.NET provider
 * factory, and runs it through the inherited Query, GetValue and Exec helpers. The constructors
 * and InitFromDbinfo choose the connection string, provider factory and dialect from one of
 * several sources: explicit arguments, the application's connectionStrings section, a JSON DbInfo,
 * or entries in Configs. Named settings are written back into Configs. Entity methods read the
 * Table attribute of a BaseEntity type to get the table name and key, turn rows into objects with
 * Core.ToClass, and turn beans into Records with Record.ParseBean. Save chooses between Insert and
 * Update by whether the key column already has a value, generating a key first when it does not.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data.Common;
using System.IO;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using MidaLia.action;
using MidaLia.bean;
using MidaLia.data;
using MidaLia.json;
using MidaLia.lang;
using MidaLia.web;

namespace MidaLia.dao
{
    /// <summary>
    /// The query methods depend on the connection string and factory that a constructor passed to
    /// SetBaseSupport or the base constructor. A constructor that finds no usable settings leaves
    /// those unset.
    /// </summary>
    public class Dao : BaseSupport ,IDao
    {
        /// <summary>
        /// Names the configuration this instance was built from: the given name, the connection
        /// string, "defaultDatabase", or DbInfo.Name when InitFromDbinfo sees one.
        /// IsDefaultDataBase compares against it.
        /// </summary>
        public string MarkCode
        {
            get; set;
        }
        /// <summary>
        /// Uses the "defaultDatabase" entry from Configs when one exists.
        /// </summary>
        public Dao():base()
        {
            InitFromDefault();
        }

        /// <summary>
        /// Hands the settings straight to the base and stores them in Configs under name, so a
        /// later Dao(name) or Create(name) can find them.
        /// </summary>
        public Dao(string name,string connStr, DbProviderFactory factory, DbDialectType dialect):base(connStr,factory,dialect)
        {
            MarkCode = name;
            Configs.Put(name,new DbInfo { Connection= connStr,ProviderFactory=factory,DbDialectType=dialect });
        }
        /// <summary>
        /// Picks the built-in factory for the dialect. Only the Oracle, SQLite and SQL Server cases
        /// set use, so only those are stored in Configs. MySQL, OleDb and ODBC get a factory but
        /// are not registered, and any other dialect sets ErrorString and leaves no factory.
        /// </summary>
        public Dao(string name,DbDialectType dpType, string connStr) : base()
        {
            MarkCode = name;
            Dialect = dpType;
            bool use = false;
            switch (dpType)
            {
                case DbDialectType.ORACLE:
                    SetBaseSupport(connStr, Oracle.ManagedDataAccess.Client.OracleClientFactory.Instance);
                    use = true;
                    break;
                case DbDialectType.SQLITE:
                    SetBaseSupport(connStr, System.Data.SQLite.SQLiteFactory.Instance);
                    use = true;
                    break;
                case DbDialectType.SQLSERVER:
                    SetBaseSupport(connStr, System.Data.SqlClient.SqlClientFactory.Instance);
                    use = true;
                    break;
                case DbDialectType.MYSQL:
                    SetBaseSupport(connStr, MySql.Data.MySqlClient.MySqlClientFactory.Instance);
                    break;
                case DbDialectType.OleDb:
                    SetBaseSupport(connStr, System.Data.OleDb.OleDbFactory.Instance);
                    break;
                case DbDialectType.ODBC:
                    SetBaseSupport(connStr,System.Data.Odbc.OdbcFactory.Instance);
                    break;
                default:
                    ErrorString = "数据库驱动只支持sqlserver oracle sqlite mysql";
                    break;
            }
            if (use &&  Strings.HasValue(name) )
            {
                // Factory here is the one SetBaseSupport has just installed.
                Configs.Put(name, new DbInfo { Connection = connStr, ProviderFactory = Factory, DbDialectType = dpType });
            }
        }

        /// <summary>
        /// Resolves name in this order: JSON DbInfo text, the default entry, the connectionStrings
        /// section of the application config, then Configs.
        /// </summary>
        public Dao(string name) :base()
        {
            MarkCode = name;
            // Text wrapped in braces is read as a serialized DbInfo. This branch does not return,
            // so the lookups below still run with the whole JSON text as the name.
            if(Strings.HasValue(name) && name.StartsWith("{") && name.EndsWith("}")){
                DbInfo db = Json.fromJson<DbInfo>(name);
                InitFromDbinfo(db);
            }
            //数据配置是否放在config中
            if (Strings.isBlank(name) || name.Equals("defaultDatabase"))
            {
                InitFromDefault();
            }
            else
            {
                // 尝试从config中获取db配置
                object connsections = ConfigurationManager.GetSection("connectionStrings");
                if (connsections != null)
                {

                    ConnectionStringsSection section = connsections as ConnectionStringsSection;
                    ConnectionStringSettings setting = section?.ConnectionStrings[name];
                    if (setting != null)
                    {
                        // DbProviderFactories.GetFactory resolves the provider's invariant name,
                        // and ProviderFactory.Assert derives the dialect from that same name.
                        // Returning here means a config-file entry is used instead of any Configs
                        // entry of the same name.
                        SetBaseSupport(setting.ConnectionString, DbProviderFactories.GetFactory(setting.ProviderName));
                        Dialect = ProviderFactory.Assert(setting.ProviderName);
                        return;
                    }
                }
                // Falls back to settings placed in Configs, for example by the four-argument
                // constructor or by an earlier InitFromDbinfo with the same name.
                if (Configs.Exist(name))
                {
                    DbInfo dbinfo =  Configs.GetValue<DbInfo>(name);
                    if (dbinfo == null)
                        return;
                    InitFromDbinfo(dbinfo);

                }
            }

        }
        /// <summary>
        /// MarkCode takes the connection string itself because no name is given.
        /// </summary>
        public Dao(String connstr, DbProviderFactory factory, DbDialectType type) : base(connstr, factory, type)
        {  MarkCode = connstr;
        }
        /// <summary>
        /// Runs the parameterless base constructor, then InitFromDbinfo. A null dbInfo leaves the
        /// instance unconfigured.
        /// </summary>
        public Dao(DbInfo dbInfo)
        {
            InitFromDbinfo(dbInfo);
           
        }
        /// <summary>
        /// MarkCode stays "defaultDatabase" even when no such entry exists, so IsDefaultDataBase
        /// still reports true. A DbInfo with a different Name overrides it inside InitFromDbinfo.
        /// </summary>
        public void InitFromDefault()
        {
            MarkCode = "defaultDatabase";
            if (Configs.Exist("defaultDatabase"))
            {
                DbInfo dbInfo = Configs.GetValue<DbInfo>("defaultDatabase");
                if (dbInfo == null)
                    return;
                InitFromDbinfo(dbInfo);
            }
        }
       
        /// <summary>
        /// Finds a provider factory in three stages: an explicit ProviderFactory, then a built-in
        /// factory chosen by dialect, then a type loaded by name, optionally from an assembly file.
        /// A failed stage returns silently and leaves the base settings as they were.
        /// </summary>
        public void InitFromDbinfo(DbInfo dbInfo)
        {
            if (dbInfo == null)
                return;
            DbProviderFactory providerFactory = null;
            if (dbInfo.ProviderFactory != null)
                providerFactory = dbInfo.ProviderFactory;
            // When neither Type nor Driver is given, Driver is marked "default" so the built-in
            // switch below is used.
            if (Strings.IsBlank(dbInfo.Type) && Strings.IsBlank(dbInfo.Driver))
                dbInfo.Driver = "default";
            if (providerFactory == null && dbInfo.Driver == "default")
            {
                switch (dbInfo.DbDialectType)
                {
                    case DbDialectType.SQLSERVER:
                        providerFactory = (System.Data.SqlClient.SqlClientFactory.Instance);
                        break;
                    // DbDialectType.Default is treated as SQL Server.
                    case DbDialectType.Default:
                        providerFactory =(System.Data.SqlClient.SqlClientFactory.Instance);
                        break;
                    case DbDialectType.ORACLE:
                        providerFactory = (Oracle.ManagedDataAccess.Client.OracleClientFactory.Instance);
                        break;
                    case DbDialectType.SQLITE:
                        providerFactory =(System.Data.SQLite.SQLiteFactory.Instance);
                        break;
                    case DbDialectType.MYSQL:
                        providerFactory = (MySql.Data.MySqlClient.MySqlClientFactory.Instance);
                        break;
                    case DbDialectType.OleDb:
                        providerFactory = (System.Data.OleDb.OleDbFactory.Instance);
                        break;
                    case DbDialectType.ODBC:
                        providerFactory = (System.Data.Odbc.OdbcFactory.Instance);
                        break;
                }

            }
            // Reached when Type or Driver was given, or when the dialect matched no case above.
            if (providerFactory == null)
            {
                // A blank or "default" Type is replaced by the type name that
                // ProviderFactory.GetDriver returns for the dialect. If no driver is registered,
                // configuration stops.
                if (Strings.IsBlank(dbInfo.Type) || dbInfo.Type == "default")
                {
                    DriverInfo driverinfo = ProviderFactory.GetDriver(dbInfo.DbDialectType);
                    if (driverinfo == null)
                        return;
                    dbInfo.Type = driverinfo.Type;
                }
                Type factoryType=null;
                // With no Driver file, Type must be resolvable by Type.GetType. For types outside
                // the calling assembly and mscorlib, that needs an assembly-qualified name.
                if (Strings.IsBlank(dbInfo.Driver))
                {
                    //未指定驱动，则加载相应数据库系统的类型中
                    factoryType = Type.GetType(dbInfo.Type);
                }
                else
                {
                    // 已指定驱动
                    if (Regex.IsMatch(dbInfo.Driver, @"^[\.~]"))
                    {
                        // A leading '.' or '~' is replaced by the application base directory, and
                        // only that first character is replaced. For example, "./lib/x.dll"
                        // becomes BaseDirectory + "/lib/x.dll", which GetFullPath then normalizes.
                        dbInfo.Driver = Regex.Replace(dbInfo.Driver, @"^[\.~]", AppDomain.CurrentDomain.BaseDirectory);
                    }
                    dbInfo.Driver = Path.GetFullPath(dbInfo.Driver);
                    // A null result from Files.FileToBytes ends configuration. Otherwise the
                    // assembly is loaded from its byte image, and the factory type is looked up
                    // inside it by Type.
                    byte[] bts = Files.FileToBytes(dbInfo.Driver);
                    if (bts == null)
                        return;
                    Assembly assembly = Assembly.Load(bts);
                    factoryType = assembly.GetType(dbInfo.Type);
                }

                if (factoryType == null)
                    return;
                // The second argument lets Activator use a non-public parameterless constructor.
                providerFactory = (DbProviderFactory)Activator.CreateInstance(factoryType,true);

            }

            if (providerFactory == null)
                return;
            dbInfo.ProviderFactory = providerFactory;
            string connstr = dbInfo.GetConnectionString();
            // A blank connection string stops here, after the factory has been stored in dbInfo
            // but before the base settings are changed.
            if (Strings.IsBlank(connstr))
                return;
            SetBaseSupport(connstr, providerFactory);
            Dialect = dbInfo.DbDialectType;
            // A named DbInfo renames MarkCode, but it is registered only if the name is free, so
            // an existing Configs entry is never replaced here.
            if (Strings.HasValue(dbInfo.Name))
            {
                MarkCode = dbInfo.Name;
                if (!Configs.Exist(dbInfo.Name))
                    Configs.Put(dbInfo.Name, dbInfo);
            }

        }
        /// <summary>
        /// Always returns a new instance, whether or not it ends up configured.
        /// </summary>
        public static Dao Create(DbInfo dbInfo)
        {
            return new Dao(dbInfo);
        }

        /// <summary>
        /// Returns null when configName has no DbInfo in Configs. Otherwise it builds the Dao and
        /// writes the entry back under configName with SourceDirection.Application.
        /// </summary>
        public static Dao Create(String configName)
        {

            DbInfo dbInfo = Configs.GetValue<DbInfo>(configName);
            if (dbInfo == null)
                return null;

            Dao dao = Create(dbInfo);
            if (dao == null)
                return null;
            Configs.Put(configName, dbInfo, SourceDirection.Application);
            return dao;
        }
        /// <summary>
        /// Returns a YFDao built from the same three arguments.
        /// </summary>
        public static YFDao Create(string name,DbDialectType dpType, string connStr)
        {
            return new YFDao(name,dpType,connStr);
        }

        /// <summary>
        /// 将实体类型转换为相应table的db操作映射。
        /// 需要在实体Bean类型中声明table、id注解。
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="tableName"></param>
        /// <param name="cnd"></param>
        /// <param name="pager"></param>
        /// <returns></returns>
        public List<T> Query<T>(string tableName, Cnd cnd, Pager pager) where T : BaseEntity, new()
        {
            // An empty tableName falls back to the name BeanHelper reads from T. A null cnd adds
            // no condition.
            if (string.IsNullOrEmpty(tableName))
                tableName = BeanHelper.TableName(typeof(T));
            string sqltext = "select * from " + tableName + (cnd == null ? "" : cnd.GetWhere());
            sqltext = this.PagingSqlText(sqltext, pager);

            return Query<T>(sqltext);
        }

        /// <summary>
        /// Same as the paged overload, with no paging and the table always taken from T.
        /// </summary>
        public List<T> Query<T>(Cnd cnd) where T : BaseEntity, new()
        {
            string tableName = BeanHelper.TableName(typeof(T));
            string sqltext = "select * from " + tableName + (cnd == null ? "" : cnd.GetWhere());

            return Query<T>(sqltext);
        }
        /// <summary>
        /// 将sql语句查询出来的记录集转换为实体类型对象集合。
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="sqltext"></param>
        /// <param name="cnd"></param>
        /// <returns></returns>
        public List<T> Query<T>(string sqltext, Cnd cnd) where T : BaseEntity, new()
        {
            // A whole statement is queried as a sub-query, so the condition applies to its rows.
            if (sqltext != null && Regex.IsMatch(sqltext, @"^\s*select\b", RegexOptions.IgnoreCase)) sqltext = "(" + sqltext + ") t";
            // The wrapped text becomes the table name of the three-argument Query<T>. For example,
            // "select a from b" turns into "select * from (select a from b) t" plus cnd's where
            // clause. Text that does not start with select is used as a table name unchanged.
            return Query<T>(sqltext, cnd, null);
        }
        public List<Record> Select(string tableName, Cnd cnd)
        {

            // The cast fixes the third argument's type, so the Record overload Query(string, Cnd,
            // Pager) is chosen.
            return Query(tableName, cnd, (Pager)null);
        }
        /// <summary>
        /// 将实体类型转换为相应table的db操作映射。
        /// 需要在实体Bean类型中声明table、id注解。
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="cnd"></param>
        /// <returns></returns>
        public List<T> Select<T>(Cnd cnd) where T : BaseEntity, new()
        {
            // Uses the table name from T rather than relying on the empty-name fallback.
            return this.Query<T>(BeanHelper.TableName<T>(), cnd, null);

        }
       
        public List<Record> Query(string tableName, Cnd cnd, Pager pager)
        {

            // Unlike the generic overload, an empty tableName returns null instead of falling back
            // to an entity name.
            if (string.IsNullOrEmpty(tableName))
                return null;
            String sqltext = "select * from " + tableName + (cnd == null ? "" : cnd.GetWhere());
            sqltext = this.PagingSqlText(sqltext, pager);
            return Query(sqltext);
        }
        public List<Record> QueryByPage(string sqltext, Pager pager)
        {
            return QueryByPage(sqltext, pager, null);
        }
        public List<Record> QueryByPage(string sqltext, Pager pager, HandleData handle)
        {
            // A null pager runs sqltext unpaged through Query(sqltext). Otherwise the paged text
            // is run with handle.
            if (pager == null)
                return Query(sqltext);
            sqltext = this.PagingSqlText(sqltext, pager);
            return Query(sqltext, handle);
        }

        /// <summary>
        /// Returns the first row of the result, or null when the query returns null or no rows.
        /// </summary>
        public Record Fetch(string sqltext)
        {
            List<Record> rows = Query(sqltext);
            if (rows == null)
                return null;
            if (rows.Count > 0)
                return rows[0];

            return null;
        }
        public Record Fetch(string tableName, string value)
        {
            return Fetch(tableName, null, value);
        }
        /// <summary>
        /// value is written as a string literal with single quotes doubled, so O'Neil becomes
        /// 'O''Neil'. key is inserted as written and defaults to id.
        /// </summary>
        public Record Fetch(string tableName, string key, string value)
        {
            if (string.IsNullOrEmpty(key))
                key = "id";
            return Fetch("select * from " + tableName + " where " + key + "='" + (value ?? "").Replace("'", "''") + "'");
        }
        public Record Fetch(string tableName, Cnd cnd)
        {
            // A null cnd reads the whole table through OnlySqltext.
            if (cnd != null) return Fetch("select * from " + tableName + " " + cnd.GetWhere());
            return Fetch(OnlySqltext("select * from " + tableName));
        }

        /// <summary>
        /// T needs a Table attribute with a name, otherwise the result is null. cnd must not be
        /// null, because GetWhere is called on it.
        /// </summary>
        public T Fetch<T>(Cnd cnd) where T : BaseEntity, new()
        {
            Table table = (Table)Attribute.GetCustomAttribute(typeof(T),
                    typeof(Table));
            if (table == null || string.IsNullOrEmpty(table.TableName))
                return null;
            Record rs = Fetch("select * from " + table.TableName + cnd.GetWhere());
            if (rs == null)
                return null;
            return Core.ToClass<T>(rs);
        }

       
        public T Fetch<T>(string id) where T : BaseEntity, new()
        {
            Table table = (Table)Attribute.GetCustomAttribute(typeof(T),
                    typeof(Table));
            if (table == null || string.IsNullOrEmpty(table.TableName))
                return null;
            // The key column is the attribute's Pk, or id when Pk is empty.
            string key = string.IsNullOrEmpty(table.Pk) ? "id" : table.Pk;
            Record rs = Fetch("select * from " + table.TableName + " where " + key + "='" + (id ?? "").Replace("'", "''") + "'");
            if (rs == null)
                return null;
            return Core.ToClass<T>(rs);
        }
        /// <summary>
        /// The value comes first and the column name second; the column defaults to id.
        /// </summary>
        public T Fetch<T>(string value, string propName) where T : BaseEntity, new()
        {
            if (string.IsNullOrEmpty(propName))
                propName = "id";
            Table table = (Table)Attribute.GetCustomAttribute(typeof(T),
                    typeof(Table));
            if (table == null || string.IsNullOrEmpty(table.TableName))
                return null;
            Record rs = Fetch("select * from " + table.TableName + " where " + propName + "='" + (value ?? "").Replace("'", "''") + "'");
            if (rs == null)
                return null;
            return Core.ToClass<T>(rs);
        }

        /// <summary>
        /// cnd must not be null here.
        /// </summary>
        public int Count(string tableName, Cnd cnd)
        {
            return GetValue<int>("select count(*) from " + tableName + " " + cnd.GetWhere());
        }
        /// <summary>
        /// Adds the where keyword only when it is missing: "age&gt;3" becomes " where age&gt;3",
        /// while "WHERE age&gt;3" is kept. An empty where counts every row.
        /// </summary>
        public int Count(string tableName, string where)
        {
            if (!string.IsNullOrEmpty(where) && !Regex.IsMatch(where, @"^\s*where", RegexOptions.IgnoreCase))
            {
                where = " where " + where;
            }
            return GetValue<int>("select count(*) from " + tableName + " " + where);
        }
        /// <summary>
        /// A leading where is stripped and then re-added, so "where a=1" and "a=1" give the same
        /// statement. wherestr must not be null, because Regex.Replace rejects null input.
        /// </summary>
        public int Delete(string tableName, string wherestr)
        {
            wherestr = Regex.Replace(wherestr, @"^\s*where\s*", "", RegexOptions.IgnoreCase);
            String sqltext = "delete from " + tableName + " where " + wherestr;
            return Exec(sqltext);
        }
        /// <summary>
        /// Returns -1 without running anything when cnd is null or its text is blank, so this
        /// overload never deletes without a condition.
        /// </summary>
        public int Delete(string tableName, Cnd cnd)
        {
            if (cnd == null || Strings.IsBlank(cnd.ToString()))
                return -1;
            String sqltext = "delete from " + tableName + cnd.GetWhere();
            return Exec(sqltext);
        }

        public int Delete<T>(T bean) where T : BaseEntity, new()
        {
            // Deletion is delegated to the entity, which receives this Dao.
            return bean.Delete(this);
        }
        /// <summary>
        /// 根据cancd条件对象，将record参数传入的字段值更新到table中符合cnd条件的记录行中。
        /// </summary>
        /// <param name="tableName"> 数据表名称</param>
        /// <param name="record"> 记录行对象</param>
        /// <param name="cnd"> 条件对象</param>
        /// <returns> 更新影响的行数</returns>
        public int Update(string tableName, Record record, Cnd cnd)
        {

            // Passes cnd.ToString() as the where text, so cnd must not be null.
            return Update(tableName, record, cnd.ToString());
        }

        /// <summary>
        /// 将官家对对象更新到相应表中
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="bean"></param>
        /// <returns></returns>
        public int Update<T>(T bean) where T : BaseEntity, new()
        {
            // Returns 0 when the bean's runtime type has no named Table attribute. A blank Pk is
            // set to id on the attribute object before use.
            Table table = (Table)Attribute.GetCustomAttribute(bean.GetType(),
                    typeof(Table));
            if (string.IsNullOrEmpty(table?.TableName))
                return 0;
            if (Strings.IsBlank(table.Pk))
                table.Pk = "id";


            Record record = Record.ParseBean(bean);
            // Limits the update to rows whose key equals the bean's key value. Every field of the
            // Record is written, including the key.
            return Update(table.TableName, record, new Cnd(table.Pk, record.GetString(table.Pk, true)));
        }
        /// <summary>
        /// Returns 0 for a null or empty record. Each key becomes both a column and a named
        /// parameter: keys a and b give "update t set a = :a,b = :b where ...".
        /// </summary>
        public int Update(string tableName, Record record, string wherestr)
        {
            if (record == null || record.Count < 1)
                return 0;
            wherestr = Regex.Replace(wherestr, @"^\s*where\s*", "", RegexOptions.IgnoreCase);
            String sqltext = "update " + tableName + " set ";
            DbParameter[] dbParameters = new DbParameter[record.Count];
            int i = 0;
            foreach (string key in record.Keys)
            {
                sqltext = sqltext + key + " = :" + key + ",";
                Object value = record[key];
                // A null value is sent as DBNull.Value, because ADO.NET parameters need DBNull to
                // represent a database null.
                if (value == null)
                    value = DBNull.Value;
                else
                {
                    // Only the generated key form (GenType.ID) is run as SQL; any other value is data.
                    if (value is string && Regex.Match((string)value, SqlBasicDic.GenKeySql).Success)
                    {

                        // The marker is parsed as JSON. When it holds exactly one entry whose key
                        // Core.HaveKey matches to sql, that SQL is run with GetValue, and its
                        // scalar result replaces the string.
                        Record temp = Json.fromJson<Record>((string)value);
                        if (temp != null && temp.Count == 1)
                        {
                            string lastKey = Core.HaveKey(temp, "sql");
                            if (Strings.HasValue(lastKey))
                            {
                                value = GetValue<Object>(temp.GetString(lastKey));
                            }
                        }
                    }
                }
                // Parameters follow record key order, matching the placeholders added in the same
                // loop.
                dbParameters[i++] = CreateParameter(key, value);

            }
            // Removes the trailing comma left by the loop before the where clause is added.
            sqltext = sqltext.Substring(0, sqltext.Length - 1);
            sqltext = sqltext + " where " + wherestr;
            return Exec(sqltext, dbParameters);

        }


        /// <summary>
        /// 将record记录行中相应的列插入到相应的table中
        /// </summary>
        /// <param name="tableName"> table name</param>
        /// <param name="record"> 记录行对象</param>
        /// <returns> 影响行数</returns>
        public int Insert(string tableName, Record record)
        {
            // Returns 0 for a null or empty record. Otherwise it builds the column list and
            // matching :key placeholders in one pass: keys id and name give "insert into t
            // (id,name) values (:id,:name)".
            if (record == null || record.Count < 1)
                return 0;
            String sqltext = "insert into " + tableName + " (";
            String valuesqltext = " values (";
            DbParameter[] dbParameters = new DbParameter[record.Count];
            int i = 0;
            foreach (string key in record.Keys)
            {
                sqltext = sqltext + key + ",";
                valuesqltext = valuesqltext + ":" + key + ",";
                Object value = record[key];
                if (value == null)
                    value = DBNull.Value;
                else
                {
                    // Only the generated key form (GenType.ID) is run as SQL; any other value is data.
                    if (value is string && Regex.Match((string)value, SqlBasicDic.GenKeySql).Success)
                    {

                        // Same key-generation step as in Update. The single sql entry runs first
                        // and its scalar result is inserted in place of the marker.
                        Record temp = Json.fromJson<Record>((string)value);
                        if (temp != null && temp.Count == 1)
                        {
                            string lastKey = Core.HaveKey(temp, "sql");
                            if (Strings.HasValue(lastKey))
                            {
                                value = GetValue<Object>(temp.GetString(lastKey));
                            }
                        }
                    }
                }
                dbParameters[i++] = CreateParameter(key, value);

            }
            // Both lists lose their trailing comma before being closed.
            sqltext = sqltext.Substring(0, sqltext.Length - 1);
            sqltext = sqltext + ")";
            valuesqltext = valuesqltext.Substring(0, valuesqltext.Length - 1);
            valuesqltext = valuesqltext + ")";
            return Exec(sqltext + valuesqltext, dbParameters);
        }

        /// <summary>
        /// 将实体类的属性转化为table的字段，将实体类中属性在数据库表中插入相应的记录
        /// </summary>
        /// <typeparam name="T"> Bean class</typeparam>
        /// <param name="bean"> Bean对象</param>
        /// <returns>影响行数</returns>
        public int Insert<T>(T bean) where T : BaseEntity, new()
        {
            // Insertion is delegated to the entity, which receives this Dao.
            return bean.Insert(this);
        }

        public int Save<T>(T bean) where T : BaseEntity, new()
        {
            // The table name, key column (Pk, or id) and generation type all come from the Table
            // attribute. Returns 0 when the attribute has no table name.
            Table table = (Table)Attribute.GetCustomAttribute(bean.GetType(),
                    typeof(Table));
            if (table == null || string.IsNullOrEmpty(table.TableName))
                return 0;
            return Save(table.TableName, Record.ParseBean(bean), Strings.IsBlank(table.Pk) ? "id" : table.Pk, table.GenType);
        }
        public int Save<T>(string tableName, T bean) where T : BaseEntity, new()
        {
            // Always uses id as the key and UUID generation, whatever attributes T carries.
            return Save(tableName, Record.ParseBean(bean), "id", GenType.UUID);
        }
        public int Save(string tableName, Record record, string keyName, GenType gentype)
        {
            // Inserts when the key column is empty, after generating a key. Otherwise it updates
            // the row whose key matches, quoting the value with single quotes doubled.
            if (string.IsNullOrEmpty(record.GetString(keyName)))
            {
                Object code = null;
                switch (gentype)
                {
                    case GenType.UUID:
                        code = Core.UUID();
                        break;
                    case GenType.ID:
                        // A marker that Insert runs as SQL before inserting. With existing ids 1
                        // to 41 it yields 42, and coalesce makes an empty table yield 1.
                        code = "{sql: '(select coalesce(Max(" + keyName + "),0)+1 from " + tableName + ")'}";
                        break;
                    case GenType.TimeCode:
                        code = Times.TimeCode();
                        break;
                }
                // For a gentype with no case, code stays null, so the key is inserted as DBNull.
                record.Put(keyName, code);
                return Insert(tableName, record);

            }
            else
            {
                return Update(tableName, record, keyName + "='" + record.GetString(keyName).Replace("'", "''") + "'");
            }
        }
        /// <summary>
        /// 将实体对象类的值根据属性插入至对应数据库表中相应的字段中，如果属性的值为空，跳过。
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="tableName"></param>
        /// <param name="bean"></param>
        /// <param name="keyName">默认对应bean的主键，为空时 默认为id</param>
        /// <param name="genid">系统自动产生的id方式，默认 uuid</param>
        /// <returns></returns>
        public int Save<T>(string tableName, T bean, string keyName, string genid) where T : BaseEntity, new()
        {

            // An empty keyName defaults to id, and an empty genid defaults to uuid.
            if (string.IsNullOrEmpty(keyName))
                keyName = "id";
            if (string.IsNullOrEmpty(genid))
                genid = "uuid";

            Record record = Record.ParseBean(bean);
            
            // Enum.Parse ignores case here, so "uuid" and "UUID" both map to GenType.UUID. A name
            // with no GenType member throws ArgumentException.
            return Save(tableName, record, keyName, (GenType)Enum.Parse(typeof(GenType), genid, true));
        }
        public bool Create(Type type)
        {
            // Creates the table for type through TableAction and returns the receipt's Result.
            TableAction ct = new TableAction(type);
            Receipt r = ct.CreateTable(this);
            return r.Result;
        }
        public string PagingSqlText(string sqltext, int getCount)
        {

            // Builds a Pager from 0 and getCount and uses the Pager overload.
            return PagingSqlText(sqltext, new Pager(0, getCount));
        }

        public Sqls CreateSqls()
        {
            return new Sqls(this);
        }

        public bool IsDefaultDataBase()
        {
            // True only when MarkCode is exactly defaultDatabase, as set by InitFromDefault or by
            // the name passed to a constructor.
            return MarkCode == "defaultDatabase";
        }
    }
}
