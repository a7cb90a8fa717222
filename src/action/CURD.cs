/*
 * Runs one database action described by its properties: either raw SQL in SqlText, or a statement
 * built from TableName, Param and Condition, with Option choosing read, count, value or write. The
 * public Execute overloads get a YFDao for Conn from a KeepDaoPool. When the pool has none for
 * Conn, they create a YFDao and register it as closable and transaction-managing. The private
 * Execute tries SqlText first and uses the table path only when SqlText has no value. The
 * parameterless Execute stores any pool it creates in KeepPool and calls AllClose on it
 * afterwards.
 */
using System;
using Oracle.ManagedDataAccess.Client;
using MySql.Data.MySqlClient;
using Microsoft.Practices.EnterpriseLibrary.Data;
using System.Data.SqlClient;
using MidaLia.dao;
using MidaLia.lang;

namespace MidaLia.action {

    public class
           CURD {

        public string TableName { get; set; }
        public string Condition { get; set; }
        /// <summary>
        /// Holds a SqlDataAction value as an int, written by SetAction; an Option found in
        /// SqlBasicDic.NoQueryActions is run as a write rather than a read.
        /// </summary>
        public int Option { get; set; } = 0;
        public int Psize { get; set; }
        public string Param { get; set; }
        public string Rel { get; set; }
        public string Columns { get; set; }

        public string Bean { get; set; }
        public string SqlText { get; set; }
        /// <summary>
        /// Only the two-argument Execute reads this: when it is non-null, that value is returned
        /// and the database is not touched.
        /// </summary>
        public object Result { get; set; }
        public KeepDaoPool KeepPool { get; set; } = null;
        public string Conn { get; set; }
        public CURD() {
        }
        public CURD(string tableName, string bean, int option, string condition, string rel) {
            this.TableName = tableName;
            this.Bean = bean;
            this.Option = option;
            this.Condition = condition;
            this.Rel = rel;
        }
        public void SetAction(SqlDataAction sa) {
            this.Option = (int)sa;
        }
        public void SetCondition(Cnd cnd) {
            this.Condition = cnd.ToString();
        }
        public object Execute() {
            var re = Execute((KeepDaoPool)null);
            KeepPool?.AllClose();
            return re;
        }

        public object Execute(KeepDaoPool keepDaoPool) {
            if (keepDaoPool == null) keepDaoPool = KeepPool;
            // With no pool argument and no KeepPool, a new pool is created and kept in KeepPool,
            // so later calls on this instance reuse it.
            if (keepDaoPool == null) keepDaoPool = KeepPool = new KeepDaoPool(new YFDao(Conn));
            YFDao dao = keepDaoPool.GetDao(Conn);
            if (dao == null) {
                dao = new YFDao(Conn);
                keepDaoPool.Put(new KeepDao() { Dao = dao, IsAllowClose = true, IsManageTran = true });
            }
            return Execute(ref dao, null);
        }


        public object Execute(KeepDaoPool keepDaoPool, DaoHelp daoHelp) {
            // Unlike the one-argument overload, a null pool is not replaced here; the call just
            // answers null.
            if (keepDaoPool == null) return null;
            if (Result != null) return Result;
            YFDao dao = keepDaoPool.GetDao(Conn);
            if(dao==null) {
                dao = new YFDao(Conn);
                keepDaoPool.Put(new KeepDao() {Dao=dao,IsAllowClose=true, IsManageTran = true });
            }
            return Execute(ref dao,daoHelp);
        }
        private object Execute(ref YFDao dao,  DaoHelp daoHelp) {
            object re = null;
            if(Strings.HasValue(SqlText)) {
                // These actions run as a statement and return the affected-row count from Exec
                // instead of rows.
                if (SqlBasicDic.NoQueryActions.Contains(Option)) {
                    int ec =dao.Exec(SqlText);
                    dao.Close();
                    return ec;
                }
                switch (Option) {
                    case (int)SqlDataAction.GetBean: re = dao.Fetch(SqlText); break;
                    case (int)SqlDataAction.Query: re = dao.Fetch(SqlText); break;
                    case (int)SqlDataAction.GetData: re = dao.Query(SqlText); break;
                    case (int)SqlDataAction.GetValue: re = dao.GetValue<string>(SqlText); break;
                    // Other options read the rows; a read that finds nothing answers null.
                    default: re = dao.Query(SqlText); break;
                }
                dao.Close();
                return re;
            }
            // The table path needs a table name; without one, nothing runs and the answer is null.
            if(Strings.IsBlank(TableName)) return null;
            if (daoHelp == null)
            {
                daoHelp = new DaoHelp(dao, TableName, Param);
            } else
            {
                // A DaoHelp passed in is reused and only has its parameters reset from Param.
                daoHelp.ResetParam(Param);
            }
            if (daoHelp.IsNull()) return null;
            daoHelp.ClearSqlText();
            daoHelp.SqlText(Condition);

            switch(Option) {
                case (int)SqlDataAction.GetBean: re=dao.Fetch(daoHelp.SqlText());break;
                case (int)SqlDataAction.Query: re=dao.Fetch(daoHelp.SqlText());break;
                case (int)SqlDataAction.GetData: re=dao.Query(daoHelp.SqlText());break;
                case (int)SqlDataAction.GetValue: re=dao.GetValue<string>(daoHelp.SqlText());break;
                // GetCount calls Count with the table name and the WHERE part, not with the built
                // SQL text.
                case (int)SqlDataAction.GetCount: re=dao.Count(daoHelp.TableName, daoHelp.GetWhere()); break;
            }
            // A non-null result from the switch is returned. Otherwise an Option in NoQueryActions
            // goes to SaveAction.SaveBean with the DaoHelp and Bean, and any other Option gives
            // null.
            if(re!=null) return re;
            if(SqlBasicDic.NoQueryActions.Contains(Option)) {
               return SaveAction.SaveBean(daoHelp, (object)Bean, Option);
            }
            return null;
        }
    }
}
