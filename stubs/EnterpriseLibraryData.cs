// Stand-in for Enterprise Library's Data Access block (Microsoft.Practices.EnterpriseLibrary.Data),
// which no package registry here serves. Written from its callers in src/dao (YFDao, DaoSupport):
// only the members they call, doing the real ADO.NET work through the provider's factory.
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;

namespace Microsoft.Practices.EnterpriseLibrary.Data
{
    /// <summary>A database reached through a provider factory; every call outside a transaction opens its own connection.</summary>
    public abstract class Database
    {
        /// <summary>
        /// This stub accepts a null or empty connection string and a null factory, while Enterprise
        /// Library's Database constructor rejects them with an argument exception.
        /// </summary>
        protected Database(string connectionString, DbProviderFactory dbProviderFactory)
        {
            ConnectionString = connectionString;
            DbProviderFactory = dbProviderFactory;
        }

        public string ConnectionString { get; }

        public DbProviderFactory DbProviderFactory { get; }

        public DbConnection CreateConnection()
        {
            var connection = DbProviderFactory.CreateConnection();
            connection.ConnectionString = ConnectionString;
            return connection;
        }

        public DbCommand GetSqlStringCommand(string query)
        {
            return CreateCommand(CommandType.Text, query);
        }

        public DbCommand GetStoredProcCommand(string storedProcedureName)
        {
            return CreateCommand(CommandType.StoredProcedure, storedProcedureName);
        }

        /// <summary>The reader closes its connection when it is closed.</summary>
        public IDataReader ExecuteReader(CommandType commandType, string commandText)
        {
            var connection = CreateConnection();
            try
            {
                connection.Open();
                var command = CreateCommand(commandType, commandText);
                command.Connection = connection;
                return command.ExecuteReader(CommandBehavior.CloseConnection);
            }
            catch
            {
                connection.Close();
                throw;
            }
        }

        public int ExecuteNonQuery(DbCommand command)
        {
            using var connection = CreateConnection();
            connection.Open();
            command.Connection = connection;
            return command.ExecuteNonQuery();
        }

        public int ExecuteNonQuery(DbCommand command, DbTransaction transaction)
        {
            return Enlist(command, transaction).ExecuteNonQuery();
        }

        public IDataReader ExecuteReader(DbTransaction transaction, CommandType commandType, string commandText)
        {
            return Enlist(CreateCommand(commandType, commandText), transaction).ExecuteReader();
        }

        public object ExecuteScalar(DbTransaction transaction, CommandType commandType, string commandText)
        {
            return Enlist(CreateCommand(commandType, commandText), transaction).ExecuteScalar();
        }

        /// <summary>The command runs on the transaction's connection, inside it.</summary>
        static DbCommand Enlist(DbCommand command, DbTransaction transaction)
        {
            command.Connection = transaction.Connection;
            command.Transaction = transaction;
            return command;
        }

        public object ExecuteScalar(CommandType commandType, string commandText)
        {
            using var connection = CreateConnection();
            connection.Open();
            var command = CreateCommand(commandType, commandText);
            command.Connection = connection;
            return command.ExecuteScalar();
        }

        DbCommand CreateCommand(CommandType commandType, string commandText)
        {
            var command = DbProviderFactory.CreateCommand();
            command.CommandType = commandType;
            command.CommandText = commandText;
            return command;
        }
    }

    public class GenericDatabase : Database
    {
        public GenericDatabase(string connectionString, DbProviderFactory dbProviderFactory)
            : base(connectionString, dbProviderFactory)
        {
        }
    }

    public static class DatabaseFactory
    {
        /// <summary>The connectionStrings entry of that name, on the factory its providerName registers.</summary>
        public static Database CreateDatabase(string name)
        {
            var settings = ConfigurationManager.ConnectionStrings[name]
                ?? throw new ConfigurationErrorsException("connectionStrings has no entry named " + name);
            return new GenericDatabase(settings.ConnectionString, DbProviderFactories.GetFactory(settings.ProviderName));
        }
    }
}

namespace Microsoft.Practices.EnterpriseLibrary.Data.Sql
{
    public class SqlDatabase : Database
    {
        public SqlDatabase(string connectionString) : base(connectionString, SqlClientFactory.Instance)
        {
        }
    }
}

namespace Microsoft.Practices.EnterpriseLibrary.Data.Configuration
{
    /// <summary>The dataConfiguration section: its defaultDatabase names a connectionStrings entry.</summary>
    public class DatabaseSettings : ConfigurationSection
    {
        [ConfigurationProperty("defaultDatabase")]
        public string DefaultDatabase
        {
            get { return (string)this["defaultDatabase"]; }
            set { this["defaultDatabase"] = value; }
        }
    }
}

namespace Microsoft.Practices.EnterpriseLibrary.Common.Utility
{
    public static class EnumerableExtensions
    {
        public static void ForEach<T>(this IEnumerable<T> sequence, Action<T> action)
        {
            foreach (var item in sequence) action(item);
        }
    }
}
