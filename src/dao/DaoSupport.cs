/*
 * Runs SQL through one of two back ends: an Enterprise Library Database held in db, or a single
 * DbConnection held in conn that the connection-string constructor opens. The data methods test db
 * and then conn. Query reads an IDataReader row by row into Record or entity lists. GetValue reads
 * scalars, Exec runs statements and Pro runs stored procedures. BeginTran, CommitTran and Rollback
 * share the isTran flag and the tran field; the conn path always picks tran up through
 * CreateCommand, while the db path uses it in Query, Exec, Pro and GetValue, on a separate
 * connection kept in tranconn. The remaining methods only build dialect-specific SQL text for
 * single-row and paged reads.
 */
using System;
using System.Data.Common;
using System.Text.RegularExpressions;
using System.Linq;
using System.Data;
using System.Reflection;
using System.Collections.Generic;
using MidaLia.data;
using MidaLia.bean;
using Microsoft.Practices.EnterpriseLibrary.Data;
using MidaLia.lang;

namespace MidaLia.dao
{
    /// <summary>
    /// 数据库基本操作支持类
    /// </summary>
    public class DaoSupport
    {
        #region 属性
        /// <summary>
        /// 数据库连接字符串
        /// </summary>
        public string ConnectString { get; set; }
        /// <summary>
        /// 数据库类型
        /// </summary>
        public DbDialectType Dialect { get; set; }
        /// <summary>
        /// 获取错误信息
        /// </summary>
        public string ErrorString { get; set; }
        /// <summary>
        /// 数据库操作类
        /// </summary>
        private Database db = null;
        /// <summary>
        /// 数据库操作类
        /// </summary>
        public Database DB
        {
            get { return db; }
            // Setting DB also takes the provider factory from it, so CreateParameter and
            // CreateCommand work without the connection-string constructor; setting null keeps the
            // previous factory.
            set
            {
                db = value;
                if (value != null)
                    factory = value.DbProviderFactory;
            }
        }
        /// <summary>
        /// 事务链接
        /// </summary>
        DbConnection tranconn = null;
        /// <summary>
        /// 数据库连接工厂
        /// </summary>
        private DbProviderFactory factory = null;
        /// <summary>
        /// 数据库操作类
        /// </summary>
        private DbConnection conn = null;

        /// <summary>
        /// 数据库连接
        /// </summary>
        public DbConnection Connection
        {
            get { return conn; }
            // Replaces only the connection; CreateCommand still needs a factory set by the DB
            // setter or a constructor.
            set
            {
                conn = value;
            }
        }

        /// <summary>
        /// True between a successful BeginTran and the matching CommitTran or Rollback; the db
        /// paths choose their transactional overloads from it.
        /// </summary>
        bool isTran = false;
        /// <summary>
        /// 当前数据库操作事务
        /// </summary>
        DbTransaction tran = null;
        #endregion

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="db"></param>
        /// <param name="dialect"></param>
        public DaoSupport(Database db, DbDialectType dialect)
        {
            this.DB = db;
            this.Dialect = dialect;
        }
        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="connectionString">数据库连接字符串</param>
        /// <param name="factory">数据库工厂</param>
        /// <param name="dialect">数据库类型</param>
        public DaoSupport(string connectionString, DbProviderFactory factory, DbDialectType dialect)
        {
            this.Dialect = dialect;
            this.factory = factory;
            // The connection is opened here and stays open until Close. A provider that returns no
            // connection leaves conn null, and then Query returns null, Exec returns -1 and Pro
            // returns false.
            conn = factory.CreateConnection();
            if (conn == null) return;
            conn.ConnectionString = connectionString;
            conn.Open();
        }

        /// <summary>
        /// 构造函数
        /// </summary>
        public DaoSupport()
        {
        }
        /// <summary>
        /// 创建数据库执行参数
        /// </summary>
        /// <param name="key">键名</param>
        /// <param name="val">值</param>
        /// <returns></returns>
        public DbParameter CreateParameter(string key, object val)
        {
            // Needs factory, which the parameterless constructor leaves unset; a provider that
            // cannot create parameters yields null.
            var parameter = factory.CreateParameter();
            if (parameter == null) return null;
            parameter.ParameterName = key;
            parameter.Value = val;
            return parameter;
        }

        /// <summary>
        /// 创建数据库操作命令
        /// </summary>
        /// <param name="sqltext">sql文本</param>
        /// <param name="parameter">参数集合</param>
        /// <returns></returns>
        public DbCommand CreateCommand(string sqltext, DbParameter[] parameter)
        {
            // Passes the current transaction, if there is one, so commands built between BeginTran
            // and CommitTran join it.
            return CreateCommand(sqltext, parameter, this.tran);
        }
        /// <summary>
        /// 创建数据库操作命令
        /// </summary>
        /// <param name="sqltext">sql文本</param>
        /// <returns></returns>
        public DbCommand CreateCommand(string sqltext)
        {
            return CreateCommand(sqltext, null, this.tran);
        }
        /// <summary>
        /// 创建数据库操作命令
        /// </summary>
        /// <param name="sqltext">sql文本</param>
        /// <param name="parameter">参数集合</param>
        /// <param name="transaction">数据库操作事务</param>
        /// <returns></returns>
        public DbCommand CreateCommand(string sqltext, DbParameter[] parameter, DbTransaction transaction)
        {
            // The command is always bound to conn, even on an object built on db, where conn may
            // be null; a transaction is attached only when one is passed.
            var cmd = factory.CreateCommand();
            if (cmd == null) return null;
            cmd.Connection = this.conn;
            cmd.CommandText = sqltext;
            if (parameter != null)
                cmd.Parameters.AddRange(parameter);
            if (transaction != null)
                cmd.Transaction = transaction;
            return cmd;
        }
        /// <summary>
        /// 查询sql语句
        /// </summary>
        /// <param name="sqltext">sql文本</param>
        /// <returns></returns>
        public List<Record> Query(string sqltext)
        {
            return Query(sqltext, true, null);
        }
        /// <summary>
        /// 查询sql语句
        /// </summary>
        /// <param name="sqltext">sql文本</param>
        /// <param name="callback">回调函数</param>
        /// <returns></returns>
        public List<Record> Query(string sqltext, HandleData callback)
        {
            return Query(sqltext, true, callback);
        }
        /// <summary>
        /// 查询sql语句
        /// </summary>
        /// <param name="sqltext">sql文本</param>
        /// <param name="serialize">是否数据序列化</param>
        /// <param name="callback">回调函数</param>
        /// <returns></returns>
        public List<Record> Query(string sqltext, bool serialize, HandleData callback)
        {
            // Text that does not start with select (leading spaces and case ignored) is treated as
            // a from-clause: "users where id=1" becomes "select * from users where id=1".
            if (Regex.IsMatch(sqltext, "^\\s*select", RegexOptions.IgnoreCase) == false)
            {
                sqltext = "select * from " + sqltext;
            }
            var list = new List<Record>();
            IDataReader reader = null;
            try
            {
                // With neither source set there is nothing to run, and the result is null.
                if (db == null && conn == null) return null;
                if (db != null)
                {
                    // Inside a transaction the db reader runs on tran.
                    reader = isTran ? db.ExecuteReader(tran, CommandType.Text, sqltext) : db.ExecuteReader(CommandType.Text, sqltext);
                }
                // When both sources are set, this branch runs second and its reader is the one
                // read.
                if (conn != null)
                {
                    var cmd = this.CreateCommand(sqltext);
                    reader = cmd.ExecuteReader();
                }
                if (reader == null) return null;

                while (reader.Read())
                {
                    var record = new Record();
                    for (var i = 0; i < reader.FieldCount; i++)
                    {
                        // NULL columns are skipped, so the Record has no key for them instead of a
                        // null value.
                        if (reader.IsDBNull(i)) continue;
                        // Keys are lower-cased: a column named "UserName" is stored as "username".
                        var key = reader.GetName(i).ToLower();
                        var value = reader[i];
                        // Without serialization, each value is stored exactly as the reader
                        // returns it.
                        if (!serialize)
                        {
                            record.Put(key, value);
                            continue;
                        }
                        // The lower-cased CLR type name decides the conversion, for example
                        // "system.datetime".
                        var vtype = reader.GetFieldType(i).ToString().ToLower();
                        //序列化数据

                        switch (vtype)
                        {
                            case "system.string":
                                record.Put(key, value.ToString());
                                break;
                            case "system.datetime":
                                // Dates become text in 24-hour "yyyy-MM-dd HH:mm:ss" form, so
                                // serialized records hold strings, not DateTime values.
                                record.Put(key, ((DateTime)value).ToString("yyyy-MM-dd HH:mm:ss"));
                                break;
                            // Numbers keep their CLR value.
                            case "system.decimal":
                            case "system.int32":
                            case "system.double":
                                record.Put(reader.GetName(i).ToLower(), value);
                                break;
                            case "system.dbnull":
                                break;
                            // Any other type is stored unchanged, after its type name and column
                            // name are written to debug output.
                            default:
                                System.Diagnostics.Debug.WriteLine(vtype);
                                System.Diagnostics.Debug.WriteLine(reader.GetName(i));
                                record.Put(reader.GetName(i).ToLower(), value);
                                break;
                        }
                    }
                    // A callback acts as a filter: it sees every row, and a record is kept only
                    // when the callback returns true.
                    if (callback != null)
                    {
                        if (callback(record))
                            list.Add(record);
                    }
                    else
                        list.Add(record);
                }
                reader.Close();
            }
            catch (Exception e)
            {
                // The message goes to ErrorString and the partial list is dropped before the
                // exception goes back to the caller.
                ErrorString = e.Message;
                list.Clear();
                throw e;
            }
            finally
            {

                // Closes the reader on every exit, including the rethrow.
                if (reader != null) reader.Close();
            }
            // An empty result gives null rather than an empty list, so callers must test for null.
            if (list.Count < 1) return null;
            return list;
        }
        /// <summary>
        /// 查询sql语句
        /// </summary>
        /// <typeparam name="T">实体类</typeparam>
        /// <param name="sqltext">sql文本</param>
        /// <returns></returns>
        public List<T> Query<T>(string sqltext) where T : BaseEntity, new()
        {
            return this.Query<T>(sqltext, null);
        }
        /// <summary>
        /// 查询sql语句
        /// </summary>
        /// <typeparam name="T">实体类</typeparam>
        /// <param name="sqltext">sql文本</param>
        /// <param name="callback">回调函数</param>
        /// <returns></returns>
        public List<T> Query<T>(string sqltext, HandleData callback) where T : BaseEntity, new()
        {
            if (Regex.IsMatch(sqltext, "^\\s*select", RegexOptions.IgnoreCase) == false)
            {
                sqltext = "select * from " + sqltext;
            }
            var list = new List<T>();
            try
            {
                if (db == null && conn == null) return null;
                IDataReader reader = null;
                if (db != null)
                {
                    reader = db.ExecuteReader(CommandType.Text, sqltext);
                }
                if (conn != null)
                {
                    var cmd = this.CreateCommand(sqltext);
                    reader = cmd.ExecuteReader();
                }
                if (reader == null) return null;
                // Property names are mapped once per query and lower-cased to match the
                // lower-cased column names; of two properties that differ only in case, the first
                // one reflection returns wins.
                var properties = typeof(T).GetProperties();
                var pmaps = new Dictionary<string, PropertyInfo>();
                foreach (var propertyInfo in properties)
                {
                    if (!pmaps.ContainsKey(propertyInfo.Name.ToLower()))
                        pmaps.Add(propertyInfo.Name.ToLower(), propertyInfo);
                }
                while (reader.Read())
                {
                    var obj = new T();
                    for (var i = 0; i < reader.FieldCount; i++)
                    {
                        if (reader.IsDBNull(i)) continue;
                        var key = reader.GetName(i).ToLower();
                        var value = reader[i];
                        // Columns with no matching property are ignored, and properties with no
                        // column keep their defaults.
                        if (!pmaps.ContainsKey(key)) continue;
                        var pi = pmaps[key];
                        // Nullable and enum properties take their underlying type; a value that
                        // still cannot be converted is dropped, and that property keeps its default.
                        try
                        {
                            var pt = Nullable.GetUnderlyingType(pi.PropertyType) ?? pi.PropertyType;
                            // For example, a decimal 3 read for an int? property becomes int 3
                            // through Convert.ChangeType, and an int 2 read for an enum property
                            // becomes the member whose value is 2.
                            pi.SetValue(obj, pt.IsEnum ? Enum.ToObject(pt, value) : Convert.ChangeType(value, pt), null);
                        }
                        catch (Exception)
                        {
                        }
                    }
                    if (callback != null)
                    {
                        // The callback receives the entity converted by Record.Parse, but the list
                        // keeps the typed entity.
                        if (callback(Record.Parse(obj)))
                            list.Add(obj);
                    }
                    else
                        list.Add(obj);
                }
                reader.Close();
            }
            catch (Exception e)
            {
                // Unlike Query, errors are not rethrown: the message goes to ErrorString and the
                // method returns null, the same as for an empty result.
                ErrorString = e.Message;
                list.Clear();
            }
            if (list.Count < 1) return null;
            return list;
        }
        /// <summary>
        /// 查询sql语句
        /// </summary>
        /// <param name="sqltext">sql文本</param>
        /// <param name="callback">回调函数</param>
        /// <returns></returns>

        public DataTable QueryToTable(string sqltext, HandleData callback)
        {
            if (Regex.IsMatch(sqltext, "^\\s*select", RegexOptions.IgnoreCase) == false)
            {
                sqltext = "select * from " + sqltext;
            }
            if (db == null && conn == null) return null;
            // Without a callback, the reader loads straight into a DataTable that keeps the
            // database column names and types. With a callback, rows go through Query with
            // serialization on, so names are lower-case, dates are strings and NULL columns are
            // absent from the records.
            if (callback == null)
            {
                IDataReader reader = null;
                if (db != null)
                {
                    reader = db.ExecuteReader(CommandType.Text, sqltext);
                }
                if (conn != null)
                {
                    var cmd = this.CreateCommand(sqltext);
                    reader = cmd.ExecuteReader();
                }
                if (reader == null) return null;
                var table = new DataTable();
                table.Load(reader);
                return table;
            }
            else
            {
                return this.Query(sqltext, callback).ToDataTable();
            }
        }
        /// <summary>
        /// 执行更新sql语句
        /// </summary>
        /// <param name="sqltext"></param>
        /// <returns></returns>
        public int Exec(string sqltext)
        {
            return Exec(sqltext, null);
        }
        /// <summary>
        /// 执行更新sql语句
        /// </summary>
        /// <param name="sqltext">sql文本</param>
        /// <param name="parameters">参数</param>
        /// <returns></returns>
        public int Exec(string sqltext, DbParameter[] parameters)
        {
            // Returns the provider's affected-row count, or -1 when there is no source or an error
            // occurs; an error's message lands in ErrorString.
            int flag = -1;
            try
            {
                if (db == null && conn == null) return flag;
                if (db != null)
                {
                    // On the db path Enterprise Library builds the command, and inside a
                    // transaction it runs on tran.
                    var dbcmd = db.GetSqlStringCommand(sqltext);
                    if (parameters != null)
                        dbcmd.Parameters.AddRange(parameters);
                    flag = isTran ? db.ExecuteNonQuery(dbcmd, tran) : db.ExecuteNonQuery(dbcmd);
                }
                if (conn != null)
                {
                    // The conn path hands the current transaction to CreateCommand explicitly.
                    var cmd = this.CreateCommand(sqltext, parameters, tran);
                    flag = cmd.ExecuteNonQuery();
                }
            }
            catch (Exception e)
            {
                ErrorString = e.Message;
                flag = -1;
            }
            return flag;
        }
        /// <summary>
        /// 执行存储过程
        /// </summary>
        /// <param name="proName">存储过程名称</param>
        /// <param name="parameters">参数集合</param>
        /// <returns></returns>
        public object Pro(string proName, params DbParameter[] parameters)
        {

            // Output and ReturnValue parameters are picked out before the call, because running it
            // is what fills their Value; InputOutput parameters are not collected.
            var listout = new List<DbParameter>();
            if (parameters != null)
            {
                listout.AddRange(parameters.Where((parameter) => parameter.Direction == ParameterDirection.Output || parameter.Direction == ParameterDirection.ReturnValue));
            }
            try
            {
                // The result is typed object, and it is false for no source or an error, so
                // callers must check its type.
                if (db == null && conn == null) return false;
                if (db != null)
                {
                    var cmd = db.GetStoredProcCommand(proName);
                    if (parameters != null)
                    {
                        cmd.Parameters.AddRange(parameters);
                    }
                    // Inside an open transaction the procedure runs in it. Providers report -1 for
                    // procedures that suppress row counts, so only an exception means failure.
                    if (isTran) db.ExecuteNonQuery(cmd, tran); else db.ExecuteNonQuery(cmd);
                    // The result takes one of three forms: true when there are no output
                    // parameters, the value of the single output when there is one, or the list of
                    // output parameters when there are several.
                    if (listout.Count == 0)
                        return true;
                    if (listout.Count == 1)
                        return listout[0].Value;
                    return listout;
                }
                if (conn != null)
                {
                    // CreateCommand attaches the current transaction. On this path a single output
                    // parameter still comes back inside the list, not as its value.
                    var cmd = this.CreateCommand(proName, parameters);
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.ExecuteNonQuery();
                    if (listout.Count == 0) return true;
                    return listout;
                }
            }
            catch (Exception e)
            {
                // Any error is recorded in ErrorString and the call returns false.
                ErrorString = e.Message;
            }
            return false;
        }
        /// <summary>
        /// 开始数据库操作事务
        /// </summary>
        /// <returns></returns>
        public bool BeginTran()
        {
            // Transactions do not nest: a second BeginTran while one is open returns false and
            // keeps the first transaction.
            if (isTran) return false;
            if (conn != null)
            {
                // conn must already be open, which the connection-string constructor ensures.
                tran = conn.BeginTransaction();
            }
            if (db != null)
            {
                // The db path opens a dedicated connection for the transaction and keeps it in
                // tranconn until CommitTran or Rollback closes it.
                tranconn = db.CreateConnection();
                tranconn.Open();
                tran = tranconn.BeginTransaction();
            }

            isTran = true;
            return true;
        }
        /// <summary>
        /// 回滚事务
        /// </summary>
        public void Rollback()
        {
            if (tran == null) return;
            // The conn branch clears tran, so the tran check in the db branch keeps the same
            // transaction from being rolled back twice.
            if (isTran && conn != null)
            {
                tran.Rollback();
                tran.Dispose();
                tran = null;
            }

            // The db branch also closes and drops the dedicated transaction connection.
            if (isTran && db != null && tran != null)
            {
                tran.Rollback();
                tranconn.Close();
                tranconn = null;
                tran.Dispose();
                tran = null;
            }
            isTran = false;
        }
        /// <summary>
        /// 提交事务
        /// </summary>
        public void CommitTran()
        {
            // Does nothing outside a transaction.
            if (!isTran) return;
            if (tran == null) return;
            // If Commit throws, isTran stays true and tranconn stays open, so the caller can still
            // call Rollback.
            tran.Commit();
            isTran = false;
            // Only the db path owns a separate connection to close; conn stays open for later
            // work.
            if (db != null && tranconn != null)
            {
                tranconn.Close();
                tranconn = null;
            }
            tran = null;
        }
        /// <summary>
        /// 获取sql文本返回值
        /// </summary>
        /// <typeparam name="T">返回值类型</typeparam>
        /// <param name="sqltext">sql文本</param>
        /// <returns>返回查询值</returns>
        public T GetValue<T>(string sqltext)
        {
            Object value = null;
            var type = typeof(T);
            try
            {
                // Both paths run inside the current transaction when there is one; the conn branch
                // runs second and replaces any value the db branch produced.
                if (db != null) value = isTran ? db.ExecuteScalar(tran, CommandType.Text, sqltext) : db.ExecuteScalar(CommandType.Text, sqltext);
                if (conn != null)
                {
                    var cmd = this.CreateCommand(sqltext);
                    value = cmd.ExecuteScalar();
                }
                if (value == null || value is DBNull)
                {
                    // A missing scalar or a database NULL becomes 0 for int targets and the
                    // default of other types.
                    if (type.Equals(typeof(int)))
                    {
                        value = 0;
                    }
                    else return default(T);
                }

                // Convert.ChangeType bridges provider types: a decimal 41 from a Max query becomes
                // int 41 when T is int.
                return (T)Convert.ChangeType(value, typeof(T));
            }
            catch (Exception e)
            {
                ErrorString = e.Message;
                // For int targets, -1 marks an error; Exists relies on this value. Other types
                // give their default.
                if (type == typeof(int))
                {
                    value = -1;
                }
                else return default(T);
            }
            // Reached only from the error branch with T as int, so the result is -1.
            return (T)value;
        }
        /// <summary>
        /// 获取表中最大主键
        /// </summary>
        /// <param name="tableName"></param>
        /// <param name="columnName"></param>
        /// <returns></returns>
        public int GetMaxId(string tableName, string columnName)
        {
            // Returns the next id, for example 42 when the maximum is 41, and 1 for an empty table.
            var sqltext = "select coalesce(Max(" + columnName + "),0)+1 from " + tableName;
            // The table and column names go into the SQL verbatim, and an error comes back as -1
            // through GetValue.
            return this.GetValue<int>(sqltext);
        }
        /// <summary>
        /// 取前1行数据
        /// </summary>
        /// <param name="sqltext"></param>
        /// <param name="isAppend"></param>
        /// <returns></returns>
        public string OnlySqltext(string sqltext, bool isAppend)
        {
            return OnlySqltext(sqltext, this.Dialect, isAppend);
        }
        /// <summary>
        /// 取前1行数据
        /// </summary>
        /// <param name="sqltext"></param>
        /// <returns></returns>
        public string OnlySqltext(string sqltext)
        {
            return OnlySqltext(sqltext, this.Dialect, false);
        }
        /// <summary>
        /// 取前1行数据
        /// </summary>
        /// <param name="sqltext"></param>
        /// <param name="type"></param>
        /// <param name="isAppend"></param>
        /// <returns></returns>
        public string OnlySqltext(string sqltext, DbDialectType type, bool isAppend)
        {
            // Oracle wraps the query as a sub-query limited by rownum=1. With isAppend, Oracle
            // instead appends " and rownum=1", which needs the SQL to end in a WHERE condition
            // already. MySQL and SQLite append "limit 0,1", meaning offset 0 and one row.
            switch (type)
            {
                case DbDialectType.ORACLE:
                    if (!isAppend)
                        return "select * from (" + sqltext + ") where rownum=1";
                    return sqltext + " and rownum=1";
                case DbDialectType.SQLITE:
                case DbDialectType.MYSQL:
                    return sqltext + " limit 0,1";
                default:
                    break;
            }
            // Other dialects get the original SQL, whose first row the caller reads.
            return sqltext;

        }
        /// <summary>
        /// 创建分页查询sql
        /// </summary>
        /// <param name="sqltext">sql文本</param>
        /// <param name="pager">分页信息</param>
        /// <returns></returns>
        public string PagingSqlText(string sqltext, Pager pager)
        {
            // A null pager leaves the SQL unpaged.
            if (pager == null) return sqltext;

            return PagingSqlText(sqltext, pager, false, this.Dialect);
        }

        /// <summary>
        /// 创建分页查询sql
        /// </summary>
        /// <param name="sqltext">sql文本</param>
        /// <param name="pager">分页信息</param>
        /// <param name="filterRN">是否过滤RN字段</param>
        /// <param name="type">数据库类型</param>
        /// <returns></returns>
        public string PagingSqlText(string sqltext, Pager pager, bool filterRN, DbDialectType type)
        {
            if (pager == null) return sqltext;
            var head = "";
            var foot = "";
            switch (type)
            {
                case DbDialectType.ORACLE:
                    // By default the outer select uses *, so the result also carries the RN
                    // column.
                    var fieldName = "*";
                    if (filterRN)
                    {
                        // With filterRN, the column list is taken from the upper-cased SQL as the
                        // text after the removed "SELECT " and before the first "FROM": "select
                        // t.name as nm, t.id from t" gives "T.NAME AS NM, T.ID".
                        fieldName = sqltext.ToUpper().Replace("SELECT ", "");
                        var f = fieldName.IndexOf("FROM");
                        fieldName = fieldName.Substring(0, f).Trim();

                        // Lists that hold * or a parenthesis are used as they stand. Other lists
                        // are reduced to bare names, so the example becomes "NM,ID", names the
                        // outer select can use on the sub-query.
                        if (fieldName.IndexOf("*") < 0 && fieldName.IndexOf("(") < 0)
                        {
                            var fields = fieldName.Split(',');
                            fieldName = "";
                            foreach (var field in fields)
                            {
                                // An alias ("T.NAME AS NM" or "T.NAME NM") names the sub-query's column.
                                var s = Regex.Split(field.Trim(), @"\s+").Last();
                                var index = s.LastIndexOf(".");
                                if (index > -1)
                                    fieldName = fieldName + s.Substring(index + 1) + ",";
                                else
                                    fieldName = fieldName + s + ",";
                            }
                            if (fieldName.EndsWith(","))
                                fieldName = fieldName.Substring(0, fieldName.Length - 1);
                        }
                    }
                    // Rows are numbered inside the sub-query, and the page keeps RN in the range
                    // from offset + 1 to offset + page size: offset 20 and size 10 keep rows 21 to
                    // 30.
                    head = "SELECT " + fieldName + " FROM (SELECT T.*, ROWNUM RN FROM (";
                    foot = String.Format(") T WHERE ROWNUM <= {0}) WHERE RN > {1}",
                                             pager.GetOffset() + pager.GetPageSize(),
                                             pager.GetOffset());
                    sqltext = head + sqltext + foot;
                    break;
                // MySQL and SQLite derive an offset and a count from the page number: page 3 of
                // size 10 appends " limit 20,10". Unlike the Oracle branch, this does not use
                // GetOffset.
                case DbDialectType.MYSQL:

                    //select* from table order by column_name limit m,n
                    //m: 第几条开始
                    //n：取多少条

                    sqltext = sqltext + " limit " + ((pager.GetPageNumber() - 1) * pager.GetPageSize()).ToString() + "," + pager.GetPageSize().ToString();
                    break;
                case DbDialectType.SQLITE:
                    sqltext = sqltext + " limit " + ((pager.GetPageNumber() - 1) * pager.GetPageSize()).ToString() + "," + pager.GetPageSize().ToString();
                    break;
                // Other dialects, SQL Server among them, get the SQL unchanged and so return every
                // row.
                default:
                    break;
            }
            return sqltext;
        }
        /// <summary>
        /// 数据表是否存在
        /// </summary>
        /// <param name="tableName"></param>
        /// <returns></returns>
        public bool Exists(string tableName)
        {
            // The 1!=1 filter returns no rows, so the count is 0 whenever the table can be read. A
            // missing table throws inside GetValue, which then returns -1, and Exists gives false.
            var strsql = "SELECT COUNT(1) FROM " + tableName + " where 1!=1";
            var count = this.GetValue<int>(strsql);
            if (count < 0) return false;
            return true;
        }
        /// <summary>
        /// 获取数据表字段
        /// </summary>
        /// <param name="tableName"></param>
        /// <returns></returns>
        public List<FieldInfo> GetFieldInfo(string tableName)
        {
            // A blank name, or an object with neither source set, gives null.
            if (Strings.IsBlank(tableName)) return null;
            DataTable dt = null;
            // A query in any case is run as it is; a table name is wrapped.
            if (!Regex.IsMatch(tableName, @"select\b", RegexOptions.IgnoreCase))
                tableName = "select * from " + tableName + " where 1<>1";
            if (this.db == null && this.conn == null) return null;
            IDataReader reader = null;
            if (this.db != null)
            {
                reader = this.db.ExecuteReader(CommandType.Text, tableName);
            }
            if (this.conn != null)
            {
                var cmd = this.CreateCommand(tableName);
                reader = cmd.ExecuteReader();
            }

            if (reader == null) return null;
            // The schema table has one row per result column, read here for ColumnName and
            // DataType; the 1<>1 filter means no data rows are fetched.
            dt = reader.GetSchemaTable();
            if (dt == null) return null;
            var columns = new List<FieldInfo>();
            foreach (DataRow row in dt.Rows)
            {
                var fieldname = row["ColumnName"].ToString().ToLower();
                // The lower-cased column name fills all four name fields. The type string drops
                // the "system." prefix and renames two types: System.Int32 becomes "int" and
                // System.DateTime becomes "date", while System.String stays "string".
                columns.Add(new FieldInfo()
                {
                    FieldName = fieldname,
                    OldName = fieldname,
                    Name = fieldname,
                    Title = fieldname,
                    Type = row["DataType"].ToString().ToLower().Replace("system.", "").Replace("datetime", "date").Replace("int32", "int")
                });
            }
            reader.Close();
            dt.Dispose();
            return columns;
        }
        /// <summary>
        /// 关闭数据库连接
        /// </summary>
        public void Close()
        {
            // An open transaction is rolled back first, so any work not committed before Close is
            // discarded.
            if (HasTran())
            {
                this.Rollback();
            }
            // Only conn is closed here; the db path has no connection of its own outside a
            // transaction.
            if (this.conn != null)
            {
                this.conn.Close();
                this.conn.Dispose();
            }
        }
        /// <summary>
        /// 是否有事务
        /// </summary>
        /// <returns></returns>
        public bool HasTran()
        {
            return isTran;
        }
    }
}
