using System;
using MidaLia.dao;
using MidaLia.data;
using MidaLia.entity;
using Xunit;
using Record = MidaLia.data.Record;

namespace MidaLia.Tests
{
    public class DaoTests
    {
        static YFDao People() => TestDb.Table("t_people", "create table t_people (id varchar(64) primary key, name varchar(50), age int)");

        [Fact]
        public void YFDaoFromDbInfoQueriesInsertsUpdatesAndDeletes()
        {
            var dao = People();
            Assert.Equal(1, dao.Insert("t_people", new Record { { "id", "1" }, { "name", "tom" }, { "age", 30 } }));
            Assert.Equal(1, dao.Update("t_people", new Record { { "age", 31 } }, new Cnd("id", "1")));
            var tom = dao.Fetch("t_people", "1");
            Assert.Equal("tom", tom.GetString("name"));
            Assert.Equal(31, tom.GetInt("age"));
            Assert.Single(dao.Query("select * from t_people where age > 30"));
            Assert.Equal(1, dao.Delete("t_people", new Cnd("id", "1")));
            Assert.Null(dao.Query("t_people"));
        }

        [Fact]
        public void DefaultDatabaseFromConfigsSavesWithGeneratedUuid()
        {
            People();
            var dao = new YFDao();
            Assert.True(dao.IsDefaultDataBase());
            var record = new Record { { "name", "ann" }, { "age", 20 } };
            Assert.Equal(1, dao.Save("t_people", record, "id", GenType.UUID));
            var id = record.GetString("id");
            Assert.False(string.IsNullOrEmpty(id));
            record.Put("age", 21);
            Assert.Equal(1, dao.Save("t_people", record, "id", GenType.UUID));
            Assert.Equal(21, dao.Fetch("t_people", id).GetInt("age"));
            Assert.Equal(1, dao.Count("t_people", "name='ann'"));
        }

        [Fact]
        public void EntityTableIsCreatedFromItsTypeAndKeepsItsRows()
        {
            var dao = TestDb.Table("sys_magic");
            Assert.True(dao.Create(typeof(DBMagic)), dao.ErrorString);
            var magic = new DBMagic { id = "m1", title = "Dao", isbindtable = 1 };
            Assert.Equal(1, dao.Insert(magic));
            Assert.Equal("Dao", dao.Fetch<DBMagic>("m1").title);
            magic.isbindtable = 2;
            Assert.Equal(1, dao.Update(magic));
            Assert.Equal(2, dao.Fetch<DBMagic>("m1").isbindtable);
            Assert.Equal(1, dao.Delete(magic));
            Assert.Null(dao.Fetch<DBMagic>("m1"));
        }

        [Fact]
        public void TransactionCommitsOrRollsBack()
        {
            var dao = People();
            Assert.True(dao.BeginTran());
            dao.Insert("t_people", new Record { { "id", "1" }, { "name", "kept" } });
            dao.CommitTran();
            Assert.True(dao.BeginTran());
            dao.Insert("t_people", new Record { { "id", "2" }, { "name", "dropped" } });
            dao.Exec("delete from t_people where id='1'");
            dao.Rollback();
            var rows = dao.Query("t_people");
            Assert.Single(rows);
            Assert.Equal("kept", rows[0].GetString("name"));
        }

        [Fact]
        public void DaoOnOneConnectionQueriesAndWrites()
        {
            People();
            var dao = new Dao(TestDb.Info());
            Assert.Equal(1, dao.Insert("t_people", new Record { { "id", "9" }, { "name", "dan" }, { "age", 40 } }));
            Assert.Equal("dan", dao.Fetch("t_people", "9").GetString("name"));
            Assert.Equal(1, dao.Count("t_people", new Cnd("age", ">", "39")));
            dao.Close();
        }
    }
}
