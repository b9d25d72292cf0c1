// Stand-in for SQL Server: turns the T-SQL that the service sends into statements SQLite can run.
// Only what SQLite cannot take is rewritten; everything else passes through as written.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;

namespace SqlServerStandIn
{
    /// <summary>
    /// One statement of a batch: SQLite text to run, or an IF whose condition picks a branch.
    /// </summary>
    class Statement
    {
        public string Sql;          // null for a statement that only needs a DONE (CREATE SCHEMA)
        public string Verb;         // first word, lower case, for the DONE token
        public string Condition;    // set for IF ... ELSE
        public List<Statement> Then = new List<Statement>(), Else = new List<Statement>();
    }

    static class SqlTranslator
    {
        class Tok
        {
            public char Kind;       // ' ' space or comment, 's' string, 'i' word or identifier, 'n' number, 'v' @variable, 'p' punctuation
            public string Text;
            public Tok(char kind, string text) { Kind = kind; Text = text; }
            public string Name => Kind == 'i' && (Text[0] == '[' || Text[0] == '"') ? Text.Substring(1, Text.Length - 2) : Text;
            public bool Is(string word) => Kind == 'i' && Text[0] != '[' && Text[0] != '"' && string.Equals(Text, word, StringComparison.OrdinalIgnoreCase);
        }

        // Words that end the condition of an IF, because the statement of its branch starts there.
        static readonly string[] StartWords = { "select", "insert", "update", "delete", "set", "exec", "execute", "begin", "return", "print", "declare", "create", "drop", "if" };
        static readonly string[] CharTypes = { "nvarchar", "varchar", "nchar", "char", "ntext", "text" };
        static readonly string[] Comparisons = { "=", "<", ">", "<=", ">=", "<>", "!=" };

        /// <summary>
        /// Splits a batch at its semicolons and translates each statement. A CREATE SCHEMA adds its
        /// name to schemas, whose tables live in SQLite as one table named "schema.table".
        /// </summary>
        public static List<Statement> Translate(string tsql, HashSet<string> schemas)
        {
            var result = new List<Statement>();
            var current = new List<Tok>();
            var depth = 0;
            foreach (var t in Tokenize(tsql))
            {
                depth += t.Text == "(" ? 1 : t.Text == ")" ? -1 : 0;
                if (t.Kind == 'p' && t.Text == ";" && depth == 0)
                {
                    AddStatement(result, current, schemas);
                    current = new List<Tok>();
                }
                else
                {
                    current.Add(t);
                }
            }

            AddStatement(result, current, schemas);
            return result;
        }

        static void AddStatement(List<Statement> list, List<Tok> toks, HashSet<string> schemas)
        {
            toks = Trim(toks);
            if (toks.Count > 0)
            {
                list.Add(Parse(toks, schemas));
            }
        }

        static Statement Parse(List<Tok> t, HashSet<string> schemas)
        {
            if (t[0].Is("if"))
            {
                // IF <condition> <statement> [ELSE <statement>]: the condition runs as a SELECT of
                // its own and the engine then runs one branch.
                int depth = 0, k;
                for (k = 1; k < t.Count; k++)
                {
                    depth += t[k].Text == "(" ? 1 : t[k].Text == ")" ? -1 : 0;
                    if (depth == 0 && k > 1 && StartWords.Any(t[k].Is))
                    {
                        break;
                    }
                }

                var e = FindElse(t, k);
                var st = new Statement { Condition = Emit(Rewrite(Trim(t.GetRange(1, k - 1)), schemas)) };
                AddStatement(st.Then, t.GetRange(k, e - k), schemas);
                if (e < t.Count)
                {
                    AddStatement(st.Else, t.GetRange(e + 1, t.Count - e - 1), schemas);
                }

                return st;
            }

            var words = t.Where(x => x.Kind != ' ').ToList();
            if (words.Count == 3 && words[0].Is("create") && words[1].Is("schema"))
            {
                lock (schemas)
                {
                    schemas.Add(words[2].Name);
                }

                return new Statement { Verb = "create" };
            }

            return new Statement { Sql = Emit(Rewrite(t, schemas)), Verb = t[0].Text.ToLowerInvariant() };
        }

        // The ELSE of an IF at bracket depth 0.
        static int FindElse(List<Tok> t, int from)
        {
            var depth = 0;
            for (var j = from; j < t.Count; j++)
            {
                depth += t[j].Text == "(" ? 1 : t[j].Text == ")" ? -1 : 0;
                if (t[j].Is("else") && depth == 0)
                {
                    return j;
                }
            }

            return t.Count;
        }

        static List<Tok> Rewrite(List<Tok> input, HashSet<string> schemas)
        {
            var t = AliasQualifiedColumns(input);
            var o = new List<Tok>();
            var create = t.Count > 0 && t[0].Is("create");
            var identity = false;
            var collateAfter = -1;
            for (var i = 0; i < t.Count; i++)
            {
                var k = t[i];
                var n = Next(t, i);
                var m = n >= 0 ? Next(t, n) : -1;
                if (k.Kind == 'i' && n >= 0 && t[n].Text == "." && m >= 0 && t[m].Kind == 'i')
                {
                    // [dbo].[X] is the table X; [S].[X] of another schema is the table "S.X".
                    if (string.Equals(k.Name, "dbo", StringComparison.OrdinalIgnoreCase))
                    {
                        i = n;
                        continue;
                    }

                    bool known;
                    lock (schemas)
                    {
                        known = schemas.Contains(k.Name);
                    }

                    if (known)
                    {
                        o.Add(new Tok('i', "[" + k.Name + "." + t[m].Name + "]"));
                        i = m;
                        continue;
                    }
                }

                var before = o.LastOrDefault(x => x.Kind != ' ');
                if (k.Kind == 's' && before != null && Comparisons.Contains(before.Text)
                    && DateTime.TryParseExact(k.Text.Trim('\''), "M/d/yyyy H:mm:ss", CultureInfo.InvariantCulture, DateTimeStyles.None, out var date))
                {
                    // SQL Server reads '06/15/2024 10:00:00' as a datetime (us_english); SQLite
                    // compares text, so the literal takes the stored form.
                    o.Add(new Tok('s', "'" + date.ToString(SqlEngine.DateFormat, CultureInfo.InvariantCulture) + "'"));
                    continue;
                }

                if (k.Is("identity") && n >= 0 && t[n].Text == "(")
                {
                    // int IDENTITY(1,1) ... PRIMARY KEY becomes SQLite's own row id column.
                    if (before != null && before.Is("int"))
                    {
                        before.Text = "INTEGER";
                    }

                    identity = true;
                    i = Close(t, n);
                    continue;
                }

                if (k.Text == ")" && before != null && before.Text == "(" && o.Count > 1 && o.Take(o.Count - 1).LastOrDefault(x => x.Kind != ' ')?.Is("in") == true)
                {
                    // SQLite takes an empty IN list; SQL Server refuses it.
                    throw new SqlError(102, "Incorrect syntax near ')'.");
                }

                if (k.Is("max") && before != null && before.Text == "(" && n >= 0 && t[n].Text == ")")
                {
                    // nvarchar(max): SQLite takes only numbers in a type's brackets.
                    o.Add(new Tok('n', "-1"));
                    continue;
                }

                o.Add(k);
                if (identity && k.Is("key"))
                {
                    o.Add(new Tok(' ', " AUTOINCREMENT"));
                    identity = false;
                }

                if (create && CharTypes.Any(k.Is))
                {
                    // Text compares case-insensitively, as under SQL Server's default collation.
                    collateAfter = n >= 0 && t[n].Text == "(" ? Close(t, n) : i;
                }

                if (i == collateAfter)
                {
                    o.Add(new Tok(' ', " COLLATE NOCASE"));
                }
            }

            return o;
        }

        /// <summary>
        /// Gives a select item such as [dbo].[T].[C] the alias C. SQL Server lets ORDER BY [C] name
        /// it; SQLite calls that ambiguous when a joined table has a column C too.
        /// </summary>
        static List<Tok> AliasQualifiedColumns(List<Tok> input)
        {
            var o = new List<Tok>(input);
            for (var s = 0; s < o.Count; s++)
            {
                if (!o[s].Is("select"))
                {
                    continue;
                }

                int depth = 0, start = s + 1;
                for (var j = s + 1; j <= o.Count; j++)
                {
                    var end = j == o.Count || (depth == 0 && o[j].Text == ")");
                    if (!end)
                    {
                        depth += o[j].Text == "(" ? 1 : o[j].Text == ")" ? -1 : 0;
                    }

                    if (!end && !(depth == 0 && (o[j].Text == "," || o[j].Is("from"))))
                    {
                        continue;
                    }

                    var item = Enumerable.Range(start, j - start).Where(x => o[x].Kind != ' ').ToList();
                    if (item.Count >= 3 && item.Count % 2 == 1
                        && item.Select((x, p) => p % 2 == 0 ? o[x].Kind == 'i' : o[x].Text == ".").All(b => b))
                    {
                        o.Insert(item.Last() + 1, new Tok(' ', " AS [" + o[item.Last()].Name + "]"));
                        j++;
                    }

                    if (end || o[j].Is("from"))
                    {
                        break;
                    }

                    start = j + 1;
                }
            }

            return o;
        }

        static List<Tok> Tokenize(string sql)
        {
            var list = new List<Tok>();
            var i = 0;
            while (i < sql.Length)
            {
                var c = sql[i];
                var start = i;
                char kind;
                if (char.IsWhiteSpace(c))
                {
                    while (i < sql.Length && char.IsWhiteSpace(sql[i])) i++;
                    kind = ' ';
                }
                else if (c == '-' && At(sql, i + 1, '-'))
                {
                    while (i < sql.Length && sql[i] != '\n') i++;
                    kind = ' ';
                }
                else if (c == '\'' || ((c == 'N' || c == 'n') && At(sql, i + 1, '\'')))
                {
                    // N'text' is plain 'text' to SQLite.
                    start = c == '\'' ? i : ++i;
                    i = Quoted(sql, i, '\'');
                    kind = 's';
                }
                else if (c == '[' || c == '"')
                {
                    i = Quoted(sql, i, c == '[' ? ']' : '"');
                    kind = 'i';
                }
                else if (char.IsLetter(c) || c == '_' || c == '@' || c == '#')
                {
                    while (i < sql.Length && (char.IsLetterOrDigit(sql[i]) || "_@#$".IndexOf(sql[i]) >= 0)) i++;
                    kind = c == '@' ? 'v' : 'i';
                }
                else if (char.IsDigit(c))
                {
                    while (i < sql.Length && (char.IsLetterOrDigit(sql[i]) || sql[i] == '.')) i++;
                    kind = 'n';
                }
                else
                {
                    i += i + 1 < sql.Length && "<>!".IndexOf(c) >= 0 && "=>".IndexOf(sql[i + 1]) >= 0 ? 2 : 1;
                    kind = 'p';
                }

                list.Add(new Tok(kind, sql.Substring(start, i - start)));
            }

            return list;
        }

        static bool At(string s, int i, char c) => i < s.Length && s[i] == c;

        static int Quoted(string s, int i, char close)
        {
            for (i++; i < s.Length; i++)
            {
                if (s[i] == close)
                {
                    if (At(s, i + 1, close))
                    {
                        i++;
                        continue;
                    }

                    return i + 1;
                }
            }

            return i;
        }

        static int Next(List<Tok> t, int i)
        {
            for (i++; i < t.Count; i++)
            {
                if (t[i].Kind != ' ') return i;
            }

            return -1;
        }

        // Index of the bracket that closes the one at open.
        static int Close(List<Tok> t, int open)
        {
            var depth = 0;
            for (var i = open; i < t.Count; i++)
            {
                depth += t[i].Text == "(" ? 1 : t[i].Text == ")" ? -1 : 0;
                if (depth == 0) return i;
            }

            return t.Count - 1;
        }

        static List<Tok> Trim(List<Tok> t)
        {
            var a = t.FindIndex(x => x.Kind != ' ');
            var b = t.FindLastIndex(x => x.Kind != ' ');
            return a < 0 ? new List<Tok>() : t.GetRange(a, b - a + 1);
        }

        static string Emit(List<Tok> t)
        {
            var sb = new StringBuilder();
            foreach (var k in t) sb.Append(k.Text);
            return sb.ToString();
        }
    }
}
