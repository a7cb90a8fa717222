using System.Collections.Generic;
using MidaLia.dao;
using MidaLia.data;
using MidaLia.json;
using MidaLia.lang;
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
        public void RecordAndJsonRoundTrip()
        {
            var record = new Record { { "Name", "tom" }, { "Age", 3 } };
            var back = record.toJson().fromJson<Record>().ToLower();
            Assert.Equal("tom", back.GetString("name"));
            Assert.Equal(3, back.GetInt("age"));
            Assert.Equal(new[] { "a", "b" }, Json.toJson(new List<string> { "a", "b" }).fromJson<string[]>());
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
