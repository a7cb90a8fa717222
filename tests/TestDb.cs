using System;
using System.IO;
using MidaLia.dao;
using MidaLia.web;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace MidaLia.Tests
{
    /// <summary>
    /// One SQLite file in a temporary folder, made from src/App_Data/schema.sql, set as the
    /// Configs entry "defaultDatabase" (the default database of DaoSeesion and DaoHelp).
    /// </summary>
    public static class TestDb
    {
        public static readonly string Folder = Path.Combine(Path.GetTempPath(), "midalia-tests-" + Guid.NewGuid().ToString("N"));
        public static readonly string File = Path.Combine(Folder, "test.db");

        static TestDb()
        {
            Directory.CreateDirectory(Folder);
            Configs.Put("defaultDatabase", Info());
            var dao = Dao();
            foreach (var statement in System.IO.File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "schema.sql")).Split(';'))
                if (statement.Trim().Length > 0) dao.Exec(statement);
        }

        public static DbInfo Info()
        {
            return new DbInfo { DbDialectType = DbDialectType.SQLITE, Connection = "Data Source=" + File };
        }

        public static YFDao Dao()
        {
            return new YFDao(Info());
        }

        /// <summary>Runs each statement; the table named first is dropped first.</summary>
        public static YFDao Table(string name, params string[] statements)
        {
            var dao = Dao();
            dao.Exec("drop table if exists " + name);
            foreach (var s in statements) Assert.True(dao.Exec(s) >= 0, dao.ErrorString);
            return dao;
        }

        /// <summary>Stores a data template in sys_data.</summary>
        public static void Template(string name, string tableName, string columns, string relation = null)
        {
            var dao = Dao();
            dao.Delete("sys_data", "name='" + name + "'");
            dao.Insert("sys_data", new data.Record
            {
                { "id", Guid.NewGuid().ToString("N") }, { "name", name }, { "tableName", tableName }, { "columns", columns },
                { "type", "table" }, { "enable", 1 }, { "relation", relation },
            });
        }
    }
}
