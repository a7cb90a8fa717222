/*
 * Saves records through a pool of DAO connections that lets nested operations share one
 * transaction. The main SaveBean overload takes a pool, a table helper, a record, an operation
 * code and a condition. It resolves Save into Insert or Update, then runs check actions, before
 * actions, the SQL write and after actions in that order. On success it calls Finish and
 * TryAllCommit, and on any failure it calls AllRollBack. The other SaveBean overloads build the
 * pool, the helper or the validated record, call that method, and then close or commit the pool.
 * HandAction runs the configured relation actions for each affected row, either as raw SQL or as
 * nested SaveBean calls on the same pool. SaveBeans runs a JSON object or array of operations
 * under one pool and commits only when all of them return status 200.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using MidaLia.bean;
using MidaLia.dao;
using MidaLia.data;
using MidaLia.json;
using MidaLia.lang;
using MidaLia.web;

namespace MidaLia.action
{
    /// <summary>
    /// 操作保存
    /// </summary>
    public class SaveAction
    {
        /// <summary>
        /// 保存数据
        /// </summary>
        public static AjaxJSON SaveBean(KeepDaoPool keepDaoPool, DaoHelp daoHelper, Record saveEntity, int option, string condition, string rel)
        {
            // A null pool returns status 201 with no message, before any connection is opened.
            if (keepDaoPool == null) return new AjaxJSON(201);
            if (daoHelper == null || daoHelper.IsNull()) return new AjaxJSON(404, "模版未找到");
            //操作的DAO对接数据库
            YFDao useDao = null;
            // The DAO already held by the pool for this helper's connection is reused, so calls
            // nested through HandAction run on the same connection and transaction. Otherwise a
            // new DAO is opened, its transaction begun, and it is registered with IsAllowClose and
            // IsManageTran both set to true.
            KeepDao useKeepDaoItem = keepDaoPool.Get(daoHelper.Conn);
            if (useKeepDaoItem == null)
            {
                useDao = new YFDao(daoHelper.Conn);
                useDao.BeginTran();
                useKeepDaoItem = new KeepDao()
                {
                    IsAllowClose = true,
                    IsManageTran = true,
                    Dao = useDao
                };
                keepDaoPool.Put(useKeepDaoItem);
            }
            else
            {
                useDao = useKeepDaoItem.Dao;
            }
            //保证一定在操作中
            useKeepDaoItem.Take();
            // Setting this item active is what HandAction reads back through GetActive, so
            // relation SQL without its own connection runs on this DAO.
            keepDaoPool.SetActive(useKeepDaoItem);
            try
            {
                //获取当前操作的数据记录列表
                List<Record> rs = null; int exeRst = 0;
                // A null or empty record is rejected for every option except -1. The rollback
                // covers every DAO in the pool, not only this one.
                if ((saveEntity == null || saveEntity.Count < 1) && option != -1)
                {
                    keepDaoPool.AllRollBack();
                    return new AjaxJSON(404, "保存数据不存在");
                }

                //返回数据实体
                AjaxJSON result = new AjaxJSON(200, "新增保存成功").SetRel(rel);

                // Save becomes Insert when the condition matches no rows and Update when it
                // matches one or more. For example, a condition matching 3 existing rows turns
                // Save into Update.
                if (option == (int)SqlDataAction.Save)
                {
                    int rst = useDao.Count(daoHelper.GetTableName(), Cnd.Where(condition, daoHelper));
                    option = rst < 1 ? (int)SqlDataAction.Insert : (int)SqlDataAction.Update;
                }

                #region "处理插入操作"
                // Insert path, in order: unique checks, insertcheck, insertbefore, the insert,
                // insertafter, commit, then a re-read.
                if (option == (int)SqlDataAction.Insert)
                {
                    //唯一字段检查
                    List<String> uniqueFields = daoHelper.HasUniqueFields();
                    // Each unique field must have a non-blank value in the record. No existing row
                    // within the helper's own where clause may already hold that value. The first
                    // field that fails rolls back the whole pool.
                    if (uniqueFields.Count > 0)
                    {
                        foreach (string uniqueField in uniqueFields)
                        {
                            //必填项为空
                            if (Strings.IsBlank(Core.HaveKey(saveEntity, uniqueField)))
                            {
                                keepDaoPool.AllRollBack();
                                return result.SetStatusCode(500).SetMessage("新增数据不存在必填项");
                            }

                            //必填项重复
                            Cnd exCnd = new Cnd(daoHelper.GetWhere());
                            exCnd.Put(uniqueField, "=", saveEntity.GetString(uniqueField));
                            int exRst = useDao.Count(daoHelper.GetTableName(), exCnd);
                            if (exRst <= 0) continue;
                            keepDaoPool.AllRollBack();
                            return result.SetStatusCode(500).SetMessage("新增数据出现重复");
                        }
                    }

                    //设置操作的行实体
                    rs = new List<Record>();
                    rs.Add(saveEntity);

                    #region "一致性检查"
                    //判定是否|拥有检查的模式--插入
                    List<Record> checkActions = daoHelper.GetRelationAction("insertcheck");
                    // Check mode (true) fails when the check query finds any row. That failure
                    // returns status 405.
                    if (checkActions != null && !HandAction(keepDaoPool, checkActions, rs, null, true).IsSuccess())
                    {
                        keepDaoPool.AllRollBack();
                        return result.SetStatusCode(405).SetMessage("删除未通过检查");
                    }
                    #endregion

                    #region "动作前置"
                    //判定是否拥有关联操作--插入前
                    List<Record> beforeActions = daoHelper.GetRelationAction("insertbefore");
                    if (beforeActions != null && !HandAction(keepDaoPool, beforeActions, rs, null).IsSuccess())
                    {
                        keepDaoPool.AllRollBack();
                        return result.SetStatusCode(500).SetMessage("新增操作失败");
                    }
                    #endregion

                    //判定当前执行值--插入数据
                    exeRst = useDao.Insert(daoHelper.GetTableName(), saveEntity);
                    if (exeRst < 0)
                    {
                        keepDaoPool.AllRollBack();
                        return result.SetStatusCode(500).SetMessage("新增操作失败");
                    }

                    #region "动作后置"
                    //判定是否拥有关联操作--插入后
                    List<Record> afterActions = daoHelper.GetRelationAction("insertafter");
                    if (afterActions != null && !HandAction(keepDaoPool, afterActions, rs, null).IsSuccess())
                    {
                        keepDaoPool.AllRollBack();
                        return result.SetStatusCode(500).SetMessage("更新操作失败");
                    }
                    #endregion

                    // Finish must come before TryAllCommit, matching the Take above.
                    useKeepDaoItem.Finish();
                    keepDaoPool.TryAllCommit();
                    //重新读取一遍
                    if (saveEntity.ContainsKey("id"))
                    {
                        Record fetchBean = useDao.Fetch(daoHelper.GetTableName(), saveEntity.GetString("id"));
                        return result.SetDataName(daoHelper.GetTableName()).SetData(fetchBean);
                    }
                    else
                        return result.SetDataName(daoHelper.GetTableName()).SetData(saveEntity);
                }
                #endregion

                #region "处理修改操作"
                // Update and Delete share the condition resolution. When the helper has no
                // condition of its own, the trimmed request condition must be non-blank and must
                // still give a non-blank Cnd, or the call is refused.
                if (option == (int)SqlDataAction.Update || option == (int)SqlDataAction.Delete)
                {
                    if (daoHelper.Condition == null || Strings.IsBlank(daoHelper.Condition.ToString()))
                    {
                        if (Strings.HasValue(condition)) condition = condition.Trim();
                        if (Strings.IsBlank(condition) || Strings.IsBlank(new Cnd(condition).ToString()))
                        {
                            keepDaoPool.AllRollBack();
                            return AjaxJSON.CreateAjaxJson(500, "没有更新修改条件").SetRel(rel);
                        }
                    }
                    //设置字符模版
                    daoHelper.SqlText(condition);
                    if (Strings.IsBlank(daoHelper.GetWhere()))
                    {
                        keepDaoPool.AllRollBack();
                        return AjaxJSON.CreateAjaxJson(500, "对不起，您的更新条件不合法").SetRel(rel);
                    }

                    // The matching rows are read before any change. They feed the unique checks,
                    // the relation actions and the response.
                    rs = useDao.Query(daoHelper.SqlText());
                }

                //修改结果为空
                if ((rs == null || rs.Count == 0))
                {
                    useKeepDaoItem.Finish();
                    keepDaoPool.TryAllCommit();
                    return result.SetStatusCode(200).SetMessage("操作的数据记录不存在");
                }


                // Update path, in order: unique checks, updatecheck, updatebefore, the update,
                // updateafter, commit.
                if (option == (int)SqlDataAction.Update)
                {
                    /* 修改数据为主键的情况，必须是当个数据版才能进行操作 */
                    List<string> updateUniqueFields = daoHelper.HasUniqueFields(saveEntity);
                    if (updateUniqueFields.Count > 0 && rs.Count > 1)
                    {
                        keepDaoPool.AllRollBack();
                        return result.SetStatusCode(500).SetMessage("修改操作中含有重复检查，不能进行批量修改");
                    }

                    #region "必要性判定"
                    if (updateUniqueFields.Count > 0)
                    {
                        // The key column is the first field whose gen setting is uuid, id or
                        // autonum. The first matched row must have a non-empty value in it, so the
                        // duplicate check can exclude that row.
                        List<string> idnums = daoHelper.GetFields("gen", new object[] { "uuid", "id", "autonum" });
                        //条件检查
                        if (idnums.Count < 1 || string.IsNullOrEmpty(rs[0].GetString(idnums[0])))
                        {
                            keepDaoPool.AllRollBack();
                            return result.SetStatusCode(500).SetMessage("重复检查操作中，不存在主键,或者主键值为空");
                        }
                        foreach (string uniqueField in updateUniqueFields)
                        {
                            // Counts other rows that already hold the new unique value. For
                            // example, with field code, new value A01, key id and row id 7, the
                            // condition is code='A01' and id <> '7'. Single quotes in both values
                            // are doubled.
                            string literalCondition = uniqueField + "='" + (saveEntity?.GetString(uniqueField))?.Replace("'", "''") + "' and " + idnums[0] + " <> '" + rs[0].GetString(idnums[0]).Replace("'", "''") + "'";
                            int exRst = useDao.Count(daoHelper.GetTableName(), literalCondition);
                            if (exRst <= 0) continue;
                            useKeepDaoItem.Finish();
                            return result.SetStatusCode(500).SetMessage("对不起,修改操作中出现数据重复");
                        }
                    }
                    #endregion

                    #region "一致性检查"
                    //判定是否|拥有检查的模式 ---修改
                    List<Record> checkActions = daoHelper.GetRelationAction("updatecheck");
                    if (checkActions != null && !HandAction(keepDaoPool, checkActions, rs, null, true).IsSuccess())
                    {
                        keepDaoPool.AllRollBack();
                        return result.SetStatusCode(405).SetMessage("删除未通过检查");
                    }
                    #endregion

                    #region "动作置前"
                    //判定是否拥有关联操作--修改前
                    List<Record> beforeActions = daoHelper.GetRelationAction("updatebefore");
                    // Unlike the insert path, the update actions pass saveEntity, which HandAction
                    // merges into each matched row so placeholders can see the new values.
                    if (beforeActions != null && !HandAction(keepDaoPool, beforeActions, rs, saveEntity).IsSuccess())
                    {
                        keepDaoPool.AllRollBack();
                        return result.SetStatusCode(500).SetMessage("更新操作失败");
                    }
                    #endregion


                    // The update uses the helper's where clause, so every row matched by the
                    // condition is changed, not only the rows listed in rs.
                    exeRst = useDao.Update(daoHelper.GetTableName(), saveEntity, daoHelper.GetWhere());
                    if (exeRst < 0)
                    {
                        keepDaoPool.AllRollBack();
                        return result.SetStatusCode(500).SetMessage("修改操作失败");
                    }

                    #region "动作后置"

                    //判定是否拥有关联操作--修改后
                    List<Record> afterActions = daoHelper.GetRelationAction("updateafter");
                    if (afterActions != null && !HandAction(keepDaoPool, afterActions, rs, saveEntity).IsSuccess())
                    {
                        keepDaoPool.AllRollBack();
                        return result.SetStatusCode(500).SetMessage("更新操作失败");
                    }
                    #endregion

                    useKeepDaoItem.Finish();
                    keepDaoPool.TryAllCommit();

                    // Several matched rows return the whole list and a single row returns that
                    // record. Both were read before the update.
                    if (rs.Count > 1)
                        return new AjaxJSON("修改保存成功").SetData(rs).SetRel(rel);
                    else
                        return new AjaxJSON(200, "修改保存成功").SetRel(rel).SetData(rs[0]);
                }
                #endregion


                #region "处理删除操作"
                // Delete path, in order: deletecheck, deletebefore, the soft or hard delete,
                // deleteafter, commit.
                if (option == (int)SqlDataAction.Delete)
                {
                    //判定是否|拥有检查的模式-- 删除
                    List<Record> checkActions = daoHelper.GetRelationAction("deletecheck");
                    if (checkActions != null && !HandAction(keepDaoPool, checkActions, rs, null, true).IsSuccess())
                    {
                        keepDaoPool.AllRollBack();
                        return result.SetStatusCode(405).SetMessage("删除未通过检查");
                    }

                    //判定是否拥有关联操作--删除前
                    List<Record> beforeActions = daoHelper.GetRelationAction("deletebefore");
                    if (beforeActions != null && !HandAction(keepDaoPool, beforeActions, rs, null).IsSuccess())
                    {
                        keepDaoPool.AllRollBack();
                        return result.SetStatusCode(500).SetMessage("删除操作失败");
                    }

                    //判定是否拥有逻辑删除字段
                    string deleteField = daoHelper.FindField(",is_deleted,isdeleted,isdeleted,is_delete,isdelete");
                    if (!string.IsNullOrEmpty(deleteField))
                    {
                        Record deleteBean = new Record();
                        deleteBean.Put(deleteField, "1");
                        exeRst = useDao.Update(daoHelper.GetTableName(), deleteBean, daoHelper.GetWhere());
                    }
                    else
                        //支持物理删除则，按照条件对数据进行批量删除   
                        exeRst = useDao.Delete(daoHelper.GetTableName(), daoHelper.GetWhere());
                    //删除失败，返回结果
                    if (exeRst < 0)
                    {
                        keepDaoPool.AllRollBack();
                        return result.SetStatusCode(500).SetMessage("删除操作失败");
                    }

                    //判定是否拥有关联操作--删除后
                    List<Record> afterActions = daoHelper.GetRelationAction("deleteafter");
                    if (afterActions != null && !HandAction(keepDaoPool, afterActions, rs, null).IsSuccess())
                    {
                        keepDaoPool.AllRollBack();
                        return result.SetStatusCode(500).SetMessage("删除操作失败");
                    }

                    useKeepDaoItem.Finish();
                    keepDaoPool.TryAllCommit();
                    return new AjaxJSON(200, "数据删除成功").SetRel(rel);
                }
                #endregion
            }
            catch (Exception)
            {
                keepDaoPool.AllRollBack();
                return new AjaxJSON(500, "执行操作失败").SetRel(rel);
            }
            // This line is reached only when the option, after Save has been resolved, matches
            // none of the branches. The pool is still finished and committed, and status 400 is
            // returned.
            useKeepDaoItem.Finish();
            keepDaoPool.TryAllCommit();
            return AjaxJSON.CreateAjaxJson(400, "未知错误").SetRel(rel);
        }




        /// <summary>
        /// 保存数据(bean)
        /// </summary>
        public static AjaxJSON SaveBean(DaoHelp daoHelp, object entry, int option)
        {
            // A private pool is created for this call. The inner call commits on success, so only
            // AllClose is needed here.
            KeepDaoPool keepDaoPool = new KeepDaoPool();
            AjaxJSON rst = SaveBean(keepDaoPool, daoHelp, Record.Parse(entry), option, null, null);
            keepDaoPool.AllClose();
            return rst;
        }

        /// <summary>
        /// 保存实体对象
        /// </summary>
        public static AjaxJSON SaveBean<T>(DaoHelp daoHelp, T entity, SqlDataAction action)
        {
            KeepDaoPool keepDaoPool = new KeepDaoPool();
            AjaxJSON rst = SaveBean(keepDaoPool, daoHelp, Record.Parse(entity), (int)action, null, null);
            keepDaoPool.AllClose();
            return rst;
        }

        /// <summary>
        /// The bean arrives as JSON text and is turned into a validated record for the table before
        /// saving.
        /// </summary>
        public static AjaxJSON SaveBean(KeepDaoPool keepDaoPool, string tableName, string bean, int option, string condition, string rel)
        {
            DaoHelp daoHelper = new DaoHelp(tableName);
            Record checkedRecord = GenBeanTool.GenBean(daoHelper, bean, option);
            return SaveBean(keepDaoPool, daoHelper, checkedRecord, option, condition, rel);
        }

        public static AjaxJSON SaveBean(KeepDaoPool keepDaoPool, DaoHelp daoHelp, Record entityRecord, SqlDataAction action, Cnd cnd)
        {
            // The condition object is converted to text, so cnd must not be null for this
            // overload.
            return SaveBean(keepDaoPool, daoHelp, entityRecord, (int)action, cnd.ToString(), null);
        }

        /// <summary>
        /// Only Insert and Update validate the record. Other actions pass an empty Record, and for
        /// those the condition alone selects the rows.
        /// </summary>
        public static AjaxJSON SaveBean(YFDao dao, DaoHelp daoHelp, Record entityRecord, SqlDataAction action, Cnd cnd)
        {
            if (daoHelp == null || daoHelp.IsNull()) return new AjaxJSON(404, "模版未找到");
            Record checkedRecord = new Record();
            if (action == SqlDataAction.Insert || action == SqlDataAction.Update)
            {
                string errorInfo = "";
                //校验数据
                checkedRecord = GenBeanTool.GenBean(daoHelp, entityRecord, (int)action, out errorInfo);
                if (checkedRecord == null)
                    return new AjaxJSON(500, errorInfo);
            }

            // The pool wraps the caller's DAO, so the work joins whatever transaction the caller
            // holds. TryAllCommit runs afterwards whatever the result was.
            KeepDaoPool keepDaoPool = new KeepDaoPool(dao);
            AjaxJSON rst = SaveBean(keepDaoPool, daoHelp, checkedRecord, (int)action, cnd != null ? cnd.ToString() : null, null);
            keepDaoPool.TryAllCommit();
            keepDaoPool.AllClose();
            return rst;
        }

        public static AjaxJSON SaveBean(DaoHelp daoHelp, Record entity, SqlDataAction action)
        {
            // This overload reports a missing helper as status 700 rather than 404.
            if (daoHelp == null || daoHelp.IsNull()) return new AjaxJSON(700, "配置条件不满足请求");
            KeepDaoPool keepDaoPool = new KeepDaoPool();
            AjaxJSON rst = SaveBean(keepDaoPool, daoHelp, entity, (int)action, null, null);
            // TryAllCommit runs again only when the result reports success.
            if (rst.Success) keepDaoPool.TryAllCommit(); 
            keepDaoPool.AllClose();
            return rst;
        }

        /// <summary>
        /// 保存
        /// </summary>
        public static AjaxJSON SaveBean(YFDao dao, string tableName, string bean, int option, string condition, string rel)
        {
            // A blank table name is checked before the DAO, so a null DAO with no table name still
            // gets the 404 response.
            if (Strings.isBlank(tableName)) return AjaxJSON.CreateAjaxJson(404, "对不起,参数不符合请求规则").SetRel(rel);
            if (dao == null) return new AjaxJSON(201);
            DaoHelp daoHelper = new DaoHelp(tableName);

            if (daoHelper.IsNull()) return new AjaxJSON(404, "对不起,实体模版键值不存在");
            // Only table-type helpers can be saved through this overload.
            if (daoHelper.Type != DaoHelpType.Table) return new AjaxJSON(404, "对不起，请求接口没有任何进行操作");

            //批量保存时，需要检查是插入还是修改模式
            if (option == (int)SqlDataAction.Save)
            {

                int rst = dao.Count(daoHelper.GetTableName(), Cnd.Where(condition, daoHelper));
                if (rst < 1) option = (int)SqlDataAction.Insert;
                else option = (int)SqlDataAction.Update;
            }

            //检查Bean 是否符合模版请求规范
            Record checkedRecord = null;

            // Delete skips validation and leaves checkedRecord null.
            if (option != (int)SqlDataAction.Delete)
            {
                string errorInfo = "";
                checkedRecord = daoHelper.GenBean(bean, option, out errorInfo);
                if (checkedRecord == null) return new AjaxJSON(500, errorInfo);
            }
            //判定是否是开启了事务处理
            bool isCommit = false;
            // A transaction is started only when the caller has none. In that case this method
            // commits or rolls it back itself based on Success; otherwise the caller keeps control
            // of it.
            if (!dao.HasTran())
            {
                isCommit = true;
                dao.BeginTran();
            }


            KeepDaoPool keepDaoPool = new KeepDaoPool(dao);
            AjaxJSON rst2 = SaveBean(keepDaoPool, daoHelper, checkedRecord, option, condition, rel);
            keepDaoPool.AllClose();

            if (isCommit)
            {
                if (rst2.Success)
                    dao.CommitTran();
                else
                    dao.Rollback();
            }

            return rst2;
        }

        /// <summary>
        /// 保存
        /// </summary>
        public static AjaxJSON SaveBean(YFDao dao, DaoHelp daoHelp, CURD curd)
        {
            // Unpacks the CURD fields into the string-bean overload.
            return SaveBean(dao, daoHelp, curd.Bean, curd.Option, curd.Condition, curd.Rel);
        }

        /// <summary>
        /// 保存对象
        /// </summary>
        public static AjaxJSON SaveBean(YFDao dao, DaoHelp daoHelp, string bean, int option, string condition, string rel)
        {
            if (daoHelp == null || daoHelp.IsNull()) return new AjaxJSON(404, "模版未找到");
            //检查Bean 是否符合模版请求规范
            Record checkedRecord = new Record();
            // Only Insert and Update validate the bean. Delete and other codes get an empty
            // Record.
            if (option == (int)SqlDataAction.Insert || option == (int)SqlDataAction.Update)
            {
                string errorInfo = "";
                checkedRecord = daoHelp.GenBean(bean, option, out errorInfo);
                if (checkedRecord == null) return new AjaxJSON(500, errorInfo);
            }
            KeepDaoPool keepDaoPool = new KeepDaoPool(dao);
            AjaxJSON rst = SaveBean(keepDaoPool, daoHelp, checkedRecord, option, condition, rel);
            keepDaoPool.AllClose();
            return rst;
        }

        /// <summary>
        /// 使用CURD 构造保存
        /// </summary>
        public static Receipt SaveBean(YFDao dao, CURD curd)
        {
            // Any status other than 200 becomes a failed Receipt carrying the message.
            AjaxJSON rst = SaveBean(dao, curd.TableName, curd.Bean, curd.Option, curd.Condition, curd.Rel);
            if (rst.statusCode != 200)
            {
                return new Receipt(rst.message);
            }
            return new Receipt();
        }

        /// <summary>
        /// 数据操作过程中的关联操作
        /// </summary>
        public static Receipt HandAction(KeepDaoPool keepDaoPool, List<Record> relationList, List<Record> rs, Record updateBean)
        {
            // The short overload always runs the actions in execute mode, not check mode.
            return HandAction(keepDaoPool, relationList, rs, updateBean, false);
        }

        /// <summary>
        /// 数据操作过程中的关联操作
        /// </summary>
        public static Receipt HandAction(KeepDaoPool keepDaoPool, List<Record> relationList, List<Record> rs, Record updateBean, bool check)
        {
            //拥有关联存储过程
            if (relationList == null) return new Receipt(false);
            if (keepDaoPool == null) return new Receipt(false);
            // The active item is the one SaveBean set before calling in, so execute-mode SQL runs
            // in that call's transaction.
            YFDao useDao = keepDaoPool.GetActive().Dao;
            //拥有关联操作--按照行对相关内部方法进行操作
            foreach (Record rec in rs)
            {
                rec.Merge(updateBean);
                //按表对相关联的存储过程进行操作
                foreach (Record item in relationList)
                {
                    // An item without sql describes a structured operation through its tableName,
                    // option, bean, condition, fieldname and param entries.
                    string sqlCode = item.GetString("sql");
                    if (Strings.IsBlank(sqlCode))
                    {
                        string tableName = item.GetString("tableName", true);
                        string option = item.GetString("option", true);
                        string exeBean = Json.toJson(item.Get("bean", true));
                        string exeCondition = Json.toJson(item.Get("condition", true));
                        // Items missing tableName or option are skipped without error.
                        if (Strings.IsBlank(tableName) || Strings.IsBlank(option))
                        {
                            continue;
                        }
                        //判定是否需要对Condition的相关属性进行修改
                        if (Strings.HasValue(exeCondition))
                            exeCondition = exeCondition.Mapping(rec);
                        // In check mode a structured item supports only the option value "123".
                        // Any other value fails with an explanatory message. This branch returns
                        // on the first structured item either way, so later items and rows are not
                        // checked.
                        if (check)
                        {
                            //对关联存储过程进行判定时的查询操作
                            if (option == "123")
                            {
                                int param = 0;
                                DaoHelp daoHelper = new DaoHelp(tableName, Json.toJson(item.GetString("param", true)), out param);
                                //获取连接
                                KeepDao curKeepDao = keepDaoPool.Get(daoHelper.Conn);
                                // Counts the rows selected by the helper built from tableName and
                                // param. Any count above zero fails the check.
                                string checkSql = "select count(0) from (select 1 from " + daoHelper.TableName + daoHelper.GetWhere() + daoHelper.GetGroup() + ")";
                                // When the pool holds no DAO for that connection, a temporary one
                                // is opened for the count and closed right after.
                                if (curKeepDao == null)
                                {
                                    YFDao checkDao = new YFDao(daoHelper.Conn);
                                    int cnt = checkDao.GetValue<Int32>(checkSql);
                                    checkDao.Close();
                                    if (cnt > 0) return new Receipt(false);
                                    return new Receipt();
                                }
                                else
                                {
                                    int cnt = curKeepDao.Dao.GetValue<Int32>(checkSql);
                                    if (cnt > 0) return new Receipt(false);
                                    return new Receipt();
                                }
                            }
                            else
                                return new Receipt(false) { Message = "暂时不支持handlebean的方式进行查询检查" };
                        }
                        // When fieldname is set, the mapped condition is replaced by an equality
                        // on that field. For example, fieldname pid and a row with pid 12 give
                        // {pid:'12'}.
                        string useField = item.GetString("fieldname", true);
                        if (Strings.HasValue(exeBean))
                            exeBean = exeBean.Mapping(rec);

                        //拥有主键，按主键进行操作
                        if (!string.IsNullOrEmpty(useField))
                        {
                            exeCondition = "{" + useField + ":'" + rec.GetString(useField, true) + "'}";
                        }

                        DaoHelp useDaoHelper = new DaoHelp(tableName);
                        //发起操作-检查是否存在bean 操作
                        AjaxJSON ajaxJSON = SaveBean(keepDaoPool, useDaoHelper, GenBeanTool.GenBean(useDaoHelper, exeBean, short.Parse(option)),
                            short.Parse(option), exeCondition, null);
                        if (ajaxJSON.statusCode != 200)
                            return new Receipt(false);
                        continue;
                    }
                    // Items with sql run that SQL after its placeholders have been mapped from the
                    // current row.
                    YFDao relationDao;
                    bool isCheckDaoActiveClose = false;
                    //替换值参数
                    sqlCode = sqlCode.Mapping(rec);
                    string rel_conn = item.GetString("conn", true);
                    // With no conn, the active DAO is used so the SQL shares the transaction. With
                    // a conn, a separate DAO is opened and closed after this item.
                    if (Strings.IsBlank(rel_conn))
                    {
                        relationDao = useDao;
                    }
                    else
                    {
                        relationDao = new YFDao(rel_conn);
                        isCheckDaoActiveClose = true;
                    }
                    // In execute mode only a negative result counts as failure.
                    if (!check)
                    {
                        int exRst = relationDao.Exec(sqlCode);
                        if (isCheckDaoActiveClose)
                            relationDao.Close();
                        if (exRst < 0) return new Receipt(false);
                        continue;
                    }
                    else
                    {
                        // SQL matching "select count" is read as a count, and any count above zero
                        // fails the check. Any other SQL fails the check as soon as it returns a
                        // row.
                        Regex r = new Regex("select[\\s]*count[\\w\\W]");
                        if (r.IsMatch(sqlCode))
                        {
                            Record countBean = relationDao.Fetch(sqlCode);
                            // A null fetch fails the check only when the DAO also reports an error
                            // string.
                            if (countBean == null && Strings.HasValue(relationDao.ErrorString)) return new Receipt(false);
                            int countNum = countBean.GetInt(0);
                            if (isCheckDaoActiveClose)
                                relationDao.Close();
                            if (countNum > 0) return new Receipt(false);
                        }
                        else
                        {
                            List<Record> queryRs = relationDao.Query(sqlCode);
                            if (isCheckDaoActiveClose)
                                relationDao.Close();
                            if (queryRs.Count > 0) return new Receipt(false);
                        }
                    }
                }
            }
            return new Receipt();
        }

        /// <summary>
        /// 保存批量操作
        /// </summary>
        [UrlMapping(Url = "/save/beans")]
        public static AjaxJSON SaveBeans(String beans)
        {
            // Entry point for batch saves. The request is either a JSON object or a JSON array,
            // and any other shape returns null.
            if (string.IsNullOrEmpty(beans)) return new AjaxJSON(404, "参数数据不符合逻辑");
            KeepDaoPool keepDaoPool = new KeepDaoPool();


            // An object with a tableName key is treated as a single operation using its bean,
            // option, condition and rel entries.
            if (beans.StartsWith("{") && beans.EndsWith("}"))
            {

                Record beansRecord = Json.fromJson<Record>(beans);
                if (beansRecord == null || beansRecord.Count < 1) return new AjaxJSON(404, "请求参数不足");
                if (beansRecord.ContainsKey("tableName"))
                {
                    AjaxJSON rst = SaveBean(keepDaoPool, beansRecord.GetString("tableName"), Json.toJson(beansRecord.Get("bean")),
                        short.Parse(beansRecord.GetString("option")), Json.toJson(beansRecord.Get("condition")), beansRecord.GetString("rel"));
                    keepDaoPool.AllClose();
                    return rst;
                }
                else
                {

                    // Otherwise each key names one operation, run in the order the keys enumerate.
                    // Each result is stored under its key in rstHash, so later operations can
                    // refer to earlier results through DataMatch.
                    Record rstHash = new Record();
                    Dictionary<string, DaoHelp> daoHelperMap = new Dictionary<string, DaoHelp>();
                    // The pool-level Take here is balanced by the Finish before the final
                    // TryAllCommit, and every nested SaveBean call shares this pool.
                    keepDaoPool.Take();
                    try
                    {
                        foreach (string key in beansRecord.Keys)
                        {
                            Dictionary<string, object> useBean = (Dictionary<string, object>)beansRecord[key];
                            if (!Strings.HasValue(Core.GetString(useBean, "tableName", true)) ||
                                !Strings.HasValue(Core.GetString(useBean, "option", true))) continue;

                            //判定模版名称
                            string rsttableName = Core.GetString(useBean, "tableName", true);

                            //查询模版
                            DaoHelp daoHelper;
                            // One helper is cached per table name. ClearSqlText resets the SQL
                            // text the previous operation left on it through SqlText(condition).
                            if (daoHelperMap.ContainsKey(rsttableName))
                            {
                                daoHelper = daoHelperMap[rsttableName];
                            }
                            else
                            {
                                daoHelper = new DaoHelp(rsttableName);
                                daoHelperMap.Add(rsttableName, daoHelper);
                            }
                            //对模版缓存进行复原
                            daoHelper.ClearSqlText();

                            string rel = Core.GetString(useBean, "rel");
                            int option = Core.Get<int>(useBean, "option");
                            string param = Json.toJson(Core.Get(useBean, "param"));
                            string condition = Json.toJson(Core.Get(useBean, "condition"));
                            string columns = Json.toJson(Core.Get(useBean, "columns"));

                            AjaxJSON rstAjaxJSON = null;
                            // The option picks the action. The query options go to QueryAction,
                            // and the write options go to SaveBean with the shared pool.
                            switch (option)
                            {

                                case (short)SqlDataAction.Query:
                                    //请求读取字段模版
                                    rstAjaxJSON = QueryAction.GetBean(rsttableName, columns, condition, param, rel);
                                    break;

                                case (short)SqlDataAction.Insert:
                                    if (Core.Get(useBean, "bean") == null)
                                        rstAjaxJSON = new AjaxJSON(500, "新增数据未组装");
                                    if (rstAjaxJSON == null)
                                    {
                                        // A bean sent as JSON text within braces is parsed into a
                                        // dictionary before matching.
                                        if (useBean["bean"] is string)
                                        {
                                            String tmp = useBean["bean"].ToString();
                                            if (tmp.StartsWith("{") && tmp.EndsWith("}"))
                                            {
                                                useBean["bean"] = Json.fromJson<Dictionary<string, object>>(tmp);
                                            }
                                        }
                                        Record matchRst = null;
                                        if (useBean["bean"] is Dictionary<string, object>)
                                        {

                                            // DataMatch resolves references in the bean against
                                            // earlier results in rstHash, and GenBean then
                                            // validates the matched record against the table.
                                            Receipt t = GenBeanTool.DataMatch(rstHash, (Dictionary<string, object>)useBean["bean"], out matchRst);
                                            if (!t.Result) rstAjaxJSON = new AjaxJSON(400, t.Message);
                                            string errInfo;
                                            matchRst = GenBeanTool.GenBean(daoHelper, (Dictionary<string, object>)matchRst, option, out errInfo);
                                        }
                                        else
                                            rstAjaxJSON = new AjaxJSON(400, "bean的数据格式不符合标准");

                                        if (rstAjaxJSON == null)
                                            rstAjaxJSON = SaveBean(keepDaoPool, daoHelper, matchRst, option, "", rel);
                                    }
                                    break;
                                case (short)SqlDataAction.Update:
                                case (short)SqlDataAction.Save:
                                    // Update and Save both require a non-empty condition and a
                                    // bean that is a dictionary.
                                    if (string.IsNullOrEmpty(condition)) rstAjaxJSON = new AjaxJSON(500, "未有修改条件");
                                    if (rstAjaxJSON == null && Core.Get(useBean, "bean") == null)
                                        rstAjaxJSON = new AjaxJSON(500, "修改数据未组装");
                                    if (rstAjaxJSON == null && !(Core.Get(useBean, "bean") is Dictionary<string, object>))
                                        rstAjaxJSON = new AjaxJSON(400, "bean的数据格式不符合标准");
                                    Record modJson = null;
                                    if (rstAjaxJSON == null)
                                    {
                                        string errInfo;
                                        Receipt t = GenBeanTool.DataMatch(rstHash, (Dictionary<string, object>)useBean["bean"], out modJson);
                                        modJson = GenBeanTool.GenBean(daoHelper, (Dictionary<string, object>)modJson, option, out errInfo);
                                        if (!t.Result) rstAjaxJSON = new AjaxJSON(400, t.Message);
                                    }


                                    // A dictionary condition is resolved against earlier results
                                    // in the same way and converted back to JSON text.
                                    if (rstAjaxJSON == null && Core.Get(useBean, "condition") is Dictionary<string, object>)
                                    {
                                        Record conditionBean;
                                        Receipt t = GenBeanTool.DataMatch(rstHash, (Dictionary<string, object>)useBean["condition"], out conditionBean);
                                        if (!t.Result) rstAjaxJSON = new AjaxJSON(400, t.Message);
                                        else condition = Json.toJson(conditionBean);
                                    }
                                    if (rstAjaxJSON == null)
                                        rstAjaxJSON = SaveBean(keepDaoPool, daoHelper, modJson, option, condition, rel);
                                    break;

                                case (short)SqlDataAction.Delete:
                                    if (Core.Get(useBean, "condition") is Dictionary<string, object>)
                                    {
                                        Record conditionBean;
                                        Receipt t = GenBeanTool.DataMatch(rstHash, (Dictionary<string, object>)useBean["condition"], out conditionBean);
                                        if (!t.Result) rstAjaxJSON = new AjaxJSON(400, t.Message);
                                        else condition = Json.toJson(conditionBean);
                                    }
                                    if (rstAjaxJSON == null)
                                        rstAjaxJSON = SaveBean(keepDaoPool, daoHelper, new Record(), option, condition, rel);
                                    break;

                                case (short)SqlDataAction.GetData:
                                    if (Core.Get(useBean, "condition") is Dictionary<string, object>)
                                    {
                                        Record conditionBean;
                                        Receipt t = GenBeanTool.DataMatch(rstHash, (Dictionary<string, object>)useBean["condition"], out conditionBean);
                                        if (!t.Result) rstAjaxJSON = new AjaxJSON(400, t.Message);
                                        else condition = Json.toJson(conditionBean);
                                    }
                                    if (rstAjaxJSON == null)
                                        rstAjaxJSON = QueryAction.GetData(rsttableName, condition, columns, param, rel);
                                    break;
                                case (short)SqlDataAction.QueryData:
                                    // psize is parsed as a short when present and defaults to 0.
                                    int psize = Core.Get(useBean, "psize") != null ? short.Parse(Core.GetString(useBean, "psize")) : 0;
                                    if (Core.Get(useBean, "condition") is Dictionary<string, object>)
                                    {
                                        Record conditionBean;
                                        Receipt t = GenBeanTool.DataMatch(rstHash, (Dictionary<string, object>)useBean["condition"], out conditionBean);
                                        if (!t.Result) rstAjaxJSON = new AjaxJSON(400, t.Message);
                                        else condition = Json.toJson(conditionBean);
                                    }
                                    rstAjaxJSON = QueryAction.QueryData(rsttableName, condition, psize, param);
                                    break;

                                default:
                                    rstAjaxJSON = new AjaxJSON(404, "参数未知");
                                    break;
                            }
                            // The data of each operation is stored under its key, whether it
                            // succeeded or failed. The first status other than 200 rolls back the
                            // whole batch and returns the results gathered so far.
                            rstHash.Put(key, rstAjaxJSON.GetData());
                            //保存批量操作的数据
                            //判定执行状态
                            if (rstAjaxJSON == null || rstAjaxJSON.statusCode != 200)
                            {
                                keepDaoPool.AllRollBack();
                                keepDaoPool.AllClose();
                                return rstAjaxJSON.SetData(rstHash);
                            }
                        }
                    }
                    catch (Exception)
                    {
                        // An exception anywhere in the batch rolls back and closes the pool, and
                        // status 500 is returned with the partial results.
                        keepDaoPool.AllRollBack();
                        keepDaoPool.AllClose();
                        return new AjaxJSON(500, "执行过程发生异常").SetData(rstHash);
                    }
                    keepDaoPool.Finish();
                    keepDaoPool.TryAllCommit();
                    keepDaoPool.AllClose();
                    return new AjaxJSON(200, "访问成功").SetData(rstHash);
                }
            }

            // An array holds operations that are saved in order, each item giving tableName, bean,
            // option, condition and rel.
            if (beans.StartsWith("[") && beans.EndsWith("]"))
            {
                List<Record> beansRecord = Json.fromJson<List<Record>>(beans);

                if (beansRecord == null || beansRecord.Count < 1)
                    return new AjaxJSON(404, "参数数据不能为空");
                //SQL 单个传输的过程
                if (beansRecord.Count == 1)
                {
                    // A single item is saved by table name, and then the pool is committed and
                    // closed.
                    Record curRecord = beansRecord[0];

                    AjaxJSON ajaxJSON = SaveBean(keepDaoPool, curRecord.GetString("tableName", true),
                         Json.toJson(curRecord.Get("bean", true)),
                         curRecord.GetInt("option"), Json.toJson(curRecord.Get("condition", true)), curRecord.GetString("rel"));
                    keepDaoPool.TryAllCommit();
                    keepDaoPool.AllClose();
                    return ajaxJSON;
                }
                else
                {
                    // With several items, every result is pushed into resJSON. The first result
                    // that is not 200 rolls back the whole pool and returns status 500 with the
                    // results so far.
                    AjaxJSON resJSON = new AjaxJSON();
                    keepDaoPool.Take();
                    try
                    {

                        Dictionary<string, DaoHelp> daoHelperMap = new Dictionary<string, DaoHelp>();

                        foreach (Record curRecord in beansRecord)
                        {
                            string tableName = curRecord.GetString("tableName", true);
                            // An item with a blank tableName stops the batch and rolls back
                            // everything done before it.
                            if (Strings.IsBlank(tableName))
                            {
                                resJSON.PushData(new AjaxJSON(404, "模版名值不存在"));
                                keepDaoPool.AllRollBack();
                                keepDaoPool.AllClose();
                                return resJSON.SetStatusCode(500).SetMessage("执行过程出现错误");
                            }
                            AjaxJSON rstJSON;
                            // A cached helper is reset before reuse. The bean is validated with
                            // GenBean for that item's option before the save.
                            if (daoHelperMap.ContainsKey(tableName))
                            {
                                daoHelperMap[tableName].ClearSqlText();
                                rstJSON = SaveBean(keepDaoPool, daoHelperMap[tableName], GenBeanTool.GenBean(daoHelperMap[tableName], Json.toJson(curRecord.Get("bean")), curRecord.GetInt("option", true)), short.Parse(curRecord.GetString("option", true)),
                                    Json.toJson(curRecord.Get("condition", true)), curRecord.GetString("rel"));
                            }
                            else
                            {
                                DaoHelp daoHelper = new DaoHelp(tableName);
                                daoHelperMap.Add(tableName, daoHelper);
                                rstJSON = SaveBean(keepDaoPool, daoHelper, GenBeanTool.GenBean(daoHelper, Json.toJson(curRecord.Get("bean")), curRecord.GetInt("option", true)), curRecord.GetInt("option", true),
                                     Json.toJson(curRecord.Get("condition")), curRecord.GetString("rel"));
                            }
                            resJSON.PushData(rstJSON);
                            if (rstJSON.statusCode != 200)
                            {
                                keepDaoPool.AllRollBack();
                                keepDaoPool.AllClose();
                                return resJSON.SetStatusCode(500).SetMessage("过程中出现错误");
                            }
                        }
                    }
                    catch (Exception)
                    {
                        keepDaoPool.AllRollBack();
                        keepDaoPool.AllClose();
                        return resJSON.SetStatusCode(500).SetMessage("执行过程出现异常");
                    }
                    // Only a batch with no failed item reaches Finish, TryAllCommit and AllClose.
                    keepDaoPool.Finish();
                    keepDaoPool.TryAllCommit();
                    keepDaoPool.AllClose();
                    return resJSON;
                }
            }

            // A request that is neither a braced object nor a bracketed array returns null.
            return null;
        }

        /// <summary>
        /// 主键ID保存
        /// </summary>
        public static Receipt SaveBeans(List<CURD> curds)
        {

            // All CURD operations share one pool and stop at the first unsuccessful result.
            // AllCommit runs only after every operation has succeeded.
            KeepDaoPool keepDaoPool = new KeepDaoPool();
            keepDaoPool.Take();
            foreach (CURD v in curds)
            {
                AjaxJSON rst = SaveBean(keepDaoPool, v.TableName, v.Bean, v.Option, v.Condition, v.Rel);
                if (!rst.Success)
                {
                    keepDaoPool.AllClose();
                    return new Receipt(false, rst.message);
                }
            }
            keepDaoPool.AllCommit();
            keepDaoPool.AllClose();
            return new Receipt();
        }

    }
}
