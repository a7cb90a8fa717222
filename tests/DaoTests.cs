/*
 * Exercises YFDao and Dao against a SQLite database prepared through TestDb: writing, reading,
 * counting and paging records and entities, transactions, generated keys, and text that looks like
 * a marker. Each test first sets up its table with TestDb.Table and uses the YFDao it returns,
 * while Dao instances are built from TestDb.Info() on the same database. The nested entity classes
 * map onto these tables through Table and Column attributes.
 */
using System;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using MidaLia.bean;
using MidaLia.dao;
using MidaLia.data;
using MidaLia.entity;
using Xunit;
using Record = MidaLia.data.Record;

namespace MidaLia.Tests
{
    public class DaoTests
    {
        /// <summary>
        /// Maps t_people by id and name only; id is the key, marked for GenType.ID generation.
        /// </summary>
        [Table(TableName = "t_people")]
        public class Person : BaseEntity
        {
            [Column(Pk = true, Gen = GenType.ID)]
            public string id { get; set; }
            public string name { get; set; }
        }

        /// <summary>
        /// Tests call this first and expect t_people to start without rows.
        /// </summary>
        static YFDao People() => TestDb.Table("t_people", "create table t_people (id varchar(64) primary key, name varchar(50), age int)");

        [Fact]
        public void YFDaoFromDbInfoQueriesInsertsUpdatesAndDeletes()
        {
            var dao = People();
            Assert.Equal(1, dao.Insert("t_people", new Record { { "id", "1" }, { "name", "tom" }, { "age", 30 } }));
            // Only age is in the record, so name is expected to keep its value while age goes from
            // 30 to 31.
            Assert.Equal(1, dao.Update("t_people", new Record { { "age", 31 } }, new Cnd("id", "1")));
            var tom = dao.Fetch("t_people", "1");
            Assert.Equal("tom", tom.GetString("name"));
            Assert.Equal(31, tom.GetInt("age"));
            Assert.Single(dao.Query("select * from t_people where age > 30"));
            Assert.Equal(1, dao.Delete("t_people", new Cnd("id", "1")));
            // Query also takes a bare table name, and an empty table is expected to give null
            // rather than an empty list.
            Assert.Null(dao.Query("t_people"));
        }

        [Fact]
        public void DefaultDatabaseFromConfigsSavesWithGeneratedUuid()
        {
            // Only the table is wanted here: the parameterless YFDao is expected to be the
            // configured default database on the same file.
            People();
            var dao = new YFDao();
            Assert.True(dao.IsDefaultDataBase());
            var record = new Record { { "name", "ann" }, { "age", 20 } };
            // With no id, the first Save is expected to insert and write a new UUID into the
            // record; the second, carrying that id, updates the same row.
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
            // ErrorString is the assertion message, so a failed Create shows the DAO's own error
            // text.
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
            // The second transaction holds an insert and a delete; rolling back is expected to
            // undo both, leaving only the committed row.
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
            // This Dao is built from connection info and closed at the end; Count takes a Cnd with
            // an operator, here age > 39.
            var dao = new Dao(TestDb.Info());
            Assert.Equal(1, dao.Insert("t_people", new Record { { "id", "9" }, { "name", "dan" }, { "age", 40 } }));
            Assert.Equal("dan", dao.Fetch("t_people", "9").GetString("name"));
            Assert.Equal(1, dao.Count("t_people", new Cnd("age", ">", "39")));
            dao.Close();
        }

        [Fact]
        public void ConnectionsStayOpenAndNamedEntriesConnectWithTheirDialect()
        {
            People().Exec("insert into t_people (id, name) values ('1','a'),('2','b'),('3','c')");
            var dao = new YFDao("Data Source=" + TestDb.File, SQLiteFactory.Instance, DbDialectType.SQLITE);
            Assert.Equal(3, dao.Count("t_people", ""));
            Assert.Equal(3, dao.Query("t_people").Count);
            // A second Count after the Query checks that the connection still answers once rows
            // were read; Close then runs with a transaction still begun.
            Assert.Equal(3, dao.Count("t_people", ""));
            Assert.True(dao.BeginTran());
            dao.Close();

            var config = Path.Combine(TestDb.Folder, "people.config");
            File.WriteAllText(config, "<configuration><connectionStrings><add name='people' connectionString='Data Source=" + TestDb.File + "' providerName='System.Data.SQLite' /></connectionStrings>"
                + "<system.data><DbProviderFactories><add name='SQLite' invariant='System.Data.SQLite' description='SQLite' type='System.Data.SQLite.SQLiteFactory, System.Data.SQLite' /></DbProviderFactories></system.data></configuration>");
            // ConfigurationManager reads the configuration of the current application domain, so
            // the named entry is visible only in a new domain whose ConfigurationFile is this
            // file; sharing the base directory lets the same assemblies load there.
            var domain = AppDomain.CreateDomain("people", null, new AppDomainSetup { ApplicationBase = AppDomain.CurrentDomain.BaseDirectory, ConfigurationFile = config });
            try
            {
                // The callback runs in the other domain and returns its results as domain data,
                // which GetData reads back.
                domain.DoCallBack(NamedEntriesConnect);
                Assert.Equal("c", domain.GetData("page"));
                Assert.Equal(3, domain.GetData("count"));
            }
            finally
            {
                AppDomain.Unload(domain);
            }
        }

        /// <summary>In a domain whose configuration has the connectionStrings entry "people".</summary>
        static void NamedEntriesConnect()
        {
            // Rows a, b and c are ordered by id; the caller expects this page to hold c alone.
            var page = new YFDao("people").QueryByPage("select * from t_people order by id", new Pager(2, 2));
            AppDomain.CurrentDomain.SetData("page", string.Join(",", page.Select(r => r.GetString("name"))));
            AppDomain.CurrentDomain.SetData("count", new Dao("people").Count("t_people", ""));
        }

        [Fact]
        public void FieldInfoIsTheTablesAndKeysAreGenerated()
        {
            var dao = People();
            var plain = new Dao(TestDb.Info());
            Assert.Equal(new[] { "id", "name", "age" }, plain.GetFieldInfo("t_people").Select(f => f.Name));
            // SQLite cannot read the Max+1 form of GenType.ID (the key stays NULL), but the form is never written as the key
            plain.Save("t_people", new Record { { "name", "a" } }, "id", GenType.ID);
            dao.Insert(new Person { name = "b" });
            plain.Save("t_people", new Person { name = "c" }, "id", "id");
            Assert.Equal(3, dao.Count("t_people", "id is null"));
            // Emptied so that the Fetch by filename below meets only this row, whose id is
            // expected to be generated though none is given.
            dao.Exec("delete from sys_res_files");
            dao.Insert(new DBResFile { filename = "keyed.txt" });
            Assert.False(string.IsNullOrEmpty(dao.Fetch<DBResFile>("keyed.txt", "filename").id));
        }
        /// <summary>
        /// A nullable age lets rows whose age is NULL map onto the entity.
        /// </summary>
        [Table(TableName = "t_people")]
        public class Aged : BaseEntity
        {
            public string id { get; set; }
            public int? age { get; set; }
        }

        [Fact]
        public void ScalarsAndEntitiesReadNullsNullablesAndWholeStatements()
        {
            var dao = People();
            var plain = new Dao(TestDb.Info());
            // On the empty table, both DAO kinds are expected to answer 1 as the next id and 0 for
            // a NULL max, and also 0 for a statement that fails, instead of throwing.
            Assert.Equal(1, dao.GetMaxId("t_people", "age"));
            Assert.Equal(1, plain.GetMaxId("t_people", "age"));
            Assert.Equal(0, dao.GetValue<int>("select max(age) from t_people"));
            Assert.Equal(0, plain.GetValue<int>("select max(age) from t_people"));
            Assert.Equal(0L, dao.GetValue<long>("select nothing from nowhere"));
            Assert.Equal(0L, plain.GetValue<long>("select nothing from nowhere"));
            dao.Exec("insert into t_people (id, name, age) values ('1','tom',30),('2','ann',50)");
            foreach (var each in new IDao[] { dao, plain })
            {
                Assert.Equal(30, each.Query<Aged>("select * from t_people where id='1'")[0].age);
                // The Cnd is expected to narrow the rows with age > 10 down to the one with id 2.
                Assert.Equal("2", Assert.Single(each.Query<Aged>("select * from t_people where age > 10", new Cnd("name", "ann"))).id);
                Assert.Equal(3, each.GetFieldInfo("SELECT * FROM t_people").Count);
            }
        }

        [Fact]
        public void MarkedTextIsStoredAsDataAndColumnExpressionsStillUpdate()
        {
            var dao = People();
            var plain = new Dao(TestDb.Info());
            // Marker-shaped text is expected to be stored literally by both DAO kinds, not run as
            // SQL.
            dao.Insert("t_people", new Record { { "id", "1" }, { "name", "{sql:'hello'}" }, { "age", 1 } });
            plain.Insert("t_people", new Record { { "id", "2" }, { "name", "{sql:'hello'}" } });
            Assert.Equal("{sql:'hello'}", dao.Fetch("t_people", "2").GetString("name"));
            Assert.Equal("{sql:'hello'}", dao.Fetch("t_people", "1").GetString("name"));
            // {upcol:age+1} is expected to act as a column expression, raising age from 1 to 2,
            // while the name value is stored as given.
            Assert.Equal(1, dao.Update("t_people", new Record { { "name", "{upcol: see notes}" }, { "age", "{upcol:age+1}" } }, new Cnd("id", "1")));
            dao.Update("t_people", new Record { { "name", "{sql:'hi'}" } }, new Cnd("id", "2"));
            Assert.Equal("{sql:'hi'}", dao.Fetch("t_people", "2").GetString("name"));
            plain.Update("t_people", new Record { { "name", "{sql:'bye'}" } }, "id='2'");
            Assert.Equal("{upcol: see notes}", dao.Fetch("t_people", "1").GetString("name"));
            Assert.Equal(2, dao.Fetch("t_people", "1").GetInt("age"));
            Assert.Equal("{sql:'bye'}", dao.Fetch("t_people", "2").GetString("name"));
        }

        /// <summary>
        /// The table-level Pk is blanked and Key, on column code, is the key, so updates match by
        /// code rather than by id.
        /// </summary>
        [Table(TableName = "t_keyed", Pk = "")]
        public class Keyed : BaseEntity
        {
            public string id { get; set; }
            [Column(Pk = true, Name = "code")]
            public string Key { get; set; }
            public string name { get; set; }
        }

        [Table(TableName = "t_counter")]
        public class Counter : BaseEntity
        {
            [Column(Pk = true, Gen = GenType.AutoNum)]
            public long id { get; set; }
            public string name { get; set; }
        }

        [Fact]
        public void EntitiesUpdateByTheirKeyColumn()
        {
            var dao = TestDb.Table("t_keyed", "create table t_keyed (id varchar(64), code varchar(64), name varchar(50))", "insert into t_keyed values ('i1','c1','old')");
            // id differs from the stored i1, so the update is expected to match on code c1 alone.
            Assert.Equal(1, new Keyed { id = "other", Key = "c1", name = "new" }.Update(dao));
            Assert.Equal("new", dao.Fetch("select name from t_keyed where code='c1'").GetString("name"));
            Assert.Equal(1, new Dao(TestDb.Info()).Save(new Keyed { name = "saved" }));
            Assert.Equal(1, dao.Count("t_keyed", "name='saved' and id is not null"));
            TestDb.Table("t_counter", "create table t_counter (id integer primary key autoincrement, name varchar(50))");
            Assert.Equal(1, new Counter { name = "a" }.Insert(dao));
            // The first autoincrement row is expected to get id 1, which the update then finds.
            Assert.Equal(1, new Counter { id = 1, name = "b" }.Update(dao));
            Assert.Equal("b", dao.Fetch("select name from t_counter where id=1").GetString("name"));
        }

        [Fact]
        public void DaoReadsInsideItsTransaction()
        {
            People();
            var plain = new Dao(TestDb.Info());
            Assert.True(plain.BeginTran());
            plain.Insert("t_people", new Record { { "id", "1" }, { "name", "tom" } });
            // Read inside the open transaction, the uncommitted row is expected to show; after the
            // rollback the table reads as null again.
            Assert.Single(plain.Query("select * from t_people"));
            plain.Rollback();
            Assert.Null(plain.Query("select * from t_people"));
        }
    }
}
