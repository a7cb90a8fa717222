/*
 * Runs the SQL-text builders (Cnd, OrderBy, GroupBy, Sqls, paging) and the JSON, settings,
 * conversion, stream and string helpers on fixed inputs, and compares each result with the exact
 * text or value expected. The tests need no site; only those that build daos, write files or load
 * settings use TestDb, whose static constructor makes the SQLite file and sets it as the default
 * database. Each test stands alone.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using MidaLia.dao;
using MidaLia.data;
using MidaLia.bean;
using MidaLia.json;
using MidaLia.lang;
using MidaLia.web;
using Xunit;
using Record = MidaLia.data.Record;

namespace MidaLia.Tests
{
    public class SqlTextTests
    {
        [Fact]
        public void CndOrderByAndGroupByGiveTheirSql()
        {
            // Cnd doubles the quote in o'neil, quotes the number 3 as text, and wraps a like value
            // in % on both sides, as the expected where clause shows.
            var cnd = new Cnd("name", "o'neil").Put("age", ">", 3).Put("title", "like", "x");
            Assert.Equal(" where (name = 'o''neil') and (age > '3') and (title  like  '%x%')", cnd.GetWhere());
            // Column names in OrderBy have no direction by default, so they get asc; GroupBy
            // accepts text that already begins with "group by" and drops its spaces and trailing
            // blank.
            Assert.Equal(" order by name asc,age desc", new OrderBy("name, age desc").ToString());
            Assert.Equal(" group by a,b", new GroupBy("group by a, b ").ToString());
            Assert.Equal("", new GroupBy().ToString());
        }

        [Fact]
        public void SqlsDecoderSplitsSqlText()
        {
            // Decoder splits the select into table, where, group and order parts; group and order
            // keep their leading space and keyword, while the where part is compared trimmed.
            var sqls = Sqls.Decoder("select id,name from users where age>3 group by name order by id desc");
            Assert.Equal("users", sqls.TableName.Trim());
            Assert.Equal(" group by name", sqls.GetGroup());
            Assert.Equal(" order by id desc", sqls.GetOrder());
            Assert.Equal("age>3", sqls.GetWhere().Trim());
        }

        [Fact]
        public void OrderByAndSqlsReadTheWholeText()
        {
            // An uppercase ORDER BY prefix is read as the keyword and not as a column.
            Assert.Equal(" order by name asc", new OrderBy("ORDER BY name").ToString());
            Assert.Equal("select * from users where age>3", Sqls.Decoder("select * from users where age>3").SqlText());
            // In the column list, name:nm means column name shown as nm, so OldName keeps name and
            // SqlText writes "name as nm".
            var sqls = Sqls.Decoder("select id,name:nm from users");
            Assert.Equal(new[] { "id", "name" }, sqls.Columns.Select(c => c.OldName));
            Assert.Equal("select id,name as nm from users", sqls.SqlText());
        }

        [Fact]
        public void RecordAndJsonRoundTrip()
        {
            var record = new Record { { "Name", "tom" }, { "Age", 3 } };
            // ToLower is applied before the values are read back by the lowercase keys name and
            // age.
            var back = record.toJson().fromJson<Record>().ToLower();
            Assert.Equal("tom", back.GetString("name"));
            Assert.Equal(3, back.GetInt("age"));
            Assert.Equal(new[] { "a", "b" }, Json.toJson(new List<string> { "a", "b" }).fromJson<string[]>());
        }

        [Fact]
        public void StringArrayGivesPairsAndSettingsKeepAnAddress()
        {
            // Parse reads the array as key, value pairs in turn.
            Assert.Equal("{\"a\":\"1\",\"b\":\"2\"}", Record.Parse(new[] { "a", "1", "b", "2" }).toJson());
            var file = Path.Combine(TestDb.Folder, "settings.json");
            // The settings text holds // comments, one after a value, and a URL that also holds //
            // inside its string; the asserts check that the URL comes back whole.
            File.WriteAllText(file, "{\n// the site\n\"siteUrl\": \"http://h.org/a\",\n\"siteName\": \"h\" // its name\n}");
            Assert.True(Configs.LoadSettingsFromFile(file));
            Assert.Equal("http://h.org/a", Configs.GetValue<string>("siteUrl"));
            Assert.Equal("h", Configs.GetValue<string>("siteName"));
        }

        [Fact]
        public void LangHelpersGiveZeroAndWriteJustTheStream()
        {
            // ToInt gives 0 for text with no leading digits and reads the leading digits of
            // "12px".
            Assert.Equal(0, "abc".ToInt());
            Assert.Equal(12, "12px".ToInt());
            // Core.Get gives the type's default both for a missing key and for a null dictionary.
            Assert.Equal(0L, Core.Get<long>(new Dictionary<string, object>(), ""));
            Assert.Equal(0d, Core.Get<double>(null, "x"));
            var file = Path.Combine(TestDb.Folder, "stream.txt");
            // The file holds ten characters before only three bytes are written; reading back
            // "abc" shows the old tail is not left behind.
            File.WriteAllText(file, "0123456789");
            StreamBytes.StreamToFile(new MemoryStream(Encoding.UTF8.GetBytes("abc")), file);
            Assert.Equal("abc", File.ReadAllText(file));
        }

        [Fact]
        public void CndQuotesListsJoinsEmptyConditionsAndMapsFieldsInAnyCase()
        {
            // An in value given as one comma-separated string is split, trimmed and quoted item by
            // item.
            Assert.Equal(" where (name in ('tom','o''neil'))", new Cnd().Put("name", "in", "tom, o'neil").GetWhere());
            // And and Or on an empty Cnd add only the nested group, with no leading connector.
            Assert.Equal("((a = '1'))", new Cnd().And(new Cnd("a", "1")).ToString());
            Assert.Equal("((a = '1'))", new Cnd().Or(new Cnd("a", "1")).ToString());
            Assert.Equal("(a is not null)", new Cnd().Put("a", "not", null).ToString());
            // The field list marks birth as a date, so a value put under "Birth" is matched to it
            // whatever the case and compared through to_char, while an is null condition is left
            // plain.
            var mapped = new Cnd(new List<Dictionary<string, object>> { new Dictionary<string, object> { { "fieldname", "birth" }, { "type", "date" } } });
            mapped.Put("Birth", "2020-01-02").Put("birth", "is", null);
            Assert.Equal("(to_char(birth,'yyyy-mm-dd') = '2020-01-02') and (birth is null)", mapped.ToString());
        }

        [Fact]
        public void AliasesColumnsAndFirstRowsGiveTheirSql()
        {
            var order = new OrderBy("AppId desc");
            order.UpdateAlias("AppId", "a.appid");
            Assert.Equal(" order by a.appid desc", order.ToString());
            var sqls = Sqls.Decoder("select id,name:nm from users");
            Assert.Equal("id as id,name as nm", sqls.GetColumns());
            // With Columns set to null, SqlText falls back to select *.
            sqls.Columns = null;
            Assert.Equal("select * from users", sqls.SqlText());
            // OnlySqltext with MYSQL and false gives the first row by limit 0,1, alike for YFDao
            // and for plain Dao.
            Assert.Equal("select 1 limit 0,1", TestDb.Dao().OnlySqltext("select 1", DbDialectType.MYSQL, false));
            var plain = new Dao(TestDb.Info());
            Assert.Equal("select 1 limit 0,1", plain.OnlySqltext("select 1", DbDialectType.MYSQL, false));
            foreach (var paging in new IDao[] { plain, TestDb.Dao() })
                Assert.StartsWith("SELECT NM,AGE FROM (", paging.PagingSqlText("select t.name as nm, t.age from people t", new Pager(2, 10), true, DbDialectType.ORACLE));
        }

        [Fact]
        public void ConnectionStringsPagersAndRepliesKeepWhatWasSet()
        {
            var oracle = new DbInfo { DbDialectType = DbDialectType.ORACLE, Server = "db.local", Port = 1522, Database = "orcl", Username = "u" };
            // Two calls must give the same string, and Oracle settings built from parts must not
            // use a Server= key.
            var first = oracle.GetConnectionString();
            Assert.Equal(first, oracle.GetConnectionString());
            Assert.DoesNotContain("Server=", first);
            // A full descriptor in Source is kept as given and is followed by a semicolon.
            var given = new DbInfo { DbDialectType = DbDialectType.ORACLE, Source = "(DESCRIPTION=(ADDRESS=(HOST=h))(CONNECT_DATA=(SERVER = DEDICATED)(SERVICE_NAME=orcl)))", Server = "h" };
            Assert.Contains("(SERVER = DEDICATED)(SERVICE_NAME=orcl)));", given.GetConnectionString());

            var pager = new Pager(1, 20);
            // Offset is (page number − 1) × page size: (3 − 1) × 50 = 100.
            pager.SetPageNumber(3);
            pager.SetPageSize(50);
            Assert.Equal(100, pager.GetOffset());

            // A 404 reply gets its fixed message without one being passed; ToJsonpError wraps the
            // error JSON in the named callback.
            Assert.Equal(404, new AjaxJSON(404).statusCode);
            Assert.Equal("对不起，您请求访问的资源不存在", new AjaxJSON(404).message);
            Assert.Equal(404, new AjaxJSON().Set(404, "x").statusCode);
            Assert.StartsWith("cb({\"statusCode\":400", (string)AjaxJSON.ToJsonpError("cb", 400));
            Assert.True(new KeyValue<string, object>().IsNull());
            Assert.False(new KeyValue<string, object> { Value = 1 }.IsNull());
        }

        /// <summary>
        /// Area has only a getter, so the copying and ToClass tests below check that such a
        /// property is passed over.
        /// </summary>
        public class Shape
        {
            public int Width { get; set; }
            public int Area => Width * 2;
        }

        [Fact]
        public void ConversionsReadZerosNullsAndGetOnlyPropertiesAndStreamsReadWhatIsThere()
        {
            Assert.Equal(false, Core.ChangeType(0L, typeof(bool)));
            Assert.Equal(false, Core.ChangeType(0.0, typeof(bool)));
            var copy = new Shape();
            Core.CopyData(copy, new Shape { Width = 4 });
            Assert.Equal(4, copy.Width);
            // The dictionary also holds Area, which Shape cannot set; ToClass still fills Width.
            Assert.Equal(3, new Dictionary<string, object> { { "Width", 3 }, { "Area", 10 } }.ToClass<Shape>().Width);
            // A null value leaves the int property at 0.
            Assert.Equal(0, ((Shape)new Dictionary<string, object> { { "Width", null } }.ToClass(typeof(Shape))).Width);
            Assert.NotEqual(R.Random(12), R.Random(12));

            // Asking for five bytes from a three-byte stream gives just the three.
            Assert.Equal("abc", new MemoryStream(Encoding.Default.GetBytes("abc")).ReadString(5));
            // ToBytes gives all of "hello" even though the position starts at 2.
            var stream = new MemoryStream(Encoding.UTF8.GetBytes("hello")) { Position = 2 };
            Assert.Equal("hello", Encoding.UTF8.GetString(stream.ToBytes()));
        }

        [Fact]
        public void EncryptThenDecryptGivesTheText()
        {
            // The text mixes Chinese characters, a space and Latin letters, so the round trip is
            // checked beyond ASCII.
            var secret = Strings.Encrypt("密码 pass", "k3y");
            Assert.NotEqual("密码 pass", secret);
            Assert.Equal("密码 pass", Strings.Decrypt(secret, "k3y"));
        }
    }
}
