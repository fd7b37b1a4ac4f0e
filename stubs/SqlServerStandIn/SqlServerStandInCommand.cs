// A stand-in for SQL Server, not SQL Server: the command, parameters and parameter collection of
// SqlServerStandInConnection. Each SELECT and each OUTPUT clause gives one result set.
using System.Collections;
using System.Data;
using System.Data.Common;
using System.Diagnostics.CodeAnalysis;

namespace SqlServerStandIn
{
    public class SqlServerStandInCommand : DbCommand
    {
        private readonly SqlServerStandInParameterCollection parameters = new SqlServerStandInParameterCollection();

        public SqlServerStandInCommand(SqlServerStandInConnection connection)
        {
            DbConnection = connection;
        }

        [AllowNull]
        public override string CommandText { get; set; } = string.Empty;
        /// <summary>
        /// The timeout is stored but never read, unlike SqlCommand, which defaults to 30 seconds
        /// and stops a command that runs longer.
        /// </summary>
        public override int CommandTimeout { get; set; }
        public override CommandType CommandType { get; set; } = CommandType.Text;
        public override bool DesignTimeVisible { get; set; }
        public override UpdateRowSource UpdatedRowSource { get; set; }
        protected override DbConnection? DbConnection { get; set; }
        protected override DbParameterCollection DbParameterCollection => parameters;
        protected override DbTransaction? DbTransaction { get; set; }

        /// <summary>
        /// Does nothing, unlike SqlCommand, which tries to stop a running command.
        /// </summary>
        public override void Cancel()
        {
        }

        public override void Prepare()
        {
        }

        protected override DbParameter CreateDbParameter() => new SqlServerStandInParameter();

        public override int ExecuteNonQuery() => Run().RecordsAffected;

        public override object? ExecuteScalar()
        {
            var results = Run().Results;
            return results.Count > 0 && results[0].Rows.Count > 0 ? results[0].Rows[0][0] : null;
        }

        /// <summary>
        /// The behavior flags are ignored, so CloseConnection does not close the connection when
        /// the reader closes, as SqlCommand's reader would.
        /// </summary>
        protected override DbDataReader ExecuteDbDataReader(CommandBehavior behavior)
        {
            var results = Run().Results;
            return new DataTableReader(results.Count > 0 ? results.ToArray() : new[] { new DataTable() });
        }

        private TSqlInterpreter Run()
        {
            if (DbConnection is not SqlServerStandInConnection { State: ConnectionState.Open } connection)
            {
                throw new InvalidOperationException("The command needs an open SqlServerStandInConnection.");
            }
            var interpreter = new TSqlInterpreter(connection.Tables, parameters);
            interpreter.Run(CommandText);
            return interpreter;
        }
    }

    public class SqlServerStandInParameter : DbParameter
    {
        /// <summary>
        /// DbType stays String whatever Value holds, unlike SqlParameter, which infers it from
        /// Value; the interpreter uses Value as it is.
        /// </summary>
        public override DbType DbType { get; set; } = DbType.String;
        public override ParameterDirection Direction { get; set; } = ParameterDirection.Input;
        public override bool IsNullable { get; set; }
        [AllowNull]
        public override string ParameterName { get; set; } = string.Empty;
        public override int Size { get; set; }
        [AllowNull]
        public override string SourceColumn { get; set; } = string.Empty;
        public override bool SourceColumnNullMapping { get; set; }
        public override object? Value { get; set; }

        public override void ResetDbType() => DbType = DbType.String;
    }

    /// <summary>
    /// Parameters by name, matched ignoring case and with or without the leading @.
    /// </summary>
    public class SqlServerStandInParameterCollection : DbParameterCollection
    {
        private readonly List<DbParameter> items = new List<DbParameter>();

        public override int Count => items.Count;
        public override object SyncRoot => items;

        public override int Add(object value)
        {
            items.Add((DbParameter)value);
            return items.Count - 1;
        }

        public override void AddRange(Array values)
        {
            foreach (var value in values) Add(value!);
        }

        public override void Clear() => items.Clear();
        public override bool Contains(object value) => items.Contains((DbParameter)value);
        public override bool Contains(string value) => IndexOf(value) >= 0;
        public override void CopyTo(Array array, int index) => ((ICollection)items).CopyTo(array, index);
        public override IEnumerator GetEnumerator() => items.GetEnumerator();
        public override int IndexOf(object value) => items.IndexOf((DbParameter)value);

        public override int IndexOf(string parameterName)
        {
            return items.FindIndex(x => string.Equals(x.ParameterName.TrimStart('@'), parameterName.TrimStart('@'), StringComparison.OrdinalIgnoreCase));
        }

        public override void Insert(int index, object value) => items.Insert(index, (DbParameter)value);
        public override void Remove(object value) => items.Remove((DbParameter)value);
        public override void RemoveAt(int index) => items.RemoveAt(index);
        public override void RemoveAt(string parameterName) => items.RemoveAt(IndexOf(parameterName));
        protected override DbParameter GetParameter(int index) => items[index];
        protected override DbParameter GetParameter(string parameterName) => items[IndexOf(parameterName)];
        protected override void SetParameter(int index, DbParameter value) => items[index] = value;
        protected override void SetParameter(string parameterName, DbParameter value) => items[IndexOf(parameterName)] = value;
    }
}
