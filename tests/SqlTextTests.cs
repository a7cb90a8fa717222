using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using MidaLia.dao;
using MidaLia.data;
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
            var cnd = new Cnd("name", "o'neil").Put("age", ">", 3).Put("title", "like", "x");
            Assert.Equal(" where (name = 'o''neil') and (age > '3') and (title  like  '%x%')", cnd.GetWhere());
            Assert.Equal(" order by name asc,age desc", new OrderBy("name, age desc").ToString());
            Assert.Equal(" group by a,b", new GroupBy("group by a, b ").ToString());
            Assert.Equal("", new GroupBy().ToString());
        }

        [Fact]
        public void SqlsDecoderSplitsSqlText()
        {
            var sqls = Sqls.Decoder("select id,name from users where age>3 group by name order by id desc");
            Assert.Equal("users", sqls.TableName.Trim());
            Assert.Equal(" group by name", sqls.GetGroup());
            Assert.Equal(" order by id desc", sqls.GetOrder());
            Assert.Equal("age>3", sqls.GetWhere().Trim());
        }

        [Fact]
        public void OrderByAndSqlsReadTheWholeText()
        {
            Assert.Equal(" order by name asc", new OrderBy("ORDER BY name").ToString());
            Assert.Equal("select * from users where age>3", Sqls.Decoder("select * from users where age>3").SqlText());
            var sqls = Sqls.Decoder("select id,name:nm from users");
            Assert.Equal(new[] { "id", "name" }, sqls.Columns.Select(c => c.OldName));
            Assert.Equal("select id,name as nm from users", sqls.SqlText());
        }

        [Fact]
        public void RecordAndJsonRoundTrip()
        {
            var record = new Record { { "Name", "tom" }, { "Age", 3 } };
            var back = record.toJson().fromJson<Record>().ToLower();
            Assert.Equal("tom", back.GetString("name"));
            Assert.Equal(3, back.GetInt("age"));
            Assert.Equal(new[] { "a", "b" }, Json.toJson(new List<string> { "a", "b" }).fromJson<string[]>());
        }

        [Fact]
        public void StringArrayGivesPairsAndSettingsKeepAnAddress()
        {
            Assert.Equal("{\"a\":\"1\",\"b\":\"2\"}", Record.Parse(new[] { "a", "1", "b", "2" }).toJson());
            var file = Path.Combine(TestDb.Folder, "settings.json");
            File.WriteAllText(file, "{\n// the site\n\"siteUrl\": \"http://h.org/a\",\n\"siteName\": \"h\" // its name\n}");
            Assert.True(Configs.LoadSettingsFromFile(file));
            Assert.Equal("http://h.org/a", Configs.GetValue<string>("siteUrl"));
            Assert.Equal("h", Configs.GetValue<string>("siteName"));
        }

        [Fact]
        public void LangHelpersGiveZeroAndWriteJustTheStream()
        {
            Assert.Equal(0, "abc".ToInt());
            Assert.Equal(12, "12px".ToInt());
            Assert.Equal(0L, Core.Get<long>(new Dictionary<string, object>(), ""));
            Assert.Equal(0d, Core.Get<double>(null, "x"));
            var file = Path.Combine(TestDb.Folder, "stream.txt");
            File.WriteAllText(file, "0123456789");
            StreamBytes.StreamToFile(new MemoryStream(Encoding.UTF8.GetBytes("abc")), file);
            Assert.Equal("abc", File.ReadAllText(file));
        }

        [Fact]
        public void EncryptThenDecryptGivesTheText()
        {
            var secret = Strings.Encrypt("密码 pass", "k3y");
            Assert.NotEqual("密码 pass", secret);
            Assert.Equal("密码 pass", Strings.Decrypt(secret, "k3y"));
        }
    }
}
