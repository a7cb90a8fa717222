/*
 * Maps each DbDialectType to a DriverInfo that holds an ADO.NET provider's invariant name, display
 * name, description and factory type name, and looks entries up in both directions. The table is
 * static and filled once at type initialisation. Default and SQLSERVER point at the same
 * DriverInfo instance. GetDriver and GetProviderInvariantName return null for a dialect without an
 * entry, while Assert maps an invariant name back to a dialect.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using System.Web.Configuration;
using System.Data.SqlClient;
using System.Data.Odbc;
using System.Data.SQLite;
using MidaLia.lang;
using Microsoft.Practices.EnterpriseLibrary.Data;
using System.Data.OleDb;
using Oracle.ManagedDataAccess.Client;

namespace MidaLia.dao
{
    /// <summary>
    /// Plain description of one provider: Invariant is the name Assert matches on, and Type is a
    /// factory type name, assembly-qualified in every entry except SQLite, which gives only the
    /// type name.
    /// </summary>
    public class DriverInfo
    {
        public string Invariant { get; set; }

        public string Type { get; set; }

        public string Name { get; set; }

        public string Description { get; set; }

        public DriverInfo()
        {
        }

    }

    public sealed class ProviderFactory
    {
        static Dictionary<DbDialectType, string> providerInvariantNames = null;

        /// <summary>
        /// Shared by the Default and SQLSERVER entries, so a change made through one key shows
        /// through the other.
        /// </summary>
        static DriverInfo defaultDriver = new DriverInfo
        {
            Invariant = "System.Data.SqlClient",
            Name = "SqlClient.Data.Provider",
            Description = ".Net Framework Data Provider for SqlServer",
            Type = "System.Data.SqlClient.SqlClientFactory, System.Data, Version=2.0.0.0, Culture=neutral, PublicKeyToken=b77a5c561934e089"
        };

        static Dictionary<DbDialectType, DriverInfo> providerFactories = new Dictionary<DbDialectType, DriverInfo>()
        {
            {DbDialectType.Default,defaultDriver },
            {DbDialectType.SQLSERVER,defaultDriver },
            {DbDialectType.MYSQL,new DriverInfo{
                Invariant = "MySql.Data.MySqlClient",
                Name = "MySQL.Data.Provide",
                Description = ".Net Framework Data Provider for MySQL",
                Type = "MySql.Data.MySqlClient.MySqlClientFactory, MySql.Data, Version=5.0.2.0, Culture=neutral, PublicKeyToken=c5687fc88969c44d"
            }},
            {DbDialectType.ORACLE,new DriverInfo{
                Invariant = "System.Data.OracleClient",
                Name = "OracleClient.Data.Provider",
                Description = ".Net Framework Data Provider for Oracle",
                Type = "System.Data.OracleClient.OracleClientFactory, System.Data.OracleClient, Version=2.0.0.0, Culture=neutral, PublicKeyToken=b77a5c561934e089"
            }},
            {DbDialectType.SQLITE,new DriverInfo{
                Invariant = "System.Data.SQLite",
                Name = "SQLiteClient.Data.Provider",
                Description = "sqlite数据库",
                Type = "System.Data.SQLite.SQLiteFactory"
            }},
            {DbDialectType.ODBC,new DriverInfo{
                Invariant = "System.Data.Odbc",
                Name = "Odbc Data Provide",
                Description = "Net Framework Data Provider for Odbc",
                Type = "System.Data.Odbc.OdbcFactory, System.Data, Version=2.0.0.0, Culture=neutral, PublicKeyToken=b77a5c561934e089"
            }},
            {DbDialectType.OleDb,new DriverInfo{
                Invariant = "System.Data.OleDb",
                Name = "OleDb Data Provider",
                Description = ".Net Framework Data Provider for OleDb",
                Type = "System.Data.OleDb.OleDbFactory, System.Data, Version=2.0.0.0, Culture=neutral, PublicKeyToken=b77a5c561934e089"
            }}
        };


        /// <summary>
        /// Matches the invariant name ignoring case and throws NullReferenceException on a null
        /// name; with no match FirstOrDefault yields an empty pair, so the result is
        /// default(DbDialectType). "System.Data.SqlClient" fits both Default and SQLSERVER, and
        /// whichever the dictionary enumerates first is returned.
        /// </summary>
        public static DbDialectType Assert(string providerName)
        {
            return providerFactories.FirstOrDefault(x => x.Value.Invariant.ToLower() == providerName.ToLower()).Key;
        }


        public static string GetProviderInvariantName(DbDialectType dialectType)
        {
            if (providerFactories.ContainsKey(dialectType))
                return providerFactories[dialectType].Invariant;

            return null;
        }

        /// <summary>
        /// Returns the stored instance itself, not a copy, so edits to it change what every later
        /// caller sees.
        /// </summary>
        public static DriverInfo GetDriver(DbDialectType dialectType)
        {
            if (providerFactories.ContainsKey(dialectType))
                return providerFactories[dialectType];
            return null;
        }

        /// <summary>
        /// Asks DbProviderFactories for the factory registered under the dialect's invariant name
        /// and returns null when none is registered.
        /// </summary>
        static DbProviderFactory ImportDbProviderFactory(DbDialectType dialectType)
        {
            var providerInvariantName = providerInvariantNames[dialectType];
            DbProviderFactory factory = null;
            try
            {
                factory = System.Data.Common.DbProviderFactories.GetFactory(providerInvariantName);
            }
            catch (ArgumentException)
            {
                factory = null;
            }

            return factory;
        }
    }
}
