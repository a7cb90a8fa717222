/*
 * Runs SQL through an ADO.NET DbProviderFactory, either on a long-lived connection (conn, opened
 * by the three-argument constructor or assigned through Connection) or, when conn is null, on a
 * temporary connection built from ConnectString for each call. Reads go through CreateReader,
 * which hands an IDataReader to a callback that fills Records, entity instances or a DataTable.
 * Exec, GetValue and Pro run non-query, scalar and stored-procedure commands. The fields tran,
 * tranconn and isTran hold shared transaction state: BeginTran opens it, CreateCommand attaches it
 * to commands, and CommitTran or Rollback ends it. Most failures are caught, their message is
 * stored in ErrorString, and null, false, -1 or a default is returned.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Data.Common;
using System.Diagnostics;
using MidaLia.lang;
using MidaLia.bean;
using MidaLia.data;
using System.Text.RegularExpressions;
using System.Data;

namespace MidaLia.dao
{
    public class BaseSupport
    {
        /// <summary>
        /// Read only when conn is null, by temporary connections and by the connection BeginTran
        /// opens; the three-argument constructor does not set it.
        /// </summary>
        public string ConnectString { set; get; }
        public DbProviderFactory Factory { get; protected set; }
        public DbDialectType Dialect { set; get; }
        /// <summary>
        /// Holds the message of the last caught exception and is not cleared when a later call
        /// succeeds.
        /// </summary>
        public string ErrorString { set; get; }
        /// <summary>
        /// Connection opened by BeginTran when there is no long-lived conn; CommitTran and Rollback
        /// close it and set it back to null.
        /// </summary>
        private DbConnection tranconn = null;
        private DbConnection conn = null;
        private Boolean isTran = false;
        /// <summary>
        /// Active transaction; CreateCommand attaches it to every command it builds, so it must be
        /// null outside a transaction.
        /// </summary>
        private DbTransaction tran = null;

        public DbConnection Connection
        {
            get
            {
                return conn;
            }

            set
            {
                conn = value;
            }
        }

        public Boolean HasTran() { return isTran; }


        public BaseSupport()
        {
        }

        /// <summary>
        /// Opens the long-lived connection at once, so every later call uses conn. If the factory
        /// yields no connection, conn stays null and calls fall back to temporary connections,
        /// which need ConnectString to be set separately.
        /// </summary>
        public BaseSupport(string connectionString, DbProviderFactory factory, DbDialectType dialect)
        {
            Dialect = dialect;
            Factory = factory;
            conn = Factory.CreateConnection();
            if (conn == null) return;
            conn.ConnectionString = connectionString;
            conn.Open();
        }

        public BaseSupport(DbProviderFactory factory)
        {
            Factory = factory;
        }

        /// <summary>
        /// Sets what the temporary-connection mode needs: the connection string and the factory.
        /// </summary>
        public void SetBaseSupport(string connStr, DbProviderFactory factory)
        {
            this.ConnectString = connStr;
            Factory = factory;
        }

        /// <summary>
        /// 创建参数
        /// </summary>
        /// <param name="key">参数key</param>
        /// <param name="val">参数值</param>
        /// <returns></returns>
        public DbParameter CreateParameter(string key, object val)
        {
            DbParameter parameter = Factory.CreateParameter();
            // A provider that cannot create a parameter gives null here rather than an exception.
            if (parameter == null) return null;
            parameter.ParameterName = key;
            parameter.Value = val;
            return parameter;
        }

        /// <summary>
        /// 创建DbCommand
        /// </summary>
        /// <param name="sqltext">查询语句</param>
        /// <param name="parameter">参数集</param>
        /// <returns>DbCommand</returns>
        public DbCommand CreateCommand(string sqltext, DbParameter[] parameter)
        {
            // Outside a transaction tran is null, so the command gets no transaction.
            return CreateCommand(sqltext, parameter, this.tran);
        }


        /// <summary>
        /// 创建DbCommand
        /// </summary>
        /// <param name="sqltext">查询语句</param>
        /// <returns>DbCommand</returns>
        public DbCommand CreateCommand(string sqltext)
        {
            return CreateCommand(sqltext, null, this.tran);
        }

        /// <summary>
        /// 创建DbCommand
        /// </summary>
        /// <param name="sqltext">查询语句</param>
        /// <param name="parameter">参数集</param>
        /// <param name="transaction">事务</param>
        /// <returns></returns>
        public DbCommand CreateCommand(string sqltext, DbParameter[] parameter, DbTransaction transaction)
        {
            DbCommand command = Factory.CreateCommand();
            if (command == null) return null;
            // conn may be null here; the temporary-connection paths replace Connection after the
            // command is built.
            command.Connection = conn;
            command.CommandText = sqltext;
            if (parameter != null) command.Parameters.AddRange(parameter);
            if (transaction != null) command.Transaction = transaction;
            return command;
        }

        /// <summary>
        /// 查询 返回list基础键值对封装
        /// </summary>
        /// <param name="sqltext"></param>
        /// <returns></returns>
        public List<Record> Query(string sqltext)
        {
            return Query(sqltext, true, null);
        }

        public List<Record> Query(string sqltext, HandleData callback)
        {
            return Query(sqltext, true, callback);
        }

        /// <summary>
        /// Column names are lowercased, and NULL columns are skipped, so their keys are missing
        /// from the Record. When serialize is true, strings are stored via ToString and DateTime
        /// values as text such as "2020-01-31 08:05:00", while other types keep their value; when
        /// false, every value is stored as read. A non-null callback filters rows: a Record is kept
        /// only if the callback returns true.
        /// </summary>
        public List<Record> Query(string sqltext, Boolean serialize, HandleData callback)
        {
            // Text not starting with "select" (after optional whitespace, in any case) is taken as
            // a table name, so "users" becomes "select * from users".
            if (!Regex.IsMatch(sqltext, @"^\s*select", RegexOptions.IgnoreCase))
            {
                sqltext = "select * from " + sqltext;
            }
            List<Record> rs = new List<Record>();
            Action<IDataReader> reader_handle = reader =>
            {
                while (reader.Read())
                {
                    Record record = new Record();
                    for (int i = 0; i < reader.FieldCount; i++)
                    {
                        if (reader.IsDBNull(i)) continue;
                        string key = reader.GetName(i).ToLower();
                        object obj = reader[i];
                        if (!serialize) { record.Put(key, obj); continue; }
                        switch (reader.GetFieldType(i).ToString().ToLower())
                        {
                            case "system.string":
                                record.Put(key, obj.ToString());
                                break;
                            case "system.datetime":
                                record.Put(key, ((DateTime)obj).ToString("yyyy-MM-dd HH:mm:ss"));
                                break;
                            case "system.decimal":
                            case "system.int32":
                            case "system.double":
                                record.Put(reader.GetName(i).ToLower(), obj);
                                break;
                            case "system.dbnull":
                                break;
                            default:
                                // Unlisted types, such as Int64 or Boolean, are stored unchanged,
                                // and their type name and column name are written to debug output.
                                Debug.WriteLine(reader.GetFieldType(i).ToString().ToLower());
                                Debug.WriteLine(reader.GetName(i));
                                record.Put(reader.GetName(i).ToLower(), obj);
                                break;
                        }
                    }
                    if (callback != null) { if(callback(record)) rs.Add(record); }
                    else rs.Add(record);
                }
                reader.Close();
            };

            try
            {
                CreateReader(sqltext, reader_handle);
                // Gives null both when no row matches and when CreateReader fails. CreateReader
                // catches its own exceptions and returns false, leaving rs empty.
                return rs.Count < 1 ? null : rs;
            }
            catch (Exception e)
            {
                this.ErrorString = e.Message;
                rs.Clear();
                return null;
            }
        }

        /// <summary>
        /// 查询 返回list模型实例封装
        /// </summary>
        /// <typeparam name="T">实例模型</typeparam>
        /// <param name="sqltext">查询语句</param>
        /// <returns></returns>
        public List<T> Query<T>(string sqltext) where T : BaseEntity, new()
        {
            return Query<T>(sqltext, null);
        }

        /// <summary>
        /// Each column is matched to a public property of T by case-insensitive name. Columns with
        /// no matching property are ignored, and properties with no column keep the values new T()
        /// gave them. A callback sees each entity as a Record and decides whether the entity is
        /// kept.
        /// </summary>
        public List<T> Query<T>(string sqltext, HandleData callback) where T : BaseEntity, new()
        {
            if (!Regex.IsMatch(sqltext, @"^\s*select", RegexOptions.IgnoreCase))
            {
                sqltext = "select * from " + sqltext;
            }
            List<T> rs = new List<T>();
            try
            {
                bool flag = CreateReader(sqltext, reader =>
                {
                    PropertyInfo[] properties = typeof(T).GetProperties();
                    Dictionary<string, PropertyInfo> propMaps = new Dictionary<string, PropertyInfo>();
                    foreach (PropertyInfo p in properties)
                    {
                        // When two properties differ only in case, the first one returned by
                        // GetProperties wins.
                        if (!propMaps.ContainsKey(p.Name.ToLower()))
                            propMaps.Add(p.Name.ToLower(), p);
                    }

                    while (reader.Read())
                    {
                        T obj = new T();
                        for (int i = 0; i < reader.FieldCount; i++)
                        {
                            if (reader.IsDBNull(i)) continue;
                            string key = reader.GetName(i).ToLower();
                            if (!propMaps.ContainsKey(key)) continue;
                            PropertyInfo p = propMaps[key];
                            object val = reader[i];
                            try
                            {
                                // Nullable and enum properties take their underlying type; values that
                                // still cannot be converted are skipped, and the property keeps its
                                // default value.
                                Type pt = Nullable.GetUnderlyingType(p.PropertyType) ?? p.PropertyType;
                                p.SetValue(obj, pt.IsEnum ? Enum.ToObject(pt, val) : Convert.ChangeType(val, pt), null);
                            }
                            catch (Exception) { }
                        }
                        // The callback receives the entity converted by Record.Parse, not the raw
                        // row.
                        if (callback != null) { if(callback(Record.Parse(obj))) rs.Add(obj); }
                        else rs.Add(obj);
                    }

                    reader.Close();
                });
                // Unlike the Record overloads, a successful read with no rows gives an empty list,
                // not null.
                return flag ? rs : null;
            }
            catch (Exception e)
            {
                this.ErrorString = e.Message;
                rs.Clear();
                return null;
            }
        }

        /// <summary>
        /// 查询 返回datatable数据集
        /// </summary>
        /// <param name="sqltext"></param>
        /// <param name="callback"></param>
        /// <returns></returns>
        public DataTable QueryToTable(string sqltext, HandleData callback)
        {
            if (!Regex.IsMatch(sqltext, @"^\s*select", RegexOptions.IgnoreCase))
            {
                sqltext = "select * from " + sqltext;
            }
            // Without a callback, DataTable.Load keeps the provider's column types. With a
            // callback the rows go through Query with serialization on, so strings and dates
            // arrive as text.
            if (callback == null)
            {
                DataTable dt = new DataTable();
                // The success flag is ignored, so a failed read returns an empty table, with
                // ErrorString set only by the failures CreateReader records.
                CreateReader(sqltext, reader => dt.Load(reader), null);
                return dt;
            }
            else
            {
                List<Record> rs = Query(sqltext, callback);
                return rs.ToDataTable();
            }
        }

        #region 封装 读取器
        protected bool CreateReader(string sqltext, Action<IDataReader> handleReader)
        {
            return CreateReader(sqltext, handleReader, null);
        }

        /// <summary>
        /// On conn the command also carries the current transaction. Otherwise a temporary
        /// connection is opened from ConnectString and closed in the finally block. An exception on
        /// the temporary path is caught by the inner catch, so the result is false and ErrorString
        /// keeps its previous value. An exception on conn reaches the outer catch, which records
        /// the message.
        /// </summary>
        protected Boolean CreateReader(string sqltext, Action<IDataReader> handleReader, DbParameter[] parameters)
        {
            bool success = false;
            try
            {
                // 长链接执行方式，第一次需要创建连接初始化，后面可以重用
                if (conn != null)
                {
                    DbCommand command = CreateCommand(sqltext);
                    // The reader is closed even when handleReader throws, so the connection can
                    // run the next command.
                    using (DbDataReader reader = command.ExecuteReader())
                        handleReader(reader);
                    success = true;
                }
                else
                {
                    using (DbConnection connection = Factory.CreateConnection())
                    {
                        try
                        {
                            connection.ConnectionString = this.ConnectString;
                            connection.Open();
                            // Open normally throws on failure, but a connection that still reports
                            // a state other than Open gives false instead of running the command.
                            if (connection.State != ConnectionState.Open)
                            {
                                connection.Close();
                                return false;
                            }

                            using (DbCommand command = CreateCommand(sqltext))
                            {
                                // During a transaction the command runs on the transaction's
                                // connection, as in Exec; otherwise on the temporary one.
                                command.Connection = tran != null ? tran.Connection : connection;
                                DbDataReader reader = command.ExecuteReader();
                                handleReader(reader);
                                reader.Close();
                                success = true;
                            }
                        }
                        catch (Exception)
                        {
                            success = false;

                        }
                        finally
                        {
                            connection.Close();
                        }
                    }
                }
                return success;
            }
            catch (Exception e)
            {
                success = false;
                this.ErrorString = e.Message;
                return success;
            }

        }
        #endregion

        /// <summary>
        /// 执行
        /// </summary>
        /// <param name="sqltext"></param>
        /// <returns></returns>
        public int Exec(string sqltext)
        {
            return Exec(sqltext, null);
        }

        /// <summary>
        /// 执行存储过程
        /// </summary>
        /// <param name="proName"></param>
        /// <param name="parameters"></param>
        /// <returns></returns>
        public object Pro(string proName, params DbParameter[] parameters)
        {
            List<DbParameter> outParam = new List<DbParameter>();
            if (parameters != null)
            {
                // Output and ReturnValue parameters are collected before execution so their Value
                // can be read afterwards. InputOutput parameters are not included in the list.
                outParam.AddRange(parameters.Where(parameter => parameter.Direction == ParameterDirection.Output || parameter.Direction == ParameterDirection.ReturnValue));
            }

            try
            {
                if (conn != null)
                {
                    DbCommand command = CreateCommand(proName, parameters);
                    command.CommandType = CommandType.StoredProcedure;
                    command.ExecuteNonQuery();
                    // The result is false on failure (an exception), true when there are no output
                    // parameters, and otherwise the list of output parameters whose values have
                    // been filled in. A count of -1 is what providers report for procedures that
                    // suppress row counts, so it is no failure.
                    if (outParam.Count == 0) return true;
                    return outParam;
                }
            } catch (Exception ex)
            {
                this.ErrorString = ex.Message;
            }

            return false;
        }

        #region  事务封装
        /// <summary>
        /// 开启事务
        /// </summary>
        /// <returns></returns>
        public Boolean BeginTran()
        {
            if (isTran) return false;
            if (conn != null)
            {
                tran = conn.BeginTransaction();
            }
            else
            {
                if (tranconn == null)
                {
                    tranconn = Factory.CreateConnection();
                    if (tranconn != null)
                    {
                        tranconn.ConnectionString = this.ConnectString;
                        tranconn.Open();
                        tran = tranconn.BeginTransaction();
                    }
                }
            }
            isTran = true;
            return true;
        }

        public void Rollback()
        {
            // With no transaction object it returns at once, and isTran is left as it is.
            if (tran == null) return;
            if (isTran && conn != null)
            {
                tran.Rollback();
                tran.Dispose();
                tran = null;
            }

            // On the conn branch, tran has already been set to null, so the tran != null check
            // keeps this branch from rolling back a second time.
            if (isTran && tranconn != null && tran != null)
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
        /// Only tranconn is closed after the commit; the long-lived conn stays open for further
        /// calls.
        /// </summary>
        public void CommitTran()
        {
            if (!isTran) return;
            if (tran == null) return;
            tran.Commit();
            isTran = false;
            if (tranconn != null)
            {
                tranconn.Close();
                tranconn.Dispose();
                tranconn = null;
            }
            tran = null;
        }
        #endregion

        #region 读取类型
        /// <summary>
        /// 读取标量值
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="sqltext"></param>
        /// <returns></returns>
        public T GetValue<T>(string sqltext)
        {
            object res = null;
            Type t = typeof(T);
            try
            {
                if (conn != null)
                {
                    DbCommand command = CreateCommand(sqltext);
                    res = command.ExecuteScalar();
                }
                else
                {
                    try
                    {
                        using (DbConnection connection = Factory.CreateConnection())
                        {
                            connection.ConnectionString = this.ConnectString;
                            connection.Open();
                            if (connection.State != ConnectionState.Open)
                            {
                                connection.Close();
                                throw new Exception("数据库连接失败");
                            }
                            using (DbCommand command = CreateCommand(sqltext))
                            {
                                command.Connection = connection;
                                res = command.ExecuteScalar();
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        throw new Exception(e.Message);
                    }
                }
                // A scalar NULL (null or DBNull) becomes 0 for int and the default of other types.
                if (res == null || res is DBNull) {
                    if (t == typeof(int)) { res = 0; }
                    else return default(T);
                }
                return (T)Convert.ChangeType(res, typeof(T));
                
            }
            catch (Exception e)
            {
                this.ErrorString = e.Message;
                // On failure, an int result is -1 and other types give their default.
                if (t == typeof(int)) { res = -1; }
                else return default(T);
                // Because failure gives -1 for int, a query whose real result can be -1 cannot be
                // told apart from an error by the value alone.
                return (T)res;
            }
        }



        /// <summary>
        /// 获取表内最大key自增
        /// </summary>
        /// <param name="tableName"></param>
        /// <param name="columnName"></param>
        /// <returns></returns>
        public int GetMaxId(string tableName, string columnName)
        {
            // An empty table gives 1.
            string sqltext = "select coalesce(Max("+columnName+"),0)+1 from "+tableName;
            // For example, a column whose highest value is 41 gives 42. A failed query gives -1
            // from GetValue.
            return GetValue<int>(sqltext);
        }
        #endregion


        /// <summary>
        /// 获取第一条记录
        /// </summary>
        /// <param name="sqltext"></param>
        /// <returns></returns>
        public string OnlySqltext(string sqltext,bool isAppend)
        {
            return OnlySqltext(sqltext,Dialect,isAppend);
        }

        public string OnlySqltext(string sqltext)
        {
            return OnlySqltext(sqltext, Dialect, false);
        }

        /// <summary>
        /// For Oracle with isAppend false, the SQL is wrapped as a sub-query filtered by rownum=1.
        /// With isAppend true, " and rownum=1" is appended, so the SQL must already end in a WHERE
        /// condition. "limit 0,1" means offset 0, one row.
        /// </summary>
        public string OnlySqltext(string sqltext, DbDialectType type,bool isAppend)
        {
            if (type == DbDialectType.ORACLE)
            {
                if(!isAppend)return "select * from (" + sqltext + ") where rownum=1";
                else return sqltext + " and rownum=1";
            }
            else if (type == DbDialectType.SQLITE || type == DbDialectType.MYSQL)
            {
                return sqltext + " limit 0,1";
            }
            // Other dialects get the original SQL, whose first row the caller reads.
            return sqltext;
        }

        /// <summary>
        /// 根据数据连接类型生成分页sql
        /// </summary>
        /// <param name="sqltext"></param>
        /// <param name="pager"></param>
        /// <returns></returns>
        public string PagingSqlText(string sqltext, Pager pager)
        {
            if (pager == null) return sqltext;
            return PagingSqlText(sqltext, pager, false, Dialect);
        }

        /// <summary>
        /// 根据数据连接类型生成分页sql
        /// </summary>
        /// <param name="sqltext"></param>
        /// <param name="pager"></param>
        /// <param name="filterRN">过滤RN字段</param>
        /// <param name="type">连接类型</param>
        /// <returns></returns>
        public string PagingSqlText(string sqltext, Pager pager, Boolean filterRN, DbDialectType type)
        {
            if (pager == null) return sqltext;
            string head = "";
            string foot = "";
            switch (type)
            {
                case DbDialectType.ORACLE:
                    string fieldName = "*";
                    // With filterRN, the outer SELECT names the inner columns instead of using *,
                    // so the helper RN column is left out of the result.
                    if (filterRN)
                    {
                        // The SQL is uppercased, every "SELECT " is removed, and the text before
                        // the first "FROM" is kept. For example, "select t.id, t.name as nm from
                        // x" yields "ID,NM". A list containing * or a parenthesis is used as it
                        // stands.
                        fieldName = sqltext.ToUpper().Replace("SELECT ", ""); //(2) 截取字段的 前半部分的字符串
                        int pos = fieldName.IndexOf("FROM");
                        fieldName = fieldName.Substring(0, pos).Trim();
                        if (fieldName.IndexOf("*") < 0 && fieldName.IndexOf("(") < 0)
                        {
                            //针对字段只取最后的字段名 
                            string[] myField = fieldName.Split(',');
                            fieldName = "";
                            foreach (string field in myField)
                            {
                                // An alias ("T.NAME AS NM" or "T.NAME NM") names the sub-query's column.
                                string tfield = Regex.Split(field.Trim(), @"\s+").Last();
                                int dotPos = tfield.LastIndexOf(".");
                                if (dotPos > -1)
                                    fieldName += tfield.Substring(dotPos + 1) + ",";
                                else
                                    fieldName += tfield + ",";
                            }

                            if (fieldName.EndsWith(",")) fieldName = fieldName.Substring(0, fieldName.Length - 1);
                        }
                    }

                    //(3)从开始下标 到 结束下标的 数据只取出
                    head = "SELECT " + fieldName + " FROM (SELECT T.*, ROWNUM RN FROM (";
                    // The inner ROWNUM limit caps the rows at offset plus page size, and the outer
                    // RN filter drops the first offset rows; Oracle assigns ROWNUM before the
                    // filter, so both levels are needed.
                    foot = string.Format(") T WHERE ROWNUM <= {0}) WHERE RN > {1}", (pager.GetOffset() + pager.GetPageSize()), pager.GetOffset());

                    //(4)拼接字符串
                    sqltext = head + sqltext + foot;
                    break;
                
                case DbDialectType.MYSQL:
                    sqltext = sqltext+" limit " + ((pager.GetPageNumber() - 1) * pager.GetPageSize())+","+pager.GetPageSize();
                    break;
                case DbDialectType.SQLITE:
                    sqltext = sqltext + " limit " + ((pager.GetPageNumber() - 1) * pager.GetPageSize()) + "," + pager.GetPageSize();
                    break;
            }

            return sqltext;
        }

        /// <summary>
        /// 判断某个表是否存在
        /// </summary>
        /// <param name="tableName"></param>
        /// <returns></returns>
        public bool Exists(string tableName)
        {
            string sqltext = "SELECT COUNT(1) FROM "+tableName+" where 1!=1";
            int res = GetValue<int>(sqltext);
            if(res<0) return false;
            return true;
        }


        /// <summary>
        /// 关闭与数据库的连接
        /// </summary>
        public void Close()
        {
            // An open transaction is rolled back first, so uncommitted work is discarded rather
            // than left pending on a closed connection.
            if (HasTran())
            {
                Rollback();
            }
            if (conn != null)
            {
                conn.Close();
                conn.Dispose();
            }
        }

        /// <summary>
        /// 执行方法
        /// </summary>
        /// <param name="sqltext">sql文本</param>
        /// <param name="parameters">参数</param>
        /// <returns></returns>
        public int Exec(string sqltext, DbParameter[] parameters)
        {
            //使用临时连接，事务进行处理
            int num = -1;
            try
            {
                if (conn != null)
                {
                    DbCommand command = CreateCommand(sqltext, parameters, tran);
                    num = command.ExecuteNonQuery();
                }
                else
                {
                    using (DbConnection connection = Factory.CreateConnection())
                    {

                        connection.ConnectionString = this.ConnectString;
                        connection.Open();
                        if (connection.State != ConnectionState.Open)
                        {
                            connection.Close();
                            return -1;
                        }
                        try
                        {
                            using (DbCommand command = CreateCommand(sqltext, parameters, tran))
                            {
                                // A transaction only works on the connection it was started on, so
                                // during a transaction the command is moved to tran.Connection.
                                if (isTran) command.Connection = tran.Connection;
                                else command.Connection = connection;
                                num = command.ExecuteNonQuery();
                            }
                        }
                        catch (Exception e)
                        {
                            connection.Close();
                            this.ErrorString = e.Message;
                            num = -1;
                        }
                    }
                }
            }
            catch (Exception exp)
            {
                this.ErrorString = exp.Message;
                num = -1;
            }
            return num;
        }

        #region 元数据信息
        /// <summary>
        /// 获取表的字段信息
        /// </summary>
        /// <param name="tableName"></param>
        /// <returns></returns>
        public List<FieldInfo> GetFieldInfo(string tableName)
        {
            DataTable dt = null;
            // A string containing "select", in any case, is run as a query, and any other string is
            // treated as a table name.
            if (Regex.IsMatch(tableName, @"select\b", RegexOptions.IgnoreCase))
                CreateReader(tableName, reader => // 读取表信息
                 {
                     dt = reader.GetSchemaTable();
                 });
            else
                CreateReader("select * from " + tableName + " where 1<>1", reader => // 读取表信息
                {
                    dt = reader.GetSchemaTable();
                });
            if (dt == null) return null;

            List<FieldInfo> lst = new List<FieldInfo>();

            // Each row of the schema table describes one column of the queried table.
            foreach (DataRow dr in dt.Rows)
            {
                lst.Add(new FieldInfo
                {
                    OldName = dr["ColumnName"].ToString(),
                    Name = dr["ColumnName"].ToString(),
                    Length = dr["ColumnSize"] as int? ?? -1,
                    IsNull = Equals(dr["AllowDBNull"], true),
                    Unique = Equals(dr["IsUnique"], true),
                    Type = dr["DataType"].ToString().ToLower().Replace("system.", "").Replace("datetime", "date").Replace("int32", "int")
                });
            }

            return lst;
        }

        #endregion






    }
}
