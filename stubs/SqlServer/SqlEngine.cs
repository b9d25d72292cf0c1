// Stand-in for SQL Server: runs the translated statements on SQLite through Microsoft.Data.Sqlite,
// one SQLite connection for each client session, and tells the SQL Server type of each column.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using Microsoft.Data.Sqlite;
using SQLitePCL;

namespace SqlServerStandIn
{
    class Column
    {
        public string Name;
        public string Type;         // int, smallint, bit, datetime, numeric, nvarchar, varbinary, xml, sql_variant
    }

    /// <summary>What one statement gave: a result set, or a count of rows changed (-1: none).</summary>
    class Result
    {
        public List<Column> Columns;
        public List<object[]> Rows;
        public int Count = -1;
        public string Verb;
    }

    /// <summary>An error that has a SQL Server error number.</summary>
    class SqlError : Exception
    {
        public int Number;
        public SqlError(int number, string message) : base(message) { Number = number; }
    }

    class SqlEngine : IDisposable
    {
        /// <summary>datetime values are stored as this text, so they sort and compare as text.</summary>
        public const string DateFormat = "yyyy-MM-dd HH:mm:ss.fff";

        static readonly HashSet<string> schemas = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        readonly SqliteConnection conn;

        public SqlEngine(string file)
        {
            conn = new SqliteConnection(new SqliteConnectionStringBuilder { DataSource = file, Pooling = false, DefaultTimeout = 60 }.ToString());
            conn.Open();
            Query("PRAGMA journal_mode=WAL", new Dictionary<string, object>(), new List<Result>());

            // The stand-in has one login, which owns the database and the server; no other role
            // exists, so is_member of any other role is NULL, as SQL Server answers for a missing role.
            conn.CreateFunction("is_member", (string role) => string.Equals(role, "db_owner", StringComparison.OrdinalIgnoreCase) ? 1 : (int?)null);
            conn.CreateFunction("is_srvrolemember", (string role) => string.Equals(role, "sysadmin", StringComparison.OrdinalIgnoreCase) ? 1 : 0);
            conn.CreateFunction("scope_identity", () =>
            {
                var id = raw.sqlite3_last_insert_rowid(conn.Handle);
                return id == 0 ? (long?)null : id;
            });

            var results = new List<Result>();
            Query("select name from sqlite_master where type = 'table' and name like '%.%'", new Dictionary<string, object>(), results);
            lock (schemas)
            {
                foreach (var row in results[0].Rows)
                {
                    schemas.Add(((string)row[0]).Split('.')[0]);
                }
            }
        }

        public string Version => conn.ServerVersion;

        public bool InTransaction => raw.sqlite3_get_autocommit(conn.Handle) == 0;

        public void Begin() => Query("BEGIN IMMEDIATE", new Dictionary<string, object>(), new List<Result>());

        public void Commit() => Query("COMMIT", new Dictionary<string, object>(), new List<Result>());

        public void Rollback()
        {
            if (InTransaction)
            {
                Query("ROLLBACK", new Dictionary<string, object>(), new List<Result>());
            }
        }

        /// <summary>Runs a T-SQL batch; each statement adds its result. Stops at the first error.</summary>
        public void Execute(string tsql, IDictionary<string, object> args, List<Result> results)
        {
            foreach (var st in SqlTranslator.Translate(tsql, schemas))
            {
                Run(st, args, results);
            }
        }

        void Run(Statement st, IDictionary<string, object> args, List<Result> results)
        {
            if (st.Condition != null)
            {
                var test = new List<Result>();
                Query("select case when (" + st.Condition + ") then 1 else 0 end", args, test);
                foreach (var s in (long)test[0].Rows[0][0] == 1 ? st.Then : st.Else)
                {
                    Run(s, args, results);
                }
            }
            else if (st.Sql == null)
            {
                results.Add(new Result { Verb = st.Verb });
            }
            else
            {
                Query(st.Sql, args, results, st.Verb);
            }
        }

        void Query(string sql, IDictionary<string, object> args, List<Result> results, string verb = null)
        {
            using (var cmd = conn.CreateCommand())
            {
                cmd.CommandText = sql;
                foreach (var a in args)
                {
                    cmd.Parameters.AddWithValue(a.Key, a.Value ?? DBNull.Value);
                }

                using (var r = cmd.ExecuteReader())
                {
                    var res = new Result { Verb = verb };
                    if (r.FieldCount == 0)
                    {
                        res.Count = verb == "insert" || verb == "update" || verb == "delete" ? r.RecordsAffected : -1;
                        results.Add(res);
                        return;
                    }

                    res.Columns = new List<Column>();
                    for (var i = 0; i < r.FieldCount; i++)
                    {
                        res.Columns.Add(DescribeColumn(r, i));
                    }

                    res.Rows = new List<object[]>();
                    while (r.Read())
                    {
                        var row = new object[r.FieldCount];
                        r.GetValues(row);
                        res.Rows.Add(row);
                    }

                    res.Count = res.Rows.Count;
                    for (var i = 0; i < res.Columns.Count; i++)
                    {
                        var values = res.Rows.Select(x => x[i]).Where(x => !(x is DBNull)).ToList();
                        var c = res.Columns[i];
                        if (c.Type == null)
                        {
                            // An expression whose first value was NULL or a blob: its values tell.
                            var first = values.FirstOrDefault();
                            c.Type = first is byte[] ? "varbinary" : first is string ? "nvarchar" : "int";
                        }
                    }

                    results.Add(res);
                }
            }
        }

        // The type comes from the column's declared type; for an expression, SQLite names the column
        // after its text, so CAST(... AS bit) and SCOPE_IDENTITY() give their SQL Server types.
        static Column DescribeColumn(SqliteDataReader r, int i)
        {
            var name = r.GetName(i);
            string declared;
            try
            {
                declared = r.GetDataTypeName(i);
            }
            catch (InvalidOperationException)
            {
                declared = null;
            }

            var type = MapType(declared);
            var cast = Regex.Match(name, @"^\s*cast\s*\(.*\s+as\s+\[?(\w+)\]?\s*(\([^)]*\))?\s*\)\s*$", RegexOptions.IgnoreCase | RegexOptions.Singleline);
            if (Regex.IsMatch(name, @"^\s*scope_identity\s*\(\s*\)\s*$", RegexOptions.IgnoreCase))
            {
                type = "numeric";
            }
            else if (cast.Success)
            {
                type = MapType(cast.Groups[1].Value) ?? type;
            }

            // SQL Server leaves an expression without an alias unnamed.
            if (!Regex.IsMatch(name, @"^[A-Za-z_@#][\w@#$]*$"))
            {
                name = "";
            }

            return new Column { Name = name, Type = type };
        }

        static string MapType(string declared)
        {
            switch (declared?.ToLowerInvariant())
            {
                case "int": case "integer": return "int";
                case "smallint": return "smallint";
                case "bit": return "bit";
                case "datetime": return "datetime";
                case "nvarchar": case "varchar": case "text": return "nvarchar";
                case "varbinary": return "varbinary";
                case "xml": return "xml";
                case "sql_variant": return "sql_variant";
                default: return null;
            }
        }

        public void Dispose()
        {
            Rollback();
            conn.Dispose();
        }
    }
}
