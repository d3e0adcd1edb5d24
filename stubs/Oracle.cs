// Stand-in for Oracle's ODP.NET managed client (Oracle.ManagedDataAccess.Client), which is not served for
// .NET Framework here. Only the members the project calls. It hands on to MySqlConnector against MariaDB
// in sql_mode=ORACLE: "Data Source=host:port/name" opens database `name`, ":NAME" binds become parameters
// and the outer-join marker "(+)" becomes a LEFT JOIN.
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using MySqlConnector;

namespace Oracle.ManagedDataAccess.Client
{
    public enum OracleDbType { Blob, Varchar2 }

    public class OracleConnection : IDisposable
    {
        internal readonly MySqlConnection Inner;

        /// <summary>
        /// Unlike ODP.NET, which also accepts a TNS alias or descriptor as Data Source, this
        /// constructor throws when Data Source is missing or has no slash.
        /// </summary>
        public OracleConnection(string lcConnectionString)
        {
            var loBuilder = new DbConnectionStringBuilder { ConnectionString = lcConnectionString };
            string lcSource = Convert.ToString(loBuilder["Data Source"]);
            int lnSlash = lcSource.IndexOf('/');
            string[] lcHost = lcSource.Substring(0, lnSlash).Split(':');
            // Pooling is off here, so every Open starts a new server session, while ODP.NET pools
            // connections by default.
            var loMy = new MySqlConnectionStringBuilder
            {
                Server = lcHost[0],
                Port = lcHost.Length > 1 ? uint.Parse(lcHost[1]) : 3306,
                Database = lcSource.Substring(lnSlash + 1),
                UserID = Convert.ToString(loBuilder["User Id"]),
                Password = Convert.ToString(loBuilder["Password"]),
                AllowUserVariables = true,
                SslMode = MySqlSslMode.None,
                Pooling = false,
                // The session reads a backslash as itself (Open), so the values written into the statement are not escaped either.
                NoBackslashEscapes = true,
            };
            Inner = new MySqlConnection(loMy.ConnectionString);
        }

        public ConnectionState State => Inner.State;

        public void Open()
        {
            Inner.Open();
            // Oracle reads a backslash in quoted text as itself.
            using (var loCmd = new MySqlCommand("SET sql_mode='ORACLE,NO_BACKSLASH_ESCAPES'", Inner)) loCmd.ExecuteNonQuery();
        }

        public void Close() => Inner.Close();

        public void Dispose() => Inner.Dispose();
    }

    public class OracleParameter : IDisposable
    {
        public OracleDbType OracleDbType { get; set; }
        public string ParameterName { get; set; }
        public object Value { get; set; }
        public ParameterDirection Direction { get; set; } = ParameterDirection.Input;
        public void Dispose() { }
    }

    public class OracleParameterCollection : IEnumerable<OracleParameter>
    {
        private readonly List<OracleParameter> items = new List<OracleParameter>();

        public OracleParameter Add(OracleParameter p)
        {
            items.Add(p);
            return p;
        }

        public OracleParameter Add(string name, OracleDbType type) =>
            Add(new OracleParameter { ParameterName = name, OracleDbType = type });

        public OracleParameter Add(string name, OracleDbType type, object value, ParameterDirection direction) =>
            Add(new OracleParameter { ParameterName = name, OracleDbType = type, Value = value, Direction = direction });

        public IEnumerator<OracleParameter> GetEnumerator() => items.GetEnumerator();

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => items.GetEnumerator();
    }

    public class OracleCommand : DbCommand
    {
        private readonly MySqlCommand inner = new MySqlCommand();
        private OracleConnection connection;

        public OracleCommand() { }

        public OracleCommand(string cmdText, OracleConnection conn)
        {
            CommandText = cmdText;
            connection = conn;
        }

        public bool BindByName { get; set; }
        public new OracleParameterCollection Parameters { get; } = new OracleParameterCollection();
        public new OracleConnection Connection { get => connection; set => connection = value; }

        public override string CommandText { get; set; }
        public override int CommandTimeout { get => inner.CommandTimeout; set => inner.CommandTimeout = value; }
        public override CommandType CommandType { get; set; } = CommandType.Text;
        public override bool DesignTimeVisible { get; set; }
        public override UpdateRowSource UpdatedRowSource { get; set; }
        /// <summary>
        /// Setting the connection through the base DbCommand.Connection does nothing here. Only
        /// OracleCommand.Connection takes effect, unlike ODP.NET, where both set the same
        /// connection.
        /// </summary>
        protected override DbConnection DbConnection { get => connection?.Inner; set { } }
        /// <summary>
        /// Parameters added through the base DbCommand.Parameters are cleared by Build before every
        /// run, so only OracleCommand.Parameters is bound.
        /// </summary>
        protected override DbParameterCollection DbParameterCollection => inner.Parameters;
        protected override DbTransaction DbTransaction { get; set; }

        public override void Cancel() => inner.Cancel();
        public override void Prepare() { }
        protected override DbParameter CreateDbParameter() => inner.CreateParameter();

        private MySqlCommand Build()
        {
            inner.Connection = connection.Inner;
            inner.Parameters.Clear();
            var loParams = Parameters.ToList();
            string lcSql = CommandType == CommandType.StoredProcedure
                ? "CALL " + CommandText + "(" + string.Join(",", loParams.Select(p => ":" + p.ParameterName)) + ")"
                : CommandText;
            int lnPosition = 0;
            // Oracle reads "= 1and" as "= 1 and", to_date('') as null and sysdate-1 as a day earlier; MariaDB needs them spelled out.
            lcSql = Regex.Replace(OuterJoins(lcSql), @"(?<=[=<>(,\s]\d+)(and|or)\b", " $1", RegexOptions.IgnoreCase);
            lcSql = Regex.Replace(lcSql, @"\bto_date\(('[^']*')\)", "to_date($1, null)", RegexOptions.IgnoreCase);
            lcSql = Regex.Replace(lcSql, @"\bsysdate\s*([-+])\s*(\d+)\b", "(sysdate $1 interval $2 day)", RegexOptions.IgnoreCase);
            lcSql = ReplaceBinds(lcSql, lcName =>
            {
                var loParam = BindByName || CommandType == CommandType.StoredProcedure
                    ? loParams.FirstOrDefault(p => string.Equals(p.ParameterName, lcName, StringComparison.OrdinalIgnoreCase))
                    : loParams.ElementAtOrDefault(lnPosition);
                lnPosition++;
                // A bind with no matching parameter stays in the SQL as written, where ODP.NET
                // fails with a not-all-variables-bound error.
                if (loParam == null) return ":" + lcName;
                string lcMyName = "@p" + lnPosition;
                // Direction is ignored: output parameters are sent as inputs, and their Value is
                // never filled after execution, unlike ODP.NET.
                inner.Parameters.AddWithValue(lcMyName, loParam.Value ?? DBNull.Value);
                return lcMyName;
            });
            inner.CommandText = lcSql;
            return inner;
        }

        public override int ExecuteNonQuery() => Build().ExecuteNonQuery();
        public override object ExecuteScalar() => Build().ExecuteScalar();
        protected override DbDataReader ExecuteDbDataReader(CommandBehavior behavior) => Build().ExecuteReader(behavior);

        // Replaces each ":name" outside quoted text through lcBind.
        private static string ReplaceBinds(string lcSql, Func<string, string> lcBind)
        {
            var sb = new StringBuilder();
            bool lbQuoted = false;
            for (int i = 0; i < lcSql.Length; i++)
            {
                char c = lcSql[i];
                if (c == '\'') lbQuoted = !lbQuoted;
                if (!lbQuoted && c == ':' && i + 1 < lcSql.Length && (char.IsLetter(lcSql[i + 1]) || lcSql[i + 1] == '_')
                    && (i == 0 || lcSql[i - 1] != ':'))
                {
                    int j = i + 1;
                    while (j < lcSql.Length && (char.IsLetterOrDigit(lcSql[j]) || lcSql[j] == '_')) j++;
                    sb.Append(lcBind(lcSql.Substring(i + 1, j - i - 1)));
                    i = j - 1;
                    continue;
                }
                sb.Append(c);
            }
            return sb.ToString();
        }

        private static readonly Regex OuterCondition = new Regex(@"\s+and\s+([\w.]+)\s*=\s*(\w+)\.(\w+)\s*\(\+\)", RegexOptions.IgnoreCase);
        private static readonly Regex FromList = new Regex(@"\bfrom\s+(.+?)\s+where\b", RegexOptions.IgnoreCase | RegexOptions.Singleline);

        // Oracle's "a.x = b.y(+)" makes b the outer table: b leaves the FROM list and is LEFT JOINed on
        // all of its (+) conditions.
        private static string OuterJoins(string lcSql)
        {
            if (!lcSql.Contains("(+)")) return lcSql;
            var loJoins = new Dictionary<string, List<string>>(StringComparer.OrdinalIgnoreCase);
            lcSql = OuterCondition.Replace(lcSql, m =>
            {
                string lcAlias = m.Groups[2].Value;
                if (!loJoins.ContainsKey(lcAlias)) loJoins[lcAlias] = new List<string>();
                loJoins[lcAlias].Add(m.Groups[1].Value + " = " + lcAlias + "." + m.Groups[3].Value);
                return "";
            });
            var loFrom = FromList.Match(lcSql);
            var loTables = loFrom.Groups[1].Value.Split(',').Select(t => t.Trim()).ToList();
            var loInner = loTables.Where(t => !loJoins.ContainsKey(t.Split((char[])null, StringSplitOptions.RemoveEmptyEntries).Last())).ToList();
            var sb = new StringBuilder("from (" + string.Join(", ", loInner) + ")");
            foreach (string lcTable in loTables.Except(loInner))
            {
                sb.Append(" left join " + lcTable + " on " + string.Join(" and ", loJoins[lcTable.Split((char[])null, StringSplitOptions.RemoveEmptyEntries).Last()]));
            }
            return lcSql.Substring(0, loFrom.Index) + sb + " where" + lcSql.Substring(loFrom.Index + loFrom.Length);
        }
    }
}
