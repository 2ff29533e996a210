// Replacement of Oracle's ODP.NET managed client (Oracle.ManagedDataAccess), reduced to what
// NHibernate's OracleManagedDataClientDriver and its batcher reach, by reflection too. Every
// statement is handed on to PostgreSQL through Npgsql; only identifiers holding '#', which
// PostgreSQL can't read unquoted, are rewritten. Data Source is EZConnect "host:port/service",
// the service being the PostgreSQL database, or a net service name looked up in tnsnames.ora (in
// the folder TNS_ADMIN names, else the current directory); the pool keys are ignored.
using System;
using System.Data;
using System.Data.Common;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Npgsql;

namespace Oracle.ManagedDataAccess.Client
{
    /// <summary>The type names NHibernate's driver parses.</summary>
    public enum OracleDbType
    {
        BinaryDouble,
        BinaryFloat,
        Blob,
        NChar,
        NVarchar2,
        RefCursor,
        XmlType
    }

    public class OracleParameter : NpgsqlParameter
    {
        /// <summary>
        /// Only stored: the value is not turned into an Npgsql type, whereas in ODP.NET setting
        /// OracleDbType sets the type the parameter is bound with.
        /// </summary>
        public OracleDbType OracleDbType { get; set; }
    }

    /// <summary>
    /// Only the switch NHibernate's driver looks up when it is built; it sets it on readers only
    /// when its oracle.suppress_decimal_invalid_cast_exception option is on, and this project
    /// leaves it off, so commands return Npgsql's own readers.
    /// </summary>
    public class OracleDataReader
    {
        public bool SuppressGetDecimalInvalidCastException { get; set; }
    }

    public class OracleConnection : DbConnection
    {
        private static readonly Regex EzConnect = new Regex(@"^(?<host>[^:/]+)(:(?<port>\d+))?/(?<service>.+)$");

        private string connectionString;

        internal NpgsqlConnection Inner { get; } = new NpgsqlConnection();

        public override string ConnectionString
        {
            get { return connectionString; }
            set
            {
                connectionString = value;
                Inner.ConnectionString = ToNpgsql(value);
            }
        }

        public override string Database => Inner.Database;

        public override string DataSource => Inner.DataSource;

        public override string ServerVersion => Inner.ServerVersion;

        public override ConnectionState State => Inner.State;

        public override void Open()
        {
            Inner.Open();
        }

        public override void Close()
        {
            Inner.Close();
        }

        public override void ChangeDatabase(string databaseName)
        {
            Inner.ChangeDatabase(databaseName);
        }

        protected override DbTransaction BeginDbTransaction(IsolationLevel isolationLevel)
        {
            // Hands back Npgsql's own transaction where ODP.NET gives an OracleTransaction; the
            // command's DbTransaction setter casts it back to NpgsqlTransaction.
            return Inner.BeginTransaction(isolationLevel);
        }

        protected override DbCommand CreateDbCommand()
        {
            return new OracleCommand { Connection = this };
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
                Inner.Dispose();
            base.Dispose(disposing);
        }

        private static string ToNpgsql(string oracleConnectionString)
        {
            var oracle = new DbConnectionStringBuilder { ConnectionString = oracleConnectionString };
            var target = new NpgsqlConnectionStringBuilder();
            if (oracle.TryGetValue("Data Source", out var dataSource))
            {
                var match = EzConnect.Match(dataSource.ToString());
                if (!match.Success)
                    match = EzConnect.Match(FromTnsNames(dataSource.ToString()));
                target.Host = match.Groups["host"].Value;
                // Without a port Npgsql's default of 5432 stays, not the 1521 that Oracle's
                // EZConnect assumes.
                if (match.Groups["port"].Success)
                    target.Port = int.Parse(match.Groups["port"].Value);
                target.Database = match.Groups["service"].Value;
            }
            if (oracle.TryGetValue("User Id", out var user))
                target.Username = user.ToString();
            if (oracle.TryGetValue("Password", out var password))
                target.Password = password.ToString();
            return target.ConnectionString;
        }

        /// <summary>The entry's HOST, PORT and SERVICE_NAME as EZConnect.</summary>
        private static string FromTnsNames(string name)
        {
            var folder = Environment.GetEnvironmentVariable("TNS_ADMIN");
            var file = Path.Combine(string.IsNullOrEmpty(folder) ? Directory.GetCurrentDirectory() : folder, "tnsnames.ora");
            var text = File.Exists(file) ? Regex.Replace(File.ReadAllText(file), "#.*", "") : "";
            var start = Regex.Match(text, @"^\s*" + Regex.Escape(name) + @"\s*=", RegexOptions.Multiline | RegexOptions.IgnoreCase);
            if (!start.Success)
                throw new ArgumentException($"TNS name {name} is not in {file}");
            // The entry ends where its parentheses close.
            var end = start.Index + start.Length;
            for (var depth = 0; end < text.Length && (text[end] != ')' || --depth > 0); end++)
                depth += text[end] == '(' ? 1 : 0;
            var entry = text.Substring(start.Index, end - start.Index);
            Func<string, string> value = key => Regex.Match(entry, @"\(\s*" + key + @"\s*=\s*([^)\s]+)", RegexOptions.IgnoreCase).Groups[1].Value;
            var port = value("PORT");
            return value("HOST") + (port.Length > 0 ? ":" + port : "") + "/" + value("SERVICE_NAME");
        }
    }

    public class OracleCommand : DbCommand
    {
        private static readonly Regex HashIdentifier = new Regex(@"(?<![\w""$#])([A-Za-z_][\w$]*#[\w$#]*)");

        private readonly NpgsqlCommand inner = new NpgsqlCommand();
        private OracleConnection connection;
        private string commandText;

        /// <summary>Npgsql binds by name in any case.</summary>
        public bool BindByName { get; set; }

        /// <summary>When set, each parameter holds an array of values and the statement runs once per element.</summary>
        public int ArrayBindCount { get; set; }

        public override string CommandText
        {
            get { return commandText; }
            set
            {
                commandText = value;
                // ODP.NET sends the text unchanged; here an unquoted name such as ORD#NO is sent
                // as "ord#no", quoted and lower-cased, while the getter still returns the text as
                // given.
                inner.CommandText = value == null ? null : HashIdentifier.Replace(value, m => "\"" + m.Value.ToLowerInvariant() + "\"");
            }
        }

        public override int CommandTimeout
        {
            get { return inner.CommandTimeout; }
            set { inner.CommandTimeout = value; }
        }

        public override CommandType CommandType
        {
            get { return inner.CommandType; }
            set { inner.CommandType = value; }
        }

        public override UpdateRowSource UpdatedRowSource
        {
            get { return inner.UpdatedRowSource; }
            set { inner.UpdatedRowSource = value; }
        }

        public override bool DesignTimeVisible { get; set; }

        protected override DbConnection DbConnection
        {
            get { return connection; }
            set
            {
                connection = (OracleConnection)value;
                inner.Connection = connection?.Inner;
            }
        }

        protected override DbTransaction DbTransaction
        {
            get { return inner.Transaction; }
            set { inner.Transaction = (NpgsqlTransaction)value; }
        }

        protected override DbParameterCollection DbParameterCollection => inner.Parameters;

        public override void Cancel()
        {
            inner.Cancel();
        }

        public override void Prepare()
        {
            inner.Prepare();
        }

        protected override DbParameter CreateDbParameter()
        {
            return new OracleParameter();
        }

        public override int ExecuteNonQuery()
        {
            if (ArrayBindCount <= 0)
                return inner.ExecuteNonQuery();

            var parameters = inner.Parameters.Cast<NpgsqlParameter>().ToList();
            var arrays = parameters.Select(p => (Array)p.Value).ToList();
            var total = 0;
            try
            {
                for (var row = 0; row < ArrayBindCount; row++)
                {
                    for (var i = 0; i < parameters.Count; i++)
                        parameters[i].Value = arrays[i].GetValue(row);
                    // ODP.NET sends all elements in one round trip; here each element is a
                    // separate execution, the counts are summed, and the arrays are put back even
                    // if one execution throws.
                    total += inner.ExecuteNonQuery();
                }
            }
            finally
            {
                for (var i = 0; i < parameters.Count; i++)
                    parameters[i].Value = arrays[i];
            }
            return total;
        }

        public override object ExecuteScalar()
        {
            return inner.ExecuteScalar();
        }

        protected override DbDataReader ExecuteDbDataReader(CommandBehavior behavior)
        {
            // Gives Npgsql's reader, not an OracleDataReader as ODP.NET does.
            return inner.ExecuteReader(behavior);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
                inner.Dispose();
            base.Dispose(disposing);
        }
    }
}
