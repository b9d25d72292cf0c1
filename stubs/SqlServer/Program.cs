// Stand-in for SQL Server: listens for TDS on 127.0.0.1 and runs every statement on a SQLite file.
// Usage: dotnet SqlServer.dll --port 14330 --db /path/standin.db [--schema Schema.sql]
// --schema runs the script at start-up, batch by batch between GO lines as sqlcmd does.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using System.Threading;

namespace SqlServerStandIn
{
    static class Program
    {
        static int Main(string[] args)
        {
            var options = new Dictionary<string, string>();
            for (var i = 0; i + 1 < args.Length; i += 2)
            {
                options[args[i].TrimStart('-')] = args[i + 1];
            }

            if (!options.TryGetValue("port", out var port) || !options.TryGetValue("db", out var database))
            {
                Console.Error.WriteLine("usage: SqlServer --port PORT --db DBFILE [--schema SCRIPT]");
                return 2;
            }

            if (options.TryGetValue("schema", out var schema))
            {
                using (var engine = new SqlEngine(database))
                {
                    foreach (var batch in Regex.Split(File.ReadAllText(schema), @"^\s*GO\s*$", RegexOptions.Multiline | RegexOptions.IgnoreCase))
                    {
                        engine.Execute(batch, new Dictionary<string, object>(), new List<Result>());
                    }
                }
            }

            var listener = new TcpListener(IPAddress.Loopback, int.Parse(port));
            listener.Start();
            Console.WriteLine("SQL Server stand-in listening on 127.0.0.1:" + port + ", database " + database);
            while (true)
            {
                var client = listener.AcceptTcpClient();
                client.NoDelay = true;
                new Thread(() => new TdsSession(client, database).Run()) { IsBackground = true }.Start();
            }
        }
    }
}
