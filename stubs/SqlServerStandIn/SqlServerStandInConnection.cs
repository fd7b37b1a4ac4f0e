// A stand-in for SQL Server, not SQL Server: a connection that keeps its tables in memory for as
// long as the connection object lives (across Open and Close) and runs on them the few T-SQL
// statements that the GALREVAN library sends (see TSqlInterpreter). In use, a real SQL Server
// connection (any IDbConnection, e.g. Microsoft.Data.SqlClient's SqlConnection) takes its place.
using System.Data;
using System.Data.Common;
using System.Diagnostics.CodeAnalysis;

namespace SqlServerStandIn
{
    public class SqlServerStandInConnection : DbConnection
    {
        private ConnectionState state = ConnectionState.Closed;

        internal DataSet Tables { get; } = new DataSet();

        [AllowNull]
        public override string ConnectionString { get; set; } = string.Empty;
        public override string Database => string.Empty;
        public override string DataSource => "memory";
        public override string ServerVersion => "stand-in";
        public override ConnectionState State => state;

        public override void Open() => state = ConnectionState.Open;

        public override void Close() => state = ConnectionState.Closed;

        public override void ChangeDatabase(string databaseName) => throw new NotSupportedException("The SQL Server stand-in has one database.");

        protected override DbTransaction BeginDbTransaction(IsolationLevel isolationLevel) => throw new NotSupportedException("The SQL Server stand-in has no transactions.");

        protected override DbCommand CreateDbCommand() => new SqlServerStandInCommand(this);
    }
}
