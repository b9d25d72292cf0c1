using System;
using System.Data.SqlClient;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using Xunit;

namespace Acquire.Tests.Database
{
    /// <summary>
    /// Starts the SQL Server stand-in (stubs/SqlServer) on a free port of 127.0.0.1 with a fresh
    /// database file that has Acquire.Library/Database/Schema.sql applied, and stops it at the end.
    /// Use it as a class fixture for a database of the class's own, or through the collection below.
    /// </summary>
    public sealed class SqlServerFixture : IDisposable
    {
        private readonly Process server;
        private readonly string databaseFile;

        public SqlServerFixture()
        {
            var root = FindRoot();
            // The tests project references the stand-in so that it is built first; whichever
            // configuration was built last is taken.
            var dll = new[] { "Debug", "Release" }
                .Select(x => Path.Combine(root, "stubs", "SqlServer", "bin", x, "net10.0", "SqlServer.dll"))
                .Where(File.Exists)
                .OrderByDescending(File.GetLastWriteTimeUtc)
                .FirstOrDefault() ?? throw new InvalidOperationException("The SQL Server stand-in is not built: dotnet build stubs/SqlServer");
            var schema = Path.Combine(root, "Acquire.Library", "Database", "Schema.sql");
            var port = FreePort();
            databaseFile = Path.Combine(Path.GetTempPath(), "Acquire.Tests." + Guid.NewGuid().ToString("N") + ".db");
            server = Process.Start(new ProcessStartInfo("dotnet", $"\"{dll}\" --port {port} --db \"{databaseFile}\" --schema \"{schema}\"")
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
            });

            // The stand-in writes its one line once the schema is in and it listens.
            var line = server.StandardOutput.ReadLine();
            if (line == null || !line.Contains("listening"))
            {
                throw new InvalidOperationException("The SQL Server stand-in did not start: " + server.StandardError.ReadToEnd());
            }

            ConnectionString = $"Server=127.0.0.1,{port};Database=Acquire;User Id=sa;Password=standin";
        }

        /// <summary>SQL authentication over TCP, as System.Data.SqlClient under Mono takes it.</summary>
        public string ConnectionString { get; }

        public void Dispose()
        {
            SqlConnection.ClearAllPools();
            if (!server.HasExited)
            {
                server.Kill();
            }

            server.WaitForExit(10000);
            server.Dispose();
            foreach (var file in new[] { databaseFile, databaseFile + "-wal", databaseFile + "-shm" })
            {
                File.Delete(file);
            }
        }

        internal static string FindRoot()
        {
            for (var dir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory); dir != null; dir = dir.Parent)
            {
                if (Directory.Exists(Path.Combine(dir.FullName, "stubs", "SqlServer")))
                {
                    return dir.FullName;
                }
            }

            throw new InvalidOperationException("stubs/SqlServer was not found above " + AppDomain.CurrentDomain.BaseDirectory);
        }

        internal static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }
    }

    /// <summary>Test classes marked [Collection(SqlServerCollection.Name)] share one stand-in.</summary>
    [CollectionDefinition(Name)]
    public class SqlServerCollection : ICollectionFixture<SqlServerFixture>
    {
        public const string Name = "SQL Server stand-in";
    }
}
