/*
 * Declares the database-access contract: connection settings and dialect, querying into Record
 * lists, typed entities or a DataTable, paging, single-row fetches, counts, inserts, updates,
 * deletes and saves, plus raw commands, stored procedures, transactions and schema checks. Generic
 * members require BaseEntity types with a parameterless constructor, so an implementation can
 * create the entities it returns. The file also declares the HandleData callback and two enums,
 * one tagging data requests and one tagging table-structure changes, which TableAction compares
 * with FieldInfo.ActionCode.
 */
using MySql.Data.MySqlClient;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.SQLite;
using System.Data.SqlClient;
using System.Reflection;
using MidaLia.bean;
using MidaLia.json;
using MidaLia.lang;
using MidaLia.web;
using MidaLia.data;

namespace MidaLia.dao
{
    /// <summary>
    /// dao访问接口
    /// </summary>
    public interface IDao
    {
        string MarkCode { get; set; }
        string ConnectString { get; set; }
        /// <summary>
        /// TableAction copies this value to choose dialect-specific column text and type names.
        /// </summary>
        DbDialectType Dialect { get; set; }
        string ErrorString { get; set; }
        DbConnection Connection { get; set; }
        void InitFromDefault();
        void InitFromDbinfo(DbInfo dbInfo);
        /// <summary>
        /// The query overloads differ in how the source is given: a table name with Cnd and Pager,
        /// raw SQL text, or only the entity type T with a Cnd.
        /// </summary>
        List<T> Query<T>(string tableName, Cnd cnd, Pager pager) where T : BaseEntity, new();
        List<Record> Query(string tableName, Cnd cnd, Pager pager);
        
        List<Record> Query(string sqltext);
        List<Record> Query(string sqltext,HandleData callback);
        List<Record> Query(string sqltext,bool serialize, HandleData callback);
        List<T> Query<T>(string sqltext) where T : BaseEntity, new();
        List<T> Query<T>(string sqltext, HandleData callback) where T : BaseEntity, new();
        List<T> Query<T>(Cnd cnd) where T : BaseEntity, new();
        List<T> Query<T>(string sqltext, Cnd cnd) where T : BaseEntity, new();
        //查询到数据表
        DataTable QueryToTable(string sqltext, HandleData callback);
        List<Record> Select(string tableName, Cnd cnd);
        List<T> Select<T>(Cnd cnd) where T : BaseEntity, new();
        List<Record> QueryByPage(string sqltext, Pager pager);
        List<Record> QueryByPage(string sqltext, Pager pager, HandleData handle);
        Record Fetch(string sqltext);
        Record Fetch(string tableName, string value);
        Record Fetch(string tableName, string key, string value);
        Record Fetch(string tableName, Cnd cnd);
        T Fetch<T>(Cnd cnd) where T : BaseEntity, new();
        T Fetch<T>(string id) where T : BaseEntity, new();
        T Fetch<T>(string value,string propName) where T : BaseEntity, new();
        int Count(string tableName, Cnd cnd);
        int Count(string tableName,string where);
        int Delete(string tableName, string wherestr);
        int Delete(string tableName,Cnd cnd);
        int Delete<T>(T bean) where T : BaseEntity, new();
        int Update(string tableName, Record record, Cnd cnd);
        int Update<T>(T bean) where T : BaseEntity, new();
        int Update(string tableName, Record record, string wherestr);
        int Insert(string tableName, Record record);
        int Insert<T>(T bean) where T : BaseEntity, new();
        int Save<T>(T bean) where T : BaseEntity, new();
        int Save<T>(string tableName, T bean) where T : BaseEntity, new();
        int Save(string tableName,Record record, string keyName, GenType gentype);
        int Save<T>(string tableName, T bean, string keyName, string genid) where T : BaseEntity, new();
        bool Create(Type type);
        string PagingSqlText(string sqltext, int getCount);
        Sqls CreateSqls();

        bool IsDefaultDataBase();
        bool HasTran();
        DbParameter CreateParameter(string key, object val);
        DbCommand CreateCommand(string sqltext,DbParameter[] parameter);
        DbCommand CreateCommand(string sqltext);
        DbCommand CreateCommand(string sqltext, DbParameter[] parameter,DbTransaction transaction);
        /// <summary>
        /// TableAction treats a negative return from Exec as a failed statement.
        /// </summary>
        int Exec(string sqltext);
        object Pro(string proName, params DbParameter[] parameters);
        bool BeginTran();
        void Rollback();
        void CommitTran();
        T GetValue<T>(string sqltext);
        int GetMaxId(string tableName, string columnName);
        string OnlySqltext(string sqltext, bool isAppend);
        string OnlySqltext(string sqltext);
        string OnlySqltext(string sqltext, DbDialectType type, bool isAppend);
        string PagingSqlText(string sqltext, Pager pager);
        string PagingSqlText(string sqltext, Pager pager, bool filterRN, DbDialectType type);
        /// <summary>
        /// CreateTable calls this before building any SQL and refuses to create a table reported as
        /// existing.
        /// </summary>
        bool Exists(string tableName);
        void Close();
        int Exec(string sqltext, DbParameter[] parameters);
        List<FieldInfo> GetFieldInfo(string tableName);
    }

    /// <summary>
    /// Callback that receives one Record and returns a bool; it is accepted by the Query,
    /// QueryByPage and QueryToTable overloads.
    /// </summary>
    public delegate bool HandleData(Record record);
    /// <summary>
    /// 执行数据请求的类型
    /// </summary>
    public enum SqlDataAction
    {
        /// <summary>
        /// 查询
        /// </summary>
        Query = 0, Insert = 1, Update = 2, Save = 3,
        /// <summary>
        /// The values are not sequential: Delete and Truncate are negative, and Create is 101.
        /// </summary>
        Truncate = -111, Delete = -1, Create = 101,
        /// <summary>
        /// 取得数据集
        /// </summary>
        GetData = 11,
        /// <summary>
        /// 取得bean
        /// </summary>
        GetBean = 10,
        /// <summary>
        /// 取得分页数据集
        /// </summary>
        GetPageData = 12,
        /// <summary>
        /// 查询获取数据集
        /// </summary>
        QueryData = 22,
        GetValue = 111,
        GetCount = 123
    }

    public enum SqlTableAction
    {
        /// <summary>
        /// CreateTable, AddColumns and ReName compare ActionCode with Create 0, Add 2 and Rename 4
        /// respectively.
        /// </summary>
        Create = 0, Alter = 1, Add = 2, Delete = 3, Rename = 4, Drop = -1
    }
}
