// Stands in for SQL Server (a TDS server on SQLite): written from the TDS protocol (MS-TDS, version 7.4) and
// from what its callers send, not a real SQL Server. This file: one client connection - packets,
// PRELOGIN (no encryption), LOGIN7, then SQL batches, RPC requests (sp_executesql and stored procedures,
// with OUTPUT parameters and return status), transaction manager requests and attentions.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using Microsoft.Data.Sqlite;

namespace TelleNo.Stubs.SqlServer
{
    sealed class TdsConnection
    {
        const byte SqlBatch = 1, Rpc = 3, TabularResult = 4, Attention = 6, TransactionManager = 14, Login7 = 16, PreLogin = 18;
        const int ExecuteSqlProcId = 10;

        readonly TcpClient client;
        readonly Stream stream;
        readonly string dataDirectory;
        readonly int spid;
        Session session;
        int packetSize = 4096;
        long transaction;

        sealed class Parameter
        {
            public string Name;
            public SqlType Type;
            public object Value;
            public bool Output;
        }

        sealed class Sink : IResultSink
        {
            readonly TdsWriter writer;
            readonly byte done;

            public Sink(TdsWriter writer, bool inProcedure)
            {
                this.writer = writer;
                done = inProcedure ? TdsToken.DoneInProc : TdsToken.Done;
            }

            public void Rows(List<ResultColumn> columns, List<object[]> rows, bool count)
            {
                writer.ColMetadata(columns);
                foreach (object[] row in rows)
                    writer.Row(columns, row);
                writer.Done(done, (ushort)(TdsToken.DoneMore | (count ? TdsToken.DoneCount : 0)), TdsToken.Select, count ? rows.Count : 0);
            }

            public void Affected(ushort command, long count)
            {
                writer.Done(done, (ushort)(TdsToken.DoneMore | (count >= 0 ? TdsToken.DoneCount : 0)), command, Math.Max(count, 0));
            }
        }

        public TdsConnection(TcpClient client, string dataDirectory, int spid)
        {
            this.client = client;
            this.dataDirectory = dataDirectory;
            this.spid = spid;
            stream = client.GetStream();
        }

        public void Run()
        {
            try
            {
                byte type, status;
                if (Read(out type, out status) == null || type != PreLogin)
                    return;
                Send(PreLoginResponse());
                byte[] login = Read(out type, out status);
                if (login == null || type != Login7 || !Login(login))
                    return;
                while (true)
                {
                    byte[] message = Read(out type, out status);
                    if (message == null)
                        return;
                    if ((status & 0x18) != 0)
                        session.Reset((status & 0x10) != 0);
                    switch (type)
                    {
                        case SqlBatch:
                            Batch(message);
                            break;
                        case Rpc:
                            RemoteProcedureCall(message);
                            break;
                        case TransactionManager:
                            TransactionRequest(message);
                            break;
                        case Attention:
                            {
                                var writer = new TdsWriter();
                                writer.Done(TdsToken.Done, TdsToken.DoneAttention, 0, 0);
                                Send(writer.ToArray());
                                break;
                            }
                        default:
                            {
                                var writer = new TdsWriter();
                                // Bulk load (packet type 7) and other packet types are refused
                                // here; SQL Server accepts bulk load.
                                writer.Error(new SqlError(4002, "The incoming tabular data stream (TDS) protocol stream is incorrect: packet type " + type + "."), null);
                                writer.Done(TdsToken.Done, TdsToken.DoneError, 0, 0);
                                Send(writer.ToArray());
                                break;
                            }
                    }
                }
            }
            catch (IOException)
            {
            }
            catch (Exception e)
            {
                Console.Error.WriteLine("connection " + spid + ": " + e);
            }
            finally
            {
                if (session != null)
                    session.Dispose();
                client.Dispose();
            }
        }

        // ---- packets ----

        bool ReadExactly(byte[] buffer, int count)
        {
            int read = 0;
            while (read < count)
            {
                int n = stream.Read(buffer, read, count - read);
                if (n == 0)
                    return false;
                read += n;
            }
            return true;
        }

        /// <summary>A whole message (packets up to the one marked end of message); null when the client has gone.</summary>
        byte[] Read(out byte type, out byte status)
        {
            type = 0;
            status = 0;
            var message = new MemoryStream();
            var header = new byte[8];
            bool first = true;
            while (true)
            {
                if (!ReadExactly(header, 8))
                    return null;
                if (first)
                {
                    type = header[0];
                    status = header[1];
                    first = false;
                }
                int length = (header[2] << 8) | header[3];
                var body = new byte[Math.Max(0, length - 8)];
                if (!ReadExactly(body, body.Length))
                    return null;
                message.Write(body, 0, body.Length);
                if ((header[1] & 0x01) != 0)
                    return message.ToArray();
            }
        }

        void Send(byte[] payload)
        {
            int offset = 0;
            byte packet = 1;
            int chunkSize = packetSize - 8;
            do
            {
                int count = Math.Min(chunkSize, payload.Length - offset);
                bool last = offset + count >= payload.Length;
                var buffer = new byte[count + 8];
                buffer[0] = TabularResult;
                buffer[1] = (byte)(last ? 0x01 : 0x00);
                buffer[2] = (byte)((count + 8) >> 8);
                buffer[3] = (byte)(count + 8);
                buffer[4] = (byte)(spid >> 8);
                buffer[5] = (byte)spid;
                buffer[6] = packet++;
                Buffer.BlockCopy(payload, offset, buffer, 8, count);
                stream.Write(buffer, 0, buffer.Length);
                offset += count;
            } while (offset < payload.Length);
            stream.Flush();
        }

        // ---- login ----

        static byte[] PreLoginResponse()
        {
            // options: VERSION, ENCRYPTION (NOT_SUP: no TLS), INSTOPT, THREADID (empty), MARS (off)
            byte[][] values =
            {
                new byte[] { 11, 0, 0x08, 0x34, 0, 0 },
                new byte[] { 0x02 },
                new byte[] { 0 },
                new byte[0],
                new byte[] { 0 },
            };
            var response = new MemoryStream();
            int offset = values.Length * 5 + 1;
            for (int i = 0; i < values.Length; i++)
            {
                response.WriteByte((byte)i);
                response.WriteByte((byte)(offset >> 8));
                response.WriteByte((byte)offset);
                response.WriteByte(0);
                response.WriteByte((byte)values[i].Length);
                offset += values[i].Length;
            }
            response.WriteByte(0xFF);
            foreach (byte[] value in values)
                response.Write(value, 0, value.Length);
            return response.ToArray();
        }

        bool Login(byte[] login)
        {
            // Only the packet size and database name are taken from LOGIN7. User name, password
            // and the other fields are ignored, so any login succeeds, while SQL Server
            // authenticates it.
            int requested = BitConverter.ToInt32(login, 8);
            int databaseOffset = BitConverter.ToUInt16(login, 68), databaseLength = BitConverter.ToUInt16(login, 70);
            string database = Encoding.Unicode.GetString(login, databaseOffset, databaseLength * 2);
            var writer = new TdsWriter();
            try
            {
                session = new Session(dataDirectory, database);
            }
            catch (Exception e) when (e is SqlError || e is SqliteException)
            {
                var error = e as SqlError ?? new SqlError(4060, "Cannot open database \"" + database + "\" requested by the login. The login failed. " + e.Message, 11);
                Console.Error.WriteLine("login: " + error.Message);
                writer.Error(error, null);
                writer.Done(TdsToken.Done, TdsToken.DoneError, 0, 0);
                Send(writer.ToArray());
                return false;
            }
            int size = requested >= 512 && requested <= 32767 ? requested : 4096;
            writer.EnvChange(1, session.Catalog, "master");
            writer.EnvChange(7, TdsToken.Collation, new byte[0]);
            writer.EnvChange(4, size.ToString(), "4096");
            writer.LoginAck();
            writer.Done(TdsToken.Done, 0, 0, 0);
            Send(writer.ToArray());
            packetSize = size;
            return true;
        }

        // ---- requests ----

        void Batch(byte[] message)
        {
            var reader = new TdsReader(message);
            reader.SkipAllHeaders();
            string sql = Encoding.Unicode.GetString(message, reader.Position, message.Length - reader.Position);
            var writer = new TdsWriter();
            try
            {
                session.ExecuteBatch(sql, new Dictionary<string, Variable>(StringComparer.OrdinalIgnoreCase), new Sink(writer, false));
            }
            catch (SqlError e)
            {
                writer.Error(e, null);
                writer.Done(TdsToken.Done, TdsToken.DoneError, 0, 0);
            }
            writer.EndResponse();
            Send(writer.ToArray());
        }

        static string ObjectName(string name)
        {
            // Schema and database parts are dropped, so procedures with the same name in different
            // schemas are not told apart, unlike SQL Server.
            return name.Split('.').Last().Trim('[', ']', '"');
        }

        void RemoteProcedureCall(byte[] message)
        {
            var reader = new TdsReader(message);
            reader.SkipAllHeaders();
            var writer = new TdsWriter();
            while (!reader.AtEnd)
            {
                string name = null;
                int procId = 0;
                var parameters = new List<Parameter>();
                try
                {
                    int nameLength = reader.UShort();
                    if (nameLength == 0xFFFF)
                        procId = reader.UShort();
                    else
                        name = ObjectName(reader.Unicode(nameLength));
                    reader.UShort();    // option flags
                    while (!reader.AtEnd && reader.Peek() != 0xFF && reader.Peek() != 0xFE && reader.Peek() != 0x80)
                    {
                        var parameter = new Parameter { Name = reader.BVarChar() };
                        parameter.Output = (reader.Byte() & 0x01) != 0;
                        parameter.Value = reader.TypedValue(out parameter.Type);
                        parameters.Add(parameter);
                    }
                    if (!reader.AtEnd)
                        reader.Byte();  // batch separator
                    int status = Call(name, procId, parameters, writer);
                    writer.ReturnStatus(status);
                    for (int i = 0; i < parameters.Count; i++)
                    {
                        if (parameters[i].Output)
                            writer.ReturnValue(i, parameters[i].Name, parameters[i].Type, parameters[i].Value);
                    }
                    writer.Done(TdsToken.DoneProc, (ushort)(reader.AtEnd ? 0 : TdsToken.DoneMore), 0, 0);
                }
                catch (SqlError e)
                {
                    writer.Error(e, name);
                    writer.Done(TdsToken.DoneProc, TdsToken.DoneError, 0, 0);
                    break;
                }
            }
            Send(writer.ToArray());
        }

        int Call(string name, int procId, List<Parameter> parameters, TdsWriter writer)
        {
            var sink = new Sink(writer, true);
            if (procId == ExecuteSqlProcId || string.Equals(name, "sp_executesql", StringComparison.OrdinalIgnoreCase))
            {
                if (parameters.Count == 0 || !(parameters[0].Value is string))
                    throw new SqlError(214, "Procedure expects parameter '@statement' of type 'ntext/nchar/nvarchar'.");
                var variables = new Dictionary<string, Variable>(StringComparer.OrdinalIgnoreCase);
                // The second parameter, the @params declaration, is never read. Variable types
                // come from each parameter's TDS type instead, while SQL Server checks the
                // parameters against that declaration.
                for (int i = 2; i < parameters.Count; i++)
                    variables[parameters[i].Name.ToLowerInvariant()] = new Variable { Type = parameters[i].Type, Value = SqlType.ToStorage(parameters[i].Value) };
                session.ExecuteBatch((string)parameters[0].Value, variables, sink);
                for (int i = 2; i < parameters.Count; i++)
                {
                    if (parameters[i].Output)
                        parameters[i].Value = parameters[i].Type.FromStorage(variables[parameters[i].Name.ToLowerInvariant()].Value);
                }
                return 0;
            }
            // Any procedure id other than sp_executesql, such as sp_prepare, sp_execute or the
            // cursor procedures, ends here as not found. SQL Server runs them.
            if (name == null)
                throw new SqlError(2812, "Could not find stored procedure with id " + procId + ".");
            var arguments = parameters.Select(p => new KeyValuePair<string, Variable>(
                string.IsNullOrEmpty(p.Name) ? null : p.Name.ToLowerInvariant(),
                new Variable { Type = p.Type, Value = SqlType.ToStorage(p.Value) })).ToList();
            var outputs = new HashSet<int>(Enumerable.Range(0, parameters.Count).Where(i => parameters[i].Output));
            int status = session.ExecuteProcedure(name, arguments, outputs, sink);
            foreach (int i in outputs)
                parameters[i].Value = parameters[i].Type.FromStorage(arguments[i].Value.Value);
            return status;
        }

        void TransactionRequest(byte[] message)
        {
            var reader = new TdsReader(message);
            reader.SkipAllHeaders();
            int request = reader.UShort();
            var writer = new TdsWriter();
            try
            {
                switch (request)
                {
                    // The isolation level and transaction name in the request are not read.
                    case 5:     // TM_BEGIN_XACT
                        BeginTransaction(writer);
                        break;
                    case 7:     // TM_COMMIT_XACT
                    case 8:     // TM_ROLLBACK_XACT
                        {
                            if (!reader.AtEnd)
                                reader.BVarChar();
                            byte flags = reader.AtEnd ? (byte)0 : reader.Byte();
                            if (request == 7)
                                session.Commit();
                            else
                                session.Rollback();
                            writer.EnvChange((byte)(request == 7 ? 9 : 10), new byte[0], BitConverter.GetBytes(transaction));
                            if ((flags & 0x01) != 0)
                                BeginTransaction(writer);
                            break;
                        }
                    // Save points, promotion and distributed transaction requests are rejected,
                    // all of which SQL Server supports.
                    default:
                        throw new SqlError(8009, "Transaction manager request " + request + " is not supported by the SQL Server stand-in.");
                }
                writer.Done(TdsToken.Done, 0, 0, 0);
            }
            catch (SqlError e)
            {
                writer.Error(e, null);
                writer.Done(TdsToken.Done, TdsToken.DoneError, 0, 0);
            }
            catch (SqliteException e)
            {
                writer.Error(new SqlError(1222, e.Message), null);
                writer.Done(TdsToken.Done, TdsToken.DoneError, 0, 0);
            }
            Send(writer.ToArray());
        }

        void BeginTransaction(TdsWriter writer)
        {
            session.Begin();
            transaction++;
            writer.EnvChange(8, BitConverter.GetBytes(transaction), new byte[0]);
        }
    }
}
