// Stand-in (stubs/): a DbProviderFactory, registered in web.config, in place of the SQL Server
// (web database) and Sybase ASE (ERP database) providers. It hands on to Npgsql and PostgreSQL,
// turning each command's T-SQL into PostgreSQL with Dialect.Translate before it runs. Text
// parameters go untyped, so that PostgreSQL converts them as SQL Server does for its columns.
using System;
using System.Data;
using System.Data.Common;
using System.Text.RegularExpressions;
using Npgsql;
using NpgsqlTypes;

namespace SqlDialect
{
    public sealed class SqlServerDialectFactory : DbProviderFactory
    {
        public static readonly SqlServerDialectFactory Instance = new SqlServerDialectFactory();

        public override DbConnection CreateConnection() { return new DialectConnection(); }
        public override DbCommand CreateCommand() { return new DialectCommand(); }
        /// <summary>
        /// Unlike SqlClientFactory, whose CreateParameter gives a SqlParameter, this gives an
        /// NpgsqlParameter, so code that casts a created parameter to SqlParameter throws
        /// InvalidCastException.
        /// </summary>
        public override DbParameter CreateParameter() { return new NpgsqlParameter(); }
        public override DbDataAdapter CreateDataAdapter() { return new DialectDataAdapter(); }
    }

    public sealed class DialectConnection : DbConnection
    {
        internal readonly NpgsqlConnection Inner = new NpgsqlConnection();

        public override string ConnectionString { get { return Inner.ConnectionString; } set { Inner.ConnectionString = value; } }
        public override string Database { get { return Inner.Database; } }
        public override string DataSource { get { return Inner.DataSource; } }
        public override string ServerVersion { get { return Inner.ServerVersion; } }
        public override ConnectionState State { get { return Inner.State; } }
        public override void ChangeDatabase(string databaseName) { Inner.ChangeDatabase(databaseName); }
        public override void Open() { Inner.Open(); }
        public override void Close() { Inner.Close(); }
        protected override DbTransaction BeginDbTransaction(IsolationLevel isolationLevel) { return Inner.BeginTransaction(isolationLevel); }
        protected override DbCommand CreateDbCommand() { return new DialectCommand { Connection = this }; }
        protected override void Dispose(bool disposing) { if (disposing) Inner.Dispose(); base.Dispose(disposing); }
    }

    public sealed class DialectCommand : DbCommand
    {
        private readonly NpgsqlCommand inner = new NpgsqlCommand();
        private DialectConnection connection;

        public override string CommandText { get; set; }
        public override int CommandTimeout { get { return inner.CommandTimeout; } set { inner.CommandTimeout = value; } }
        public override CommandType CommandType { get { return inner.CommandType; } set { inner.CommandType = value; } }
        public override bool DesignTimeVisible { get; set; }
        public override UpdateRowSource UpdatedRowSource { get { return inner.UpdatedRowSource; } set { inner.UpdatedRowSource = value; } }
        protected override DbParameterCollection DbParameterCollection { get { return inner.Parameters; } }
        protected override DbTransaction DbTransaction { get { return inner.Transaction; } set { inner.Transaction = (NpgsqlTransaction)value; } }

        protected override DbConnection DbConnection
        {
            get { return connection; }
            set { connection = (DialectConnection)value; inner.Connection = connection == null ? null : connection.Inner; }
        }

        public override void Cancel() { inner.Cancel(); }
        /// <summary>
        /// Prepare has an empty body in this stub, unlike SqlCommand.Prepare, which creates a
        /// prepared version of the command on the server; here each execution sends the translated
        /// text afresh.
        /// </summary>
        public override void Prepare() { }
        protected override DbParameter CreateDbParameter() { return inner.CreateParameter(); }
        public override int ExecuteNonQuery() { return Ready().ExecuteNonQuery(); }
        public override object ExecuteScalar() { return Ready().ExecuteScalar(); }
        protected override DbDataReader ExecuteDbDataReader(CommandBehavior behavior) { return Ready().ExecuteReader(behavior); }
        protected override void Dispose(bool disposing) { if (disposing) inner.Dispose(); base.Dispose(disposing); }

        private NpgsqlCommand Ready()
        {
            inner.CommandText = Dialect.Translate(CommandText);
            foreach (NpgsqlParameter parameter in inner.Parameters)
                if (parameter.Value is string || parameter.Value == DBNull.Value)
                    parameter.NpgsqlDbType = NpgsqlDbType.Unknown;
            return inner;
        }
    }

    /// <summary> PostgreSQL folds unquoted names to lower case: give the result columns back the case that the SQL spells them in </summary>
    public sealed class DialectDataAdapter : DbDataAdapter
    {
        protected override int Fill(DataTable[] dataTables, int startRecord, int maxRecords, IDbCommand command, CommandBehavior behavior)
        {
            int rows = base.Fill(dataTables, startRecord, maxRecords, command, behavior);
            foreach (DataTable table in dataTables)
                foreach (DataColumn column in table.Columns)
                {
                    // an alias after AS names the column, before any other spelling of that word
                    Match spelled = Regex.Match(command.CommandText, @"(?<=\bas\s+'?)" + Regex.Escape(column.ColumnName) + @"(?!\w)", RegexOptions.IgnoreCase);
                    if (!spelled.Success)
                        spelled = Regex.Match(command.CommandText, @"(?<![\w@#])" + Regex.Escape(column.ColumnName) + @"(?!\w)", RegexOptions.IgnoreCase);
                    if (spelled.Success)
                        column.ColumnName = spelled.Value;
                }
            return rows;
        }
    }
}
