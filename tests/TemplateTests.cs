/*
 * Runs template saves and queries through SaveAction and QueryAction on the shared SQLite file,
 * with templates stored as sys_data rows and tables made by TestDb. Most tests call Users first,
 * which recreates t_users and t_log empty and stores the users and log templates again, with any
 * relation JSON the test passes. Results are checked through status codes, messages and row counts
 * read with the returned dao. All tests share one file, and TestDb's assembly attribute turns off
 * parallel test runs.
 */
using System.Collections.Generic;
using MidaLia.action;
using MidaLia.dao;
using MidaLia.data;
using Xunit;
using Record = MidaLia.data.Record;

namespace MidaLia.Tests
{
    /// <summary>Template queries and saves, through QueryAction and SaveAction as a front end calls them.</summary>
    public class TemplateTests
    {
        /// <summary>
        /// The id gets a generated uuid and name is marked unique; the duplicate tests rely on that
        /// mark.
        /// </summary>
        const string UserColumns = "[{fieldname:'id',type:'string',gen:'uuid'},{fieldname:'name',type:'string',unique:'true'},{fieldname:'age',type:'int'},{fieldname:'deptid',type:'string'}]";
        const string LogColumns = "[{fieldname:'id',type:'string',gen:'uuid'},{fieldname:'name',type:'string'}]";

        /// <summary>
        /// Template deletes any sys_data row of the same name before inserting, so each call
        /// replaces the users and log templates; the dao returned comes from making t_users.
        /// </summary>
        static YFDao Users(string relation = null)
        {
            TestDb.Table("t_log", "create table t_log (id varchar(64), name varchar(50))");
            TestDb.Template("log", "t_log", LogColumns);
            TestDb.Template("users", "t_users", UserColumns, relation);
            return TestDb.Table("t_users", "create table t_users (id varchar(64) primary key, name varchar(50), age int, deptid varchar(64))");
        }

        /// <summary>
        /// One-item batch with option 1, the insert option in these tests; the name goes into the
        /// JSON text as is, so it must not hold a single quote.
        /// </summary>
        static AjaxJSON Insert(string name) =>
            SaveAction.SaveBeans("[{tableName:'users',option:1,bean:{name:'" + name + "',age:30}}]");

        [Fact]
        public void InsertWithRelationActionsCommitsThemAllTogether()
        {
            // @@name@@ takes the name of the inserted bean; one action saves through the log
            // template and one runs raw SQL, so two log rows are expected.
            var dao = Users("{insertafter:[{tableName:'log',option:1,bean:{name:'@@name@@'}},{sql:\"insert into t_log(id,name) values('s','@@name@@')\"}]}");
            Assert.Equal(200, Insert("tom").statusCode);
            Assert.Equal(1, dao.Count("t_users", "name='tom'"));
            Assert.Equal(2, dao.Count("t_log", "name='tom'"));
        }

        [Fact]
        public void FailingRelationActionRollsBackTheInsertAndTheNestedSave()
        {
            // The second action points at a table that does not exist; the 500 and the empty
            // tables show the insert and the first nested save are undone with it.
            var dao = Users("{insertafter:[{tableName:'log',option:1,bean:{name:'@@name@@'}},{sql:'insert into no_such_table values(1)'}]}");
            Assert.Equal(500, Insert("tom").statusCode);
            Assert.Equal(0, dao.Count("t_users", ""));
            Assert.Equal(0, dao.Count("t_log", ""));
        }

        [Fact]
        public void QueryRelationFillsEachRecordFromTheRelatedTemplate()
        {
            // The relation runs after each row is read: @@deptid@@ takes the row's deptid and the
            // depts row found is stored under "dept". The depts template is stored afterwards,
            // which still works because it is looked up when the query runs.
            var dao = Users("{query:[{tableName:'depts',option:10,condition:\"id='@@deptid@@'\",fieldname:'dept'}]}");
            TestDb.Table("t_depts", "create table t_depts (id varchar(64), title varchar(50))", "insert into t_depts values('d1','sales')");
            TestDb.Template("depts", "t_depts", "[{fieldname:'id',type:'string'},{fieldname:'title',type:'string'}]");
            dao.Exec("insert into t_users(id,name,deptid) values('u1','tom','d1')");
            var list = (List<Record>)QueryAction.GetData("users", null, null, null, null).GetData();
            Assert.Equal("sales", ((Record)Assert.Single(list).Get("dept")).GetString("title"));
        }

        [Fact]
        public void DeleteRunsInTheSaveTransaction()
        {
            var dao = Users();
            dao.Exec("insert into t_users(id,name) values('u1','tom')");
            // Option -1 with a condition deletes the matching rows.
            var reply = SaveAction.SaveBeans("[{tableName:'users',option:-1,condition:{id:'u1'}}]");
            Assert.Equal(200, reply.statusCode);
            Assert.Equal(0, dao.Count("t_users", ""));
        }

        [Fact]
        public void GetValueAnswersTheColumnOfTheRowsThatMeetTheCondition()
        {
            var dao = Users();
            dao.Exec("insert into t_users(id,name,age) values('u1','tom',30)");
            dao.Exec("insert into t_users(id,name,age) values('u2','ann',50)");
            // Only ann has age over 40 (50 against 30), so her name is the answer.
            Assert.Equal("ann", QueryAction.GetValue("users", "name", "age>40", null, null).GetData());
        }

        [Fact]
        public void InsertRefusesADuplicateOfAUniqueField()
        {
            var dao = Users();
            Assert.Equal(200, Insert("tom").statusCode);
            // The second tom breaks the unique mark on name, is refused with the fixed message,
            // and leaves one row.
            var reply = Insert("tom");
            Assert.Equal(500, reply.statusCode);
            Assert.Equal("新增数据出现重复", reply.message);
            Assert.Equal(1, dao.Count("t_users", ""));
        }

        [Fact]
        public void SaveOnTheCallersDaoLeavesItsTransactionToTheCaller()
        {
            Users();
            // The caller opens the transaction on its own dao; SaveBean must leave it open, so the
            // rollback removes the row it wrote.
            var dao = new YFDao();
            dao.BeginTran();
            Assert.Equal(200, SaveAction.SaveBean(dao, "users", "{name:'tom'}", 1, null, null).statusCode);
            Assert.True(dao.HasTran());
            dao.Rollback();
            Assert.Equal(0, dao.Count("t_users", ""));
        }

        [Fact]
        public void BatchSaveKeepsAllItsRowsOrNone()
        {
            var dao = Users();
            Assert.Equal(200, Insert("tom").statusCode);
            // A second zed in the same batch clashes with the first, so neither is kept.
            Assert.Equal(500, SaveAction.SaveBeans("[{tableName:'users',option:1,bean:{name:'zed'}},{tableName:'users',option:1,bean:{name:'zed'}}]").statusCode);
            // The object form keys each item by name; b clashes with the existing tom and takes a
            // down with it, as the CURD list does below with amy.
            Assert.Equal(500, SaveAction.SaveBeans("{a:{tableName:'users',option:1,bean:{name:'xia'}},b:{tableName:'users',option:1,bean:{name:'tom'}}}").statusCode);
            Assert.False(SaveAction.SaveBeans(new List<CURD> { new CURD("users", "{name:'amy'}", 1, null, null), new CURD("users", "{name:'tom'}", 1, null, null) }).Result);
            // Only the first tom remains after the three refused batches.
            Assert.Equal(1, dao.Count("t_users", ""));
            Assert.Equal(200, SaveAction.SaveBeans("[{tableName:'users',option:1,bean:{name:'zed'}},{tableName:'users',option:1,bean:{name:'xia'}}]").statusCode);
            // @@a@@.id stands for the id generated for item a, so ann's deptid is amy's id; the
            // count is tom, zed, xia, amy and ann.
            Assert.Equal(200, SaveAction.SaveBeans("{a:{tableName:'users',option:1,bean:{name:'amy'}},b:{tableName:'users',option:1,bean:{name:'ann',deptid:'@@a@@.id'}}}").statusCode);
            Assert.Equal(5, dao.Count("t_users", ""));
            Assert.Equal(dao.Fetch("t_users", "name", "amy").GetString("id"), dao.Fetch("t_users", "name", "ann").GetString("deptid"));
        }

        [Fact]
        public void SaveRefusesWhatItCannotDo()
        {
            Users();
            // An unknown template answers 404; updating without a condition and inserting without
            // name are refused with their fixed messages.
            Assert.Equal(404, SaveAction.SaveBeans("[{tableName:'nosuch',option:1,bean:{name:'x'}}]").statusCode);
            Assert.Equal("没有更新修改条件", SaveAction.SaveBeans("[{tableName:'users',option:2,bean:{name:'x'}}]").message);
            Assert.Equal("新增数据不存在必填项", SaveAction.SaveBeans("[{tableName:'users',option:1,bean:{age:3}}]").message);
        }
        [Fact]
        public void ParamsRelationsAndGroupedPagesReadTheirRows()
        {
            var dao = Users();
            // The apostrophe in o'neil is doubled in SQL, so the name is stored as o'neil.
            dao.Exec("insert into t_users(id,name,age,deptid) values('u1','o''neil',30,'d1'),('u2','ann',40,'d1'),('u3','bo',50,'d1'),('u4','cy',60,'d2')");
            dao.Delete("sys_data", "name in ('byname','bydept')");
            // A sql-type template with a who parameter, put into the query where @@who@@ stands.
            dao.Insert("sys_data", new Record { { "id", "p1" }, { "name", "byname" }, { "type", "sql" }, { "enable", 1 }, { "param", "[{fieldname:'who'}]" },
                { "data", "select * from t_users where name='@@who@@'" }, { "columns", UserColumns } });
            // The value holds an apostrophe; the single row u1 shows it is matched as the stored
            // name.
            var found = (List<Record>)QueryAction.GetData("byname", null, null, "{who:\"o'neil\"}", null).GetData();
            Assert.Equal("u1", Assert.Single(found).GetString("id"));

            dao.Insert("sys_data", new Record { { "id", "p2" }, { "name", "bydept" }, { "type", "sql" }, { "enable", 1 },
                { "data", "select deptid from t_users group by deptid" }, { "columns", "[{fieldname:'deptid',type:'string'}]" } });
            // The grouped query yields d1 and d2, so recordCount is 2 and not the four user rows.
            Assert.Equal(2, ((Pager)((PageResult)QueryAction.QueryData("bydept", null, 10, null).GetData()).condition["pager"]).recordCount);

            TestDb.Table("t_depts", "create table t_depts (id varchar(64), title varchar(50))", "insert into t_depts values('d1',null)");
            // Option 111 runs the related sqlText per row; u2's department has a null title, so
            // "dept" comes back null.
            TestDb.Template("users", "t_users", UserColumns, "{query:[{sqlText:\"select title from t_depts where id='@@deptid@@'\",option:111,fieldname:'dept'}]}");
            var users = (List<Record>)QueryAction.GetData("users", "id='u2'", null, null, null).GetData();
            Assert.Null(Assert.Single(users).Get("dept"));
        }

        [Fact]
        public void TemplateWithoutATypeRunsItsRelationsAsATable()
        {
            var dao = Users();
            // With type cleared, the insertafter relation still runs on insert.
            dao.Exec("update sys_data set type=null, relation=\"{insertafter:[{tableName:'log',option:1,bean:{name:'@@name@@'}}]}\" where name='users'");
            Assert.Equal(200, Insert("tom").statusCode);
            Assert.Equal(1, dao.Count("t_log", "name='tom'"));
        }
    }
}
