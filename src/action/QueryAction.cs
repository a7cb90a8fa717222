/*
 * Serves the query endpoints. Each one turns a table name and a parameter into a DaoHelp, applies
 * the requested columns and condition, runs the resulting SQL through a YFDao, and wraps the rows,
 * a single record or a scalar in an AjaxJSON or a PageResult. The paged variants first count rows
 * over a derived table built from the table, where and group clauses. They store that total on a
 * Pager before asking DaoHelp for dialect-specific paging SQL. When the DaoHelp defines "query"
 * relation actions, every row read is passed through SubActionQuery in the Query callback, which
 * runs each child CURD with values mapped from that row and writes the results back into it. A
 * KeepDaoPool holds the connections those child queries open, and it is closed once the outer
 * query has finished.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MidaLia.lang;
using MidaLia.data;
using MidaLia.dao;
using MidaLia.json;
using MidaLia.web;

namespace MidaLia.action
{
    /// <summary>
    /// 查询操作
    /// </summary>
    public class QueryAction
    {
        // <summary>
        // 查询分页
        // <desc>按分页返回查询的数据</desc>
        // </summary>
        // <param name="tableName">表名</param>
        // <param name="condition">查询条件</param>
        // <param name="param">表名参数策略 默认key主键</param>
        // <param name="columns">字段</param>
        // <param name="start">起始位置</param>
        // <param name="pageNumber">pageNumber</param>
        // <param name="psize">每页记录数</param>
        // <param name="recordCount">记录总条数</param>
        // <returns></returns>
        [UrlMapping(Url = "/query/pagedata")]
        public static AjaxJSON GetPageData(string tableName, string condition, string columns, string param, int start, int pageNumber, int psize, int recordCount)
        {
            // A page size of 0 falls back to 20 rows. Any other value, including a negative one,
            // is passed on unchanged.
            if (psize == 0) psize = 20;
            // A positive start equal to pageNumber is refused with 444 before any database work.
            // For example, start=3 with pageNumber=3 returns 444, while start=0 with pageNumber=0
            // continues with the pager's defaults.
            if (start == pageNumber && start > 0){//记录超过数查询
                return new AjaxJSON(444);
            }
            Pager pager = new Pager(psize);
            // Offset and page number are applied only when start and pageNumber differ. With
            // start=40 and pageNumber=2, SetOffset(40) runs first and SetPageNumber(2) runs after
            // it.
            if (start != pageNumber && start > 0) pager.SetOffset(start);
            if (start != pageNumber && pageNumber > 0) pager.SetPageNumber(pageNumber);
            // A blank table name returns the same 444 code as the start check, so the status alone
            // does not tell the two cases apart.
            if (Strings.isBlank(tableName))
            {
                return new AjaxJSON(444);
            }
            int bstype = 0;
            // The constructor reports the statement kind through bstype. Anything other than 1 is
            // refused before IsNull is checked.
            DaoHelp daoHelper = new DaoHelp(tableName, param, out bstype);
            if (bstype != 1){//只支持查询语句
                return new AjaxJSON(444);
            }

            if (daoHelper.IsNull()) {
                return new AjaxJSON(444);
            }
            // The connection is opened from the DaoHelp's Conn, and this method closes it itself
            // after the result is built.
            YFDao contextDao = new YFDao(daoHelper.Conn);
            daoHelper.MatchColumns(columns);
            daoHelper.SqlText(condition);

            //统计总条数
            if (recordCount == 0)
            {
                // recordCount acts as a cached total: 0 triggers this count query, a positive
                // value is stored as is, and a negative value leaves the pager's record count
                // unset. The count selects a constant per row and leaves out columns and ordering.
                string totalSql = "select count(0) from (select 1 from "+daoHelper.TableName+daoHelper.GetWhere()+daoHelper.GetGroup()+") bm";
                int total = contextDao.GetValue<int>(totalSql);
                pager.SetRecordCount(total);
            } else if (recordCount > 0)
            {
                pager.SetRecordCount(recordCount);
            }
            // The paging SQL is built only after the pager has its offset, page number and total
            // set, using the dialect of the open connection.
            string sqlstr = daoHelper.PagingSqlText(contextDao.Dialect, pager);
            // A null relation list means the rows are fetched plainly. Otherwise every row goes
            // through SubActionQuery as it is read, and all rows share one KeepDaoPool and one
            // daoHelps cache of DaoHelp objects keyed by child table name.
            List<Record> sublist = daoHelper.GetRelationAction("query");
            List<Record> records = null;
            if (sublist == null)
            {
                records = contextDao.Query(sqlstr);
            }
            else
            {
                Record daoHelps = new Record();
                KeepDaoPool keeps = new KeepDaoPool(contextDao);
                // The callback returns true for every row, whatever SubActionQuery did with it.
                records = contextDao.Query(sqlstr, (Record record) =>
                {
                    SubActionQuery(keeps, record, sublist, daoHelper, daoHelps);
                    return true;
                });
                // Child connections held by the pool are closed before contextDao, around which
                // the pool was built.
                keeps.AllClose();
            }

            // The response holds the row list under "records" and the pager, with its final offset
            // and total, under "pager".
            Record result = new Record
            {
                {"records", records },
                { "pager",pager }
            };
            contextDao.Close();
            return new AjaxJSON().SetData(result);
        }

        /// <summary>
        /// 查询列表
        /// </summary>
        /// <param name="dao"></param>
        /// <param name="daoHelper"></param>
        /// <param name="condition"></param>
        /// <param name="param"></param>
        /// <param name="columns"></param>
        /// <returns></returns>
        public static AjaxJSON GetData(YFDao dao, DaoHelp daoHelper, string condition, string param, string columns)
        {
            // Unlike the URL overloads, an empty DaoHelp yields null here rather than an error
            // response.
            if (daoHelper.IsNull())
            {
                return null;
            }
            daoHelper.MatchColumns(columns);
            daoHelper.SqlText(condition);
            List<Record> list = GetData(dao, daoHelper);
            return (new AjaxJSON()).SetData(list);
        }

        /// <summary>
        /// 查询结构数据
        /// </summary>
        /// <param name="tableName"></param>
        /// <param name="condition"></param>
        /// <param name="param"></param>
        /// <param name="columns"></param>
        /// <param name="rel"></param>
        /// <returns></returns>
        [UrlMapping(Url = "/query/data")]
        public static AjaxJSON GetData(string tableName, string condition, string columns, string param, string rel)
        {
            // A fresh dao is opened before validation and handed to DaoHelp. A blank table name
            // returns 404, and a DaoHelp that IsNull reports returns 500.
            YFDao dao = DaoSeesion.NewDao();
            if (Strings.isBlank(tableName))
            {
                return new AjaxJSON(404, "数据接口不存在").SetRel(rel);
            }
            DaoHelp daoHelper = new DaoHelp(dao, tableName, param);
            if (daoHelper.IsNull())
            {
                return new AjaxJSON(500, "模版解析错误").SetRel(rel);
            }
            daoHelper.MatchColumns(columns);
            daoHelper.SqlText(condition);
            List<Record> list = GetData(dao, daoHelper);
            // A null list with a non-empty ErrorString on dao is reported as 500 carrying that
            // error text. A null list without error text still goes out as a success with null
            // data.
            if (list == null && Strings.HasValue(dao.ErrorString))
            {
                dao.Close();
                return (new AjaxJSON(500, dao.ErrorString)).SetData(list).SetDataName(tableName).SetRel(rel);
            }
            dao.Close();
            return (new AjaxJSON()).SetData(list).SetDataName(tableName).SetRel(rel);
        }

        /// <summary>
        /// 查询列表
        /// </summary>
        /// <param name="tableName"></param>
        /// <param name="condition"></param>
        /// <param name="columns"></param>
        /// <param name="param"></param>
        /// <returns></returns>
        public static List<Record> GetData(string tableName, string condition, string columns, string param)
        {
            // Returns a bare null, with no response wrapper, for a blank name, a non-query
            // statement kind or an empty DaoHelp. The session dao only seeds the KeepDaoPool
            // inside the two-argument overload.
            YFDao dao = DaoSeesion.GetDao();
            if (Strings.isBlank(tableName)) return null;
            int bstype = 0;
            DaoHelp daoHelper = new DaoHelp(tableName, param, out bstype);
            if (bstype != 1) return null;
            if (daoHelper.IsNull())
            {
                return null;
            }
            daoHelper.MatchColumns(columns);
            daoHelper.SqlText(condition);
            return GetData(dao, daoHelper);
        }

        /// <summary>
        /// 查询列表
        /// <param name="daoHelper"></param>
        /// <returns></returns>
        public static List<Record> GetData(KeepDaoPool keepDaoPool, DaoHelp daoHelper)
        {
            // The post-increment takes the pool's current sequence and advances it, so any call
            // made on the same pool while this one runs receives a larger number.
            int sequence = keepDaoPool.Sequence++;
            // A connection the pool already holds for this Conn is reused. Otherwise a new YFDao
            // is opened and registered with Put so the pool can close it later.
            YFDao dao = keepDaoPool.GetDao(daoHelper.Conn);
            if (dao == null)
                keepDaoPool.Put(dao = new YFDao(daoHelper.Conn));
            string sqlText = daoHelper.SqlText();
            List<Record> sublist = daoHelper.GetRelationAction("query");
            if (sublist == null)
            {
                List<Record> d = dao.Query(sqlText);
                // Only the daos of this call close; the parent's stay open for its rows.
                keepDaoPool.AllCloseBySequence(sequence);
                return d;
            }
            Record daoHelps = new Record();
            // Every row is enriched by SubActionQuery while it is read, using the caller's pool
            // rather than a new one, so child connections join the same sequence range.
            List<Record> list = dao.Query(sqlText, (Record record) =>
            {
                SubActionQuery(keepDaoPool, record, sublist, daoHelper, daoHelps);
                return true;
            });
            keepDaoPool.AllCloseBySequence(sequence);
            return list;
        }

        /// <summary>
        /// Follows the same flow as the pool overload, but builds its own KeepDaoPool around
        /// contextDao and releases it with AllClose instead of closing by sequence.
        /// </summary>
        public static List<Record> GetData(YFDao contextDao, DaoHelp daoHelper)
        {
            KeepDaoPool keepDaoPool = new KeepDaoPool(contextDao);
            YFDao dao = keepDaoPool.GetDao(daoHelper.Conn);
            if (dao == null)
                keepDaoPool.Put(dao = new YFDao(daoHelper.Conn));
            string sqlText = daoHelper.SqlText();
            List<Record> sublist = daoHelper.GetRelationAction("query");
            if (sublist == null)
            {
                List<Record> d = dao.Query(sqlText);
                keepDaoPool.AllClose();
                return d;
            }
            Record daoHelps = new Record();
            List<Record> list = dao.Query(sqlText, (Record record) =>
            {
                SubActionQuery(keepDaoPool, record, sublist, daoHelper, daoHelps);
                return true;
            });
            keepDaoPool.AllClose();
            return list;
        }

        /// <summary>
        /// 查询分页组件 可以直接返回分页组件所要求的数据JSON格式
        /// </summary>
        /// <param name="daoHelper"></param>
        /// <param name="condition"></param>
        /// <param name="psize"></param>
        /// <param name="param"></param>
        /// <returns></returns>
        public static PageResult QueryData(DaoHelp daoHelper, string condition, int psize, string param)
        {
            // An empty DaoHelp returns a PageResult with StatusCode 404 and no rows, before any
            // connection is opened.
            if (daoHelper.IsNull())
            {
                return new PageResult() {StatusCode=404 };
            }
            YFDao dao = new YFDao(daoHelper.Conn);
            Record cnd = null;
            // The default is page 1 with psize rows. This pager is replaced when the condition
            // carries its own.
            Pager pager = new Pager(1, psize);
            /**
             * 根据QueryView组件传入的Condition条件分页
             **/ 
            if (!string.IsNullOrEmpty(condition))
            {
                // condition is JSON for a Record. columnString picks the columns, columnType
                // defaults to "fieldname" when absent, forms is serialised back to JSON and fed to
                // SqlText, and pager restores the client's paging state.
                cnd = Json.fromJson<Record>(condition);
                string columnString = cnd.GetString("columnString",true);
                if (Strings.HasValue(columnString)){
                    if (cnd.Get("columnType") == null) cnd.Put("columnType", "fieldname");
                    daoHelper.MatchColumns(columnString, (string)cnd.Get("columnType"));
                }
                if(cnd.Get("forms")!=null)
                {
                    string forms = Json.toJson(cnd.Get("forms"));
                    daoHelper.SqlText(forms);
                }
                if (cnd.Get("pager") != null)
                {
                    // The pager entry must deserialise as a Dictionary<string, object>, otherwise
                    // this cast throws.
                    Dictionary<string, object> pagerDic = (Dictionary<string, object>)cnd.Get("pager");
                    pager = Core.ToClass<Pager>(pagerDic);
                    // After Reset, the total is recounted only when the client's page size differs
                    // from psize. With the same size no count query runs, and cnd keeps the pager
                    // entry it received.
                    pager.Reset();
                    if (pager.GetPageSize() != psize)
                    {
                        pager.pageSize = psize;
                        string totalSql = "select count(0) from (select 1 from "+daoHelper.TableName+daoHelper.GetWhere()+daoHelper.GetGroup()+") bm";
                        int total = dao.GetValue<int>(totalSql);
                        pager.SetRecordCount(total);
                        cnd.Put("pager", pager);
                    }
                }
                else
                {
                    // With no client pager, page 1 of psize rows is used and the total is counted
                    // fresh.
                    string totalSql = "select count(*) from (select * from "+daoHelper.TableName+daoHelper.GetWhere()+daoHelper.GetGroup()+") bm";
                    int total = dao.GetValue<int>(totalSql);
                    pager.SetRecordCount(total);
                    cnd.Put("pager", pager);
                }
            }
            else
            {
                cnd = new Record();
                // Counted over a sub-query, so a GROUP BY counts its groups.
                string totalSql = "select count(*) from (select * from " + daoHelper.TableName + daoHelper.GetWhere() + daoHelper.GetGroup() + ") bm";
                int total = dao.GetValue<int>(totalSql);
                pager.SetRecordCount(total);
                cnd.Put("pager", pager);
            }
            /**
             * 返回QueryView分页JSON数据
             **/ 
            PageResult result = new PageResult();
            // The relation handling matches GetPageData: plain Query when there are no "query"
            // actions, otherwise per-row SubActionQuery with a shared pool closed afterwards.
            string pagesqlstr = daoHelper.PagingSqlText(dao.Dialect, pager);
            List<Record> sublist = daoHelper.GetRelationAction("query");
            List<Record> list = null;
            if (sublist == null)
            {
                list = dao.Query(pagesqlstr);
            }
            else
            {
                Record daoHelps = new Record();
                KeepDaoPool keeps = new KeepDaoPool(dao);
                list = dao.Query(pagesqlstr, (Record record) =>
                {
                    // The returned cache is assigned back. SubActionQuery returns the same
                    // instance it received when that instance is not null, so the cache stays
                    // shared across rows.
                    daoHelps = SubActionQuery(keeps, record, sublist, daoHelper, daoHelps);
                    return true;
                });
                keeps.AllClose();
            }

			// Besides the rows and the possibly updated condition, the result carries the
			// DaoHelp's full and list column sets and its query form.
			result.records = list;
            result.condition = cnd;
            result.fullcolumns = daoHelper.GetAllQueryColumns();
            result.columns = daoHelper.GetListColumns();
            result.queryform = daoHelper.GetQueryForm();
            dao.Close();
            return result;
        }

        /** <summary>
        * 分页查询
        * <desc>查询时根据组件请求参数分页</desc>
        *@param tableName 表名
        *@param condition 条件
        *@param psize 分页大小
        *@param param 表名参数
        *</summary>
        */
        [UrlMapping(Url = "/query/querydata")]
        public static AjaxJSON QueryData(string tableName, string condition, int psize, string param)
        {
            // The default size of 20 is applied before the DaoHelp overload is called, because
            // that overload builds its Pager from psize as given.
            if (psize == 0) psize = 20;
            if (Strings.isBlank(tableName))
            {
                return new AjaxJSON(404, "数据接口不存在");
            }
            int bstype = 0;
            DaoHelp daoHelper = new DaoHelp(tableName, param, out bstype);
            if (bstype != 1){//只支持查询语句
                return new AjaxJSON(500, "数据接口不匹配");
            }
            // The PageResult is wrapped in a success response even when it carries StatusCode 404
            // for an empty DaoHelp.
            PageResult pageResult = QueryData(daoHelper, condition, psize, param);
            return new AjaxJSON().SetData(pageResult);
        }

 
        /// <summary>
        /// 查询对象  固定数据表接口定义
        /// </summary>
        /// <param name="tableName"></param>
        /// <param name="columns"></param>
        /// <param name="condition"></param>
        /// <param name="param"></param>
        /// <param name="rel"></param>
        /// <returns></returns>
        [UrlMapping(Url = "/query/bean")]
        public static AjaxJSON GetBean(string tableName, string columns, string condition, string param, string rel)
        {
            // Validation mirrors the list endpoints, except that columns are matched only when
            // given and otherwise stay as the DaoHelp was constructed.
            YFDao dao = DaoSeesion.GetDao();
            if (Strings.isBlank(tableName))
                return new AjaxJSON().SetStatusCode(500).SetRel(rel).SetMessage("查询条件不足");

            int bstype = 0;
            DaoHelp daoHelper = new DaoHelp(tableName, param, out bstype);
            if (bstype != 1)
            {
                return new AjaxJSON(500, "模版解析错误");
            }
            if (daoHelper.IsNull())
                return new AjaxJSON().SetStatusCode(500).SetRel(rel).SetMessage("查询条件不足");

            if(!Strings.isBlank(columns)) daoHelper.MatchColumns(columns);
            daoHelper.SqlText(condition);
            return GetBean(dao, daoHelper).SetRel(rel);
        }

        /// <summary>
        /// 根据固定数据接口定义查询对象
        /// </summary>
        /// <param name="dao">数据库连接对象</param>
        /// <param name="daoHelper"></param>
        /// <returns></returns>
        public static AjaxJSON GetBean(YFDao dao, DaoHelp daoHelper)
        {
            if (dao == null) dao = DaoSeesion.GetDao();
            // The statement is assembled from the DaoHelp's column, table, where, group and order
            // parts with no paging, and Fetch's null result is treated as "record not found".
            string SQL = "select " + daoHelper.GetColumn() + " from " + daoHelper.GetTableName() + daoHelper.GetWhere() + daoHelper.GetGroup() + daoHelper.GetOrder();
            // The statement runs on a YFDao opened for the DaoHelp's Conn, and every return path
            // below closes it.
            dao = new YFDao(daoHelper.Conn);
            Record one = dao.Fetch(SQL);
            if (one == null)
            {
                dao.Close();
                return new AjaxJSON().SetStatusCode(404).SetMessage("数据记录不存在");
            }
            string column = daoHelper.GetColumn();
            // A column text without a comma counts as a single column and returns one.Get(0)
            // instead of the record. For example, "name" yields only that value, while "id,name"
            // falls through to the full record with its relations.
            if (!String.IsNullOrEmpty(column) && !column.Contains(","))
            {
                dao.Close();
                return (new AjaxJSON()).SetData(one.Get(0));
            }
            // The "query" and then the "entity" relation lists are applied to the one record,
            // sharing one pool. Passing null as the cache makes each call build its own DaoHelp
            // cache.
            List<Record> sublist = daoHelper.GetRelationAction("query");
            KeepDaoPool keeps = new KeepDaoPool(dao);
            if (sublist != null) SubActionQuery(keeps, one, sublist, daoHelper, null);
            sublist = daoHelper.GetRelationAction("entity");
            if (sublist != null) SubActionQuery(keeps, one, sublist, daoHelper, null);
            keeps.AllClose();
            dao.Close();
            return (new AjaxJSON()).SetData(one);
        }

        /// <summary>
        /// 查询某列值  固定数据表接口定义
        /// </summary>
        /// <param name="tableName"></param>
        /// <param name="columns"></param>
        /// <param name="condition"></param>
        /// <param name="param"></param>
        /// <param name="rel"></param>
        /// <returns></returns>
        [UrlMapping(Url = "/query/value")]
        public static AjaxJSON GetValue(string tableName, string columns, string condition, string param, string rel)
        {
            // The raw condition text is wrapped in a Cnd and the scalar is read as object, so the
            // JSON carries whatever type GetValue produces.
            object obj = GetValue<object>(tableName, columns, new Cnd(condition), param);
            return (new AjaxJSON()).SetData(obj).SetRel(rel);
        }

        /// <summary>
        /// 查询某列值 固定数据表接口定义
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="tableName"></param>
        /// <param name="column"></param>
        /// <param name="cnd"></param>
        /// <param name="param"></param>
        /// <returns></returns>
        public static T GetValue<T>(string tableName, string column, Cnd cnd, string param)
        {
            // A session dao is opened first so DaoHelp can be built. When the DaoHelp names a
            // Conn, that dao is closed and replaced with one for the Conn; otherwise the query
            // runs on the session dao.
            YFDao dao = DaoSeesion.NewDao();
            DaoHelp daoHelper = new DaoHelp(dao, tableName, param);
            daoHelper.MatchColumns(column);
            daoHelper.SqlText(cnd);
            string SQL = "select " + daoHelper.GetColumn() + " from " + daoHelper.GetTableName()+ daoHelper.GetWhere() + daoHelper.GetGroup() + daoHelper.GetOrder();
            if (Strings.HasValue(daoHelper.Conn))
            {
                dao.Close();
                dao = new YFDao(daoHelper.Conn);
            }
            T value = dao.GetValue<T>(SQL);
            dao.Close();
            return value;
        }

        /// <summary>
        /// 执行关联查询操作
        /// <desc>一次性解决N对N关联查询</desc>
        /// <param name="keepDaoPool">数据库连接管理</param>
        /// <param name="record">查询结果数据</param>
        /// <param name="actionList">子查询定义</param>
        /// <param name="parentDaoHelp">父SQL条件</param>
        /// <returns></returns>
        public static Record SubActionQuery(KeepDaoPool keepDaoPool, Record record, List<Record> actionList, DaoHelp parentDaoHelp, Record daoHelps)
        {
            // A null action list returns the cache untouched, which may be null. A null cache or
            // null record is replaced by an empty one so later Get and Put calls work, though a
            // replaced record never reaches the caller.
            if(actionList == null) return daoHelps;
            if (daoHelps == null) daoHelps = new Record();
            if (record == null) record = new Record();
            foreach (Record dc in actionList)
            {
                DaoHelp subDaoHelp = null;
                // Each definition becomes a CURD, and entries that do not convert are skipped. A
                // child without its own Conn inherits the parent's Conn.
                CURD curd = Core.ToClass<CURD>(dc);
                if (curd == null) continue;
                if (curd.Conn == null && parentDaoHelp.Conn != null) curd.Conn = parentDaoHelp.Conn;
                // Condition, SqlText, Param, Bean and TableName are each mapped against the
                // current row, so a child's filters and even its table can depend on parent
                // values. Mapping happens before the cache lookup, so rows that map to different
                // table names get separate DaoHelp entries.
                if (Strings.HasValue(curd.Condition)) curd.Condition = Strings.Mapping<object>(curd.Condition, record);
                if (Strings.HasValue(curd.SqlText)) curd.SqlText = Strings.Mapping<object>(curd.SqlText, record);
                if (Strings.HasValue(curd.Param)) curd.Param = Strings.Mapping<object>(curd.Param, record);
                if (Strings.HasValue(curd.Bean)) curd.Bean = Strings.Mapping<object>(curd.Bean,record);
                if (Strings.HasValue(curd.TableName)) curd.TableName = Strings.Mapping<object>(curd.TableName, record);
                if (Strings.HasValue(curd.TableName)) 
                {
                    // DaoHelp objects are cached by mapped table name and reused for later rows.
                    // Without a table name, subDaoHelp stays null and Execute receives null.
                    subDaoHelp = (DaoHelp)daoHelps.Get(curd.TableName);
                    if (subDaoHelp == null){
                        subDaoHelp = new DaoHelp(curd.TableName);
                        daoHelps.Put(curd.TableName, subDaoHelp);
                    }
                }

                object val = curd.Execute(keepDaoPool, subDaoHelp);
                // fieldname decides where the result lands. For Query and GetBean, a blank name
                // merges the returned Record into the row and otherwise stores the value under
                // fieldname. GetData, GetValue and GetCount results are stored only when fieldname
                // is set and are dropped otherwise. Any other Option leaves the row unchanged.
                string fieldname = dc.GetString("fieldname", true);
                if (curd.Option == (int)SqlDataAction.Query || curd.Option == (int)SqlDataAction.GetBean)
                {
                    if (Strings.IsBlank(fieldname)) record.Merge((Record)val);
                    else record.Put(fieldname, val);
                }
                else if (curd.Option == (int)SqlDataAction.GetData){
                    if (Strings.HasValue(fieldname))
                    {
                        record.Put(fieldname, val);
                    }
                }
                else if (curd.Option == (int)SqlDataAction.GetValue || curd.Option == (int)SqlDataAction.GetCount)
                {
                    if (Strings.HasValue(fieldname))
                    {
                        record.Put(fieldname, val);
                    }
                }
            }
            // The same cache is returned so the caller can pass it along with the next row.
            return daoHelps;
        }

    }
}
