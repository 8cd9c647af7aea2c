// Stands in for SQL Server, which cannot be had on this machine: a small TDS server that Mono's own
// System.Data.SqlClient (used by EF6's SqlServer provider and by the project's SqlCommand code) connects to,
// running what it receives on SQLite (Microsoft.Data.Sqlite), one database file per Initial Catalog. It was
// written from the TDS protocol and from what its callers send; it is not a real SQL Server and supports only
// what the project's code and its database script use: login, SQL batches, sp_executesql and stored
// procedures (parameters, OUTPUT parameters, return status), transactions, errors, and the T-SQL that EF6
// generates, translated for SQLite, with result columns typed as SQL Server would type them.
//
//   dotnet SqlServer.dll --port 14330 --data <folder> [--init <catalog>=<script.sql> ...] [--verbose]
//
// It listens on 127.0.0.1 only. Each catalog is the file <folder>/<catalog>.db, made empty on first login.
// --init runs a T-SQL script (batches split by GO lines) on the catalog when its file does not exist yet,
// before serving; a failing script leaves no file and stops the program. --verbose prints each statement
// as it is run in SQLite. It prints "listening on 127.0.0.1:<port>" once it serves, and runs until killed.
// Clients connect with: Data Source=127.0.0.1,<port>;Initial Catalog=<catalog>;User ID=sa;Password=x;Encrypt=False
// (any user and password are accepted).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using System.Threading;
using Microsoft.Data.Sqlite;

namespace TelleNo.Stubs.SqlServer
{
    public static class Program
    {
        sealed class NoResults : IResultSink
        {
            public void Rows(List<ResultColumn> columns, List<object[]> rows, bool count) { }
            public void Affected(ushort command, long count) { }
        }

        public static int Main(string[] args)
        {
            int port = 14330;
            string data = null;
            var inits = new List<KeyValuePair<string, string>>();
            for (int i = 0; i < args.Length; i++)
            {
                string value = i + 1 < args.Length ? args[i + 1] : null;
                switch (args[i])
                {
                    case "--port":
                        port = int.Parse(value);
                        i++;
                        break;
                    case "--data":
                        data = value;
                        i++;
                        break;
                    case "--init":
                        {
                            int equals = value == null ? -1 : value.IndexOf('=');
                            if (equals <= 0)
                                return Usage();
                            inits.Add(new KeyValuePair<string, string>(value.Substring(0, equals), value.Substring(equals + 1)));
                            i++;
                            break;
                        }
                    case "--verbose":
                        Session.Verbose = true;
                        break;
                    default:
                        return Usage();
                }
            }
            if (data == null)
                return Usage();
            data = Path.GetFullPath(data);
            Directory.CreateDirectory(data);
            foreach (var init in inits)
            {
                if (!Initialize(data, init.Key, init.Value))
                    return 1;
            }
            var listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            Console.WriteLine("listening on 127.0.0.1:" + port);
            int spid = 50;
            while (true)
            {
                TcpClient client = listener.AcceptTcpClient();
                client.NoDelay = true;
                var connection = new TdsConnection(client, data, Interlocked.Increment(ref spid));
                new Thread(connection.Run) { IsBackground = true }.Start();
            }
        }

        static int Usage()
        {
            Console.Error.WriteLine("usage: SqlServer --port <port> --data <folder> [--init <catalog>=<script.sql> ...] [--verbose]");
            return 2;
        }

        /// <summary>Runs the script on a new catalog; false (and no file left) when it fails.</summary>
        static bool Initialize(string data, string catalog, string script)
        {
            string file = Path.Combine(data, catalog + ".db");
            if (File.Exists(file))
                return true;
            try
            {
                using (var session = new Session(data, catalog))
                {
                    session.Begin();
                    foreach (string batch in Regex.Split(File.ReadAllText(script), @"^\s*GO\s*$", RegexOptions.Multiline | RegexOptions.IgnoreCase))
                    {
                        if (batch.Trim().Length > 0)
                            session.ExecuteBatch(batch, new Dictionary<string, Variable>(StringComparer.OrdinalIgnoreCase), new NoResults());
                    }
                    session.Commit();
                }
                Console.WriteLine("created " + catalog + " from " + script);
                return true;
            }
            catch (Exception e) when (e is SqlError || e is IOException || e is SqliteException)
            {
                Console.Error.WriteLine("--init " + catalog + "=" + script + " failed: " + e.Message);
                foreach (string suffix in new[] { "", "-wal", "-shm" })
                    File.Delete(file + suffix);
                return false;
            }
        }
    }
}
