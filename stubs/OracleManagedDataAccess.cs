// Stand-in for Oracle.ManagedDataAccess.Client: its .NET Framework package is not served here and no
// Oracle server is reachable. Only the members src/dao calls; whatever needs a server says so.
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;

namespace Oracle.ManagedDataAccess.Client
{
    public sealed class OracleClientFactory : DbProviderFactory
    {
        public static readonly OracleClientFactory Instance = new OracleClientFactory();

        public override DbConnection CreateConnection()
        {
            return new OracleConnection(null);
        }
    }

    public class OracleConnection : DbConnection
    {
        public OracleConnection(string connectionString)
        {
            ConnectionString = connectionString;
        }

        public override string ConnectionString { get; set; }
        public override string Database => "";
        public override string DataSource => "";
        public override string ServerVersion => "";
        public override ConnectionState State => ConnectionState.Closed;

        /// <summary>
        /// Always throws in this stub, so every path that needs a server fails; the real
        /// OracleConnection opens a session to the server.
        /// </summary>
        public override void Open()
        {
            throw new NotSupportedException("No Oracle server is reachable: Oracle.ManagedDataAccess is a stand-in here.");
        }

        public override void Close()
        {
        }

        public override void ChangeDatabase(string databaseName)
        {
            Open();
        }

        protected override DbTransaction BeginDbTransaction(IsolationLevel isolationLevel)
        {
            Open();
            return null;
        }

        protected override DbCommand CreateDbCommand()
        {
            Open();
            return null;
        }
    }

    public class OracleCommand : IDisposable
    {
        public OracleCommand(string commandText, OracleConnection connection)
        {
            CommandText = commandText;
            Connection = connection;
        }

        public string CommandText { get; set; }
        public OracleConnection Connection { get; set; }
        public CommandType CommandType { get; set; } = CommandType.Text;
        public List<OracleParameter> Parameters { get; } = new List<OracleParameter>();

        public void Dispose()
        {
        }
    }

    public class OracleParameter : ICloneable
    {
        public string ParameterName { get; set; }
        public object Value { get; set; }
        public ParameterDirection Direction { get; set; } = ParameterDirection.Input;

        public object Clone()
        {
            return MemberwiseClone();
        }
    }

    public static class OracleCommandBuilder
    {
        /// <summary>
        /// Only tries to open the connection, which throws here; the real method reads the
        /// procedure's parameters from the server into command.Parameters.
        /// </summary>
        public static void DeriveParameters(OracleCommand command)
        {
            command.Connection.Open();
        }
    }
}
