/*
 * Drives mapped URLs through the hosted site's request handler and checks the JSON text that comes
 * back, then checks how request values become method arguments. All tests share one Site, seeded
 * once with a t_users table and a sys_data template named users that points at it. Requests name
 * the template (tableName=users), not the physical table.
 */
using System;
using MidaLia.web;
using Xunit;
using Record = MidaLia.data.Record;

namespace MidaLia.Tests
{
    /// <summary>Each mapped URL, through the handler of the hosted site, on its SQLite file with a template in sys_data.</summary>
    public class WebTests
    {
        /// <summary>
        /// Static, so Setup runs once and every test shares its rows.
        /// </summary>
        static readonly Site Site = Setup();

        static Site Setup()
        {
            var site = Site.Host;
            // Two rows: tom aged 30 and ann aged 50. The id column's template entry carries
            // gen:'uuid', and the save test posts a bean with no id.
            site.Exec(@"create table t_users (id varchar(64) primary key, name varchar(50), age int);
                insert into t_users values ('u1','tom',30);
                insert into t_users values ('u2','ann',50);
                insert into sys_data (id, name, tableName, type, enable, columns) values ('d1', 'users', 't_users', 'table', 1,
                    '[{fieldname:''id'',type:''string'',gen:''uuid''},{fieldname:''name'',type:''string''},{fieldname:''age'',type:''int''}]')");
            return site;
        }

        [Fact]
        public void DataAnswersTheTemplateRecords()
        {
            // Only ann passes age>40, so tom must be absent.
            var reply = Site.Request("query/data", "tableName=users&condition=age>40");
            Assert.StartsWith("{\"statusCode\":200", reply);
            Assert.Contains("\"name\":\"ann\"", reply);
            Assert.DoesNotContain("tom", reply);
        }

        [Fact]
        public void PageDataAnswersAPageAndTheCount()
        {
            // Sorting name descending puts tom before ann, so a page of one holds tom, while
            // recordCount still counts both rows.
            var reply = Site.Request("query/pagedata", "tableName=users&columns=name:desc&psize=1");
            Assert.Contains("\"records\":[{\"name\":\"tom\"}]", reply);
            Assert.Contains("\"recordCount\":2", reply);
        }

        [Fact]
        public void QueryDataAnswersThePageOfAQueryView()
        {
            var reply = Site.Request("query/querydata", "tableName=users&psize=5");
            Assert.Contains("\"records\":[{", reply);
            Assert.Contains("\"ann\"", reply);
        }

        [Fact]
        public void BeanAnswersOneRecord()
        {
            var reply = Site.Request("query/bean", "tableName=users&condition={id:'u1'}");
            Assert.Contains("\"data\":{\"id\":\"u1\",\"name\":\"tom\",\"age\":30}", reply);
        }

        [Fact]
        public void ValueAnswersOneValue()
        {
            Assert.Contains("\"data\":\"ann\"", Site.Request("query/value", "tableName=users&columns=name&condition=age>40"));
        }

        [Fact]
        public void BeansSavesThePostedBeans()
        {
            // The beans value is itself list text inside the posted JSON. The age of 7 is matched
            // back by age<10, which no seeded row meets.
            var reply = Site.Request("save/beans", "", "{\"beans\":\"[{tableName:'users',option:1,bean:{name:'zed',age:7}}]\"}");
            Assert.StartsWith("{\"statusCode\":200", reply);
            Assert.Contains("\"name\":\"zed\"", Site.Request("query/data", "tableName=users&condition=age<10"));
        }

        [Fact]
        public void CallbackGetsJsonp()
        {
            // With callback=cb the JSON answer comes wrapped as cb(...).
            Assert.StartsWith("cb({\"statusCode\":200", Site.Request("query/value", "tableName=users&columns=name&condition=id='u1'&callback=cb"));
        }

        [Fact]
        public void UnknownPathGetsTheNotFoundAnswer()
        {
            Assert.StartsWith("{\"statusCode\":404", Site.Request("no/such", ""));
        }
        /// <summary>
        /// Exists only as a reflection target, covering bool, long, enum and nullable int
        /// parameters.
        /// </summary>
        public static string Flags(bool on, long count, DayOfWeek day, int? limit) => "";

        [Fact]
        public void AbsentValueArgumentsTakeTheirDefaults()
        {
            var mapping = new UrlMapping { Funinfo = typeof(WebTests).GetMethod(nameof(Flags)) };
            // "monday" in lower case still yields DayOfWeek.Monday, and the absent "on" gives
            // false.
            Assert.Equal(new object[] { false, 5L, DayOfWeek.Monday, 7 }, ArgumentMaps.MappingRequestParam(mapping, new Record { { "count", "5" }, { "day", "monday" }, { "limit", "7" } }));
            // With no record, each argument takes its type default: false, 0L, Sunday (enum value
            // 0) and null.
            Assert.Equal(new object[] { false, 0L, DayOfWeek.Sunday, null }, ArgumentMaps.MappingRequestParam(mapping, null));
        }
    }
}
