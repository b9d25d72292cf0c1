// Stand-in for SQL Server: one client session of the TDS 7.4 protocol, in plain text (no TLS),
// answering what System.Data.SqlClient sends: prelogin, login, SQL batch, RPC (sp_executesql and
// sp_server_info), transaction manager requests and attention.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Numerics;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;

namespace SqlServerStandIn
{
    /// <summary>
    /// Reads one TDS message at a time, joining packets until one has the end-of-message bit, and
    /// hands it to a handler chosen by the message type. Each handler writes its reply tokens into
    /// the shared buffer through the writer, and Send then sends the buffer as one reply, split
    /// into packets. The packet size agreed at login is applied only after the login reply has gone
    /// out, so that reply still uses the starting size of 4096.
    /// </summary>
    class TdsSession
    {
        static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };   // SQL_Latin1_General_CP1_CI_AS
        static readonly DateTime Epoch = new DateTime(1900, 1, 1);
        static long transactions;

        readonly TcpClient client;
        readonly NetworkStream stream;
        readonly SqlEngine engine;
        readonly MemoryStream buffer = new MemoryStream();
        readonly BinaryWriter w;
        int packetSize = 4096;
        byte packetId;
        byte[] transaction = new byte[0];

        public TdsSession(TcpClient client, string database)
        {
            this.client = client;
            stream = client.GetStream();
            engine = new SqlEngine(database);
            w = new BinaryWriter(buffer);
        }

        public void Run()
        {
            try
            {
                while (true)
                {
                    var message = ReadMessage(out var type, out var status);
                    if (message == null)
                    {
                        break;
                    }

                    // RESETCONNECTION: a pooled connection is reused; an open transaction goes.
                    if ((status & 0x08) != 0)
                    {
                        // A reset here only rolls back the open transaction; SQL Server also
                        // returns the session's other state, such as SET options and temporary
                        // tables, to its state after login.
                        engine.Rollback();
                        EnvChange(18, new byte[0], new byte[0]);
                    }

                    switch (type)
                    {
                        case 0x12: PreLogin(); break;
                        case 0x10: Login(message); break;
                        case 0x01: Batch(message); break;
                        case 0x03: Rpc(message); break;
                        case 0x0E: TransactionRequest(message); break;
                        case 0x06: Done(0xFD, 0x20, 0, 0); Send(); break;
                        default: throw new InvalidDataException("unknown TDS message type " + type);
                    }
                }
            }
            catch (Exception ex) when (ex is IOException || ex is SocketException || ex is ObjectDisposedException)
            {
                // The client went away.
            }
            catch (Exception ex)
            {
                // A message this stand-in cannot read ends the session, not the server.
                Console.Error.WriteLine("TDS session closed: " + ex);
            }
            finally
            {
                engine.Dispose();
                client.Close();
            }
        }

        byte[] ReadMessage(out byte type, out byte status)
        {
            var data = new MemoryStream();
            type = status = 0;
            for (var first = true; ; first = false)
            {
                var header = ReadExact(8);
                if (header == null)
                {
                    return null;
                }

                if (first)
                {
                    type = header[0];
                    status = header[1];
                }

                var body = ReadExact(((header[2] << 8) | header[3]) - 8);
                if (body == null)
                {
                    return null;
                }

                data.Write(body, 0, body.Length);
                // Only the end-of-message bit counts; other packets may carry 0x04.
                if ((header[1] & 0x01) != 0)
                {
                    return data.ToArray();
                }
            }
        }

        byte[] ReadExact(int count)
        {
            var b = new byte[count];
            for (var n = 0; n < count;)
            {
                var got = stream.Read(b, n, count - n);
                if (got <= 0)
                {
                    return null;
                }

                n += got;
            }

            return b;
        }

        // Sends the buffered tokens as one message, split into packets of the agreed size.
        void Send()
        {
            var data = buffer.ToArray();
            buffer.SetLength(0);
            var pos = 0;
            do
            {
                var n = Math.Min(packetSize - 8, data.Length - pos);
                var last = pos + n >= data.Length;
                // Every packet carries the same fixed session id in bytes 4 and 5, where SQL
                // Server puts the id of each session.
                var header = new byte[] { 0x04, (byte)(last ? 1 : 0), (byte)((n + 8) >> 8), (byte)(n + 8), 0, 0x33, ++packetId, 0 };
                stream.Write(header, 0, 8);
                stream.Write(data, pos, n);
                pos += n;
            }
            while (pos < data.Length);
        }

        void PreLogin()
        {
            // VERSION, ENCRYPTION = not supported (the session stays in plain text), INSTOPT, MARS off.
            var options = new[] { (0, new byte[] { 15, 0, 0x07, 0xD0, 0, 0 }), (1, new byte[] { 2 }), (2, new byte[] { 0 }), (4, new byte[] { 0 }) };
            var offset = options.Length * 5 + 1;
            foreach (var (token, value) in options)
            {
                w.Write((byte)token);
                WriteBigEndian((ushort)offset);
                WriteBigEndian((ushort)value.Length);
                offset += value.Length;
            }

            w.Write((byte)0xFF);
            foreach (var (_, value) in options)
            {
                w.Write(value);
            }

            Send();
        }

        void Login(byte[] m)
        {
            // Any login is taken: the stand-in has no users of its own.
            var size = BitConverter.ToInt32(m, 8);
            int dbOffset = BitConverter.ToUInt16(m, 68), dbLength = BitConverter.ToUInt16(m, 70);
            // The database named at login is only echoed in the ENVCHANGE, while the engine keeps
            // the database given to the constructor; a name that does not exist does not fail the
            // login here, as it does on SQL Server.
            var database = dbLength > 0 ? Encoding.Unicode.GetString(m, dbOffset, dbLength * 2) : "master";
            EnvChange(1, database, "master");
            EnvChange(7, Collation, new byte[0]);
            var name = Encoding.Unicode.GetBytes("SQL Server stand-in");
            w.Write((byte)0xAD);
            w.Write((ushort)(1 + 4 + 1 + name.Length + 4));
            w.Write((byte)1);
            w.Write(new byte[] { 0x74, 0x00, 0x00, 0x04 });
            w.Write((byte)(name.Length / 2));
            w.Write(name);
            w.Write(new byte[] { 15, 0, 0x07, 0xD0 });
            EnvChange(4, size.ToString(CultureInfo.InvariantCulture), "4096");
            Done(0xFD, 0, 0, 0);
            Send();
            // The requested packet size is taken as it is, with no lower or upper bound, where SQL
            // Server keeps it within its own limits.
            packetSize = size;
        }

        void Batch(byte[] m)
        {
            var start = BitConverter.ToInt32(m, 0);     // ALL_HEADERS
            var sql = Encoding.Unicode.GetString(m, start, m.Length - start);
            Answer(false, results => engine.Execute(sql, new Dictionary<string, object>(), results));
        }

        void Rpc(byte[] m)
        {
            Answer(true, results =>
            {
                var r = new BinaryReader(new MemoryStream(m));
                r.BaseStream.Position = BitConverter.ToInt32(m, 0);
                var length = r.ReadUInt16();
                // Of the procedure ids, only 10 is recognized, and any other id gives an empty
                // name and so error 2812 below; SQL Server runs each of them, such as its cursor
                // procedures, and any stored procedure the database holds.
                var proc = length == 0xFFFF ? (r.ReadUInt16() == 10 ? "sp_executesql" : "") : Encoding.Unicode.GetString(r.ReadBytes(length * 2));
                proc = proc.Split('.').Last().Trim('[', ']');
                r.ReadUInt16();     // option flags
                var names = new List<string>();
                var flags = new List<byte>();
                var values = new List<object>();
                while (r.BaseStream.Position < m.Length)
                {
                    names.Add(Encoding.Unicode.GetString(r.ReadBytes(r.ReadByte() * 2)));
                    flags.Add(r.ReadByte());
                    values.Add(ReadValue(r));
                }

                if (string.Equals(proc, "sp_executesql", StringComparison.OrdinalIgnoreCase))
                {
                    // @stmt, @params (the declarations, not needed by SQLite), then the values.
                    var args = new Dictionary<string, object>();
                    for (var i = 2; i < values.Count; i++)
                    {
                        // Status 0x02, "default value", comes for Value = null: such a parameter
                        // has no default here, so SQL Server refuses the call.
                        if ((flags[i] & 0x02) != 0)
                        {
                            throw new SqlError(8178, "The parameterized query '(" + values[1] + ")" + values[0] + "' expects the parameter '" + names[i] + "', which was not supplied.");
                        }

                        args[names[i]] = values[i];
                    }

                    engine.Execute((string)values[0], args, results);
                }
                else if (string.Equals(proc, "sp_server_info", StringComparison.OrdinalIgnoreCase))
                {
                    results.Add(ServerInfo(values.Count > 0 ? values[0] : null));
                }
                else
                {
                    throw new SqlError(2812, "Could not find stored procedure '" + proc + "'.");
                }
            });
        }

        Result ServerInfo(object attributeId)
        {
            // Only attribute 2 is returned, so asking for any other id gives no rows; SQL Server's
            // sp_server_info returns a row for each of many attributes.
            var rows = new List<object[]>
            {
                new object[] { 2L, "DBMS_VER", "SQL Server stand-in - 15.0.2000 on SQLite " + engine.Version },
            };
            return new Result
            {
                Columns = new List<Column>
                {
                    new Column { Name = "ATTRIBUTE_ID", Type = "int" },
                    new Column { Name = "ATTRIBUTE_NAME", Type = "nvarchar" },
                    new Column { Name = "ATTRIBUTE_VALUE", Type = "nvarchar" },
                },
                Rows = rows.Where(x => attributeId == null || Convert.ToInt64(attributeId) == (long)x[0]).ToList(),
            };
        }

        void TransactionRequest(byte[] m)
        {
            var p = BitConverter.ToInt32(m, 0);
            var request = BitConverter.ToUInt16(m, p);
            var error = false;
            try
            {
                if (request == 5)
                {
                    BeginTransaction();
                }
                else if (request == 7 || request == 8)
                {
                    if (request == 7)
                    {
                        engine.Commit();
                    }
                    else
                    {
                        engine.Rollback();
                    }

                    EnvChange(request == 7 ? 9 : 10, new byte[0], transaction);
                    transaction = new byte[0];
                }
                else
                {
                    // Requests other than begin, commit and rollback, such as saving a transaction
                    // point, are refused here; SQL Server carries them out.
                    throw new SqlError(50000, "Transaction request " + request + " is not supported.");
                }
            }
            catch (Exception ex)
            {
                Error(ex);
                error = true;
            }

            Done(0xFD, error ? 0x02 : 0, 0, 0);
            Send();
        }

        void BeginTransaction()
        {
            engine.Begin();
            transaction = BitConverter.GetBytes(Interlocked.Increment(ref transactions));
            EnvChange(8, transaction, new byte[0]);
        }

        // Runs the work and sends its results; an error goes as an ERROR token, after the results
        // of the statements before it, and the session stays open.
        void Answer(bool rpc, Action<List<Result>> work)
        {
            var results = new List<Result>();
            Exception error = null;
            try
            {
                work(results);
            }
            catch (Exception ex)
            {
                error = ex;
            }

            foreach (var r in results)
            {
                WriteResult(r, rpc ? (byte)0xFF : (byte)0xFD);
            }

            if (error != null)
            {
                Error(error);
            }

            if (rpc)
            {
                w.Write((byte)0x79);    // RETURNSTATUS
                w.Write(error == null ? 0 : -6);
            }

            Done(rpc ? (byte)0xFE : (byte)0xFD, error == null ? 0 : 0x02, 0, 0);
            Send();
        }

        void WriteResult(Result r, byte done)
        {
            if (r.Columns == null)
            {
                var command = r.Verb == "insert" ? 0xC3 : r.Verb == "delete" ? 0xC4 : r.Verb == "update" ? 0xC5 : 0;
                Done(done, r.Count >= 0 ? 0x11 : 0x01, command, Math.Max(r.Count, 0));
                return;
            }

            // COLMETADATA: every column is sent nullable, so with the nullable (N) types.
            w.Write((byte)0x81);
            w.Write((ushort)r.Columns.Count);
            foreach (var c in r.Columns)
            {
                w.Write(0);             // user type
                w.Write((ushort)0x0001);
                switch (c.Type)
                {
                    case "int": case "smallint": w.Write((byte)0x26); w.Write((byte)IntSize(c.Type)); break;
                    case "bit": w.Write((byte)0x68); w.Write((byte)1); break;
                    case "datetime": w.Write((byte)0x6F); w.Write((byte)8); break;
                    case "numeric": w.Write(new byte[] { 0x6C, 17, 38, 0 }); break;
                    case "nvarchar": w.Write((byte)0xE7); w.Write((ushort)0xFFFF); w.Write(Collation); break;
                    case "varbinary": w.Write((byte)0xA5); w.Write((ushort)0xFFFF); break;
                    case "xml": w.Write((byte)0xF1); w.Write((byte)0); break;
                    case "sql_variant": w.Write((byte)0x62); w.Write(8016); break;
                }

                var name = Encoding.Unicode.GetBytes(c.Name);
                w.Write((byte)(name.Length / 2));
                w.Write(name);
            }

            foreach (var row in r.Rows)
            {
                w.Write((byte)0xD1);
                for (var i = 0; i < row.Length; i++)
                {
                    WriteValue(r.Columns[i].Type, row[i] is DBNull ? null : row[i]);
                }
            }

            Done(done, 0x11, 0xC1, r.Rows.Count);
        }

        void WriteValue(string type, object v)
        {
            switch (type)
            {
                case "int": case "smallint":
                    var size = IntSize(type);
                    w.Write((byte)(v == null ? 0 : size));
                    if (v != null)
                    {
                        var x = Convert.ToInt64(v, CultureInfo.InvariantCulture);
                        w.Write(BitConverter.GetBytes(x), 0, size);
                    }

                    break;
                case "bit":
                    w.Write((byte)(v == null ? 0 : 1));
                    if (v != null) w.Write((byte)(Convert.ToInt64(v, CultureInfo.InvariantCulture) != 0 ? 1 : 0));
                    break;
                case "datetime":
                    w.Write((byte)(v == null ? 0 : 8));
                    if (v != null)
                    {
                        var d = v is string s ? DateTime.Parse(s, CultureInfo.InvariantCulture) : Convert.ToDateTime(v, CultureInfo.InvariantCulture);
                        var days = (d.Date - Epoch).Days;
                        var ticks = (uint)Math.Round(d.TimeOfDay.TotalMilliseconds * 0.3);
                        w.Write(days);
                        w.Write(ticks);
                    }

                    break;
                case "numeric":
                    w.Write((byte)(v == null ? 0 : 17));
                    if (v != null)
                    {
                        var n = new BigInteger(Convert.ToDecimal(v, CultureInfo.InvariantCulture));
                        w.Write((byte)(n.Sign < 0 ? 0 : 1));
                        var bytes = BigInteger.Abs(n).ToByteArray();
                        w.Write(bytes.Concat(new byte[16]).Take(16).ToArray());
                    }

                    break;
                case "nvarchar": case "xml":
                    WritePlp(v == null ? null : Encoding.Unicode.GetBytes(Convert.ToString(v, CultureInfo.InvariantCulture)));
                    break;
                case "varbinary":
                    WritePlp(v == null ? null : v as byte[] ?? Encoding.UTF8.GetBytes(Convert.ToString(v, CultureInfo.InvariantCulture)));
                    break;
                case "sql_variant":
                    var variant = v == null ? new byte[0] : Variant(v);
                    w.Write(variant.Length);
                    w.Write(variant);
                    break;
            }
        }

        // A sql_variant value is kept as the bytes the client sent; one written by SQL text is
        // wrapped here as nvarchar.
        static byte[] Variant(object v)
        {
            switch (v)
            {
                case byte[] b: return b;
                default: return new byte[] { 0xE7, 7 }.Concat(Collation).Concat(BitConverter.GetBytes((ushort)8000))
                    .Concat(Encoding.Unicode.GetBytes(Convert.ToString(v, CultureInfo.InvariantCulture))).ToArray();
            }
        }

        void WritePlp(byte[] data)
        {
            if (data == null)
            {
                w.Write(ulong.MaxValue);
                return;
            }

            w.Write((ulong)data.Length);
            if (data.Length > 0)
            {
                w.Write(data.Length);
                w.Write(data);
            }

            w.Write(0);
        }

        static int IntSize(string type) => type == "int" ? 4 : 2;

        /// <summary>
        /// Reads one parameter's TYPE_INFO and value as the value SQLite stores: integers, bit as
        /// 0/1, datetime as text in SqlEngine.DateFormat, sql_variant as its bytes.
        /// </summary>
        static object ReadValue(BinaryReader r)
        {
            var type = r.ReadByte();
            switch (type)
            {
                case 0x26: case 0x68: case 0x6F:
                {
                    r.ReadByte();
                    var length = r.ReadByte();
                    switch (length == 0 ? 0 : type)
                    {
                        case 0: return null;
                        case 0x68: return (long)(r.ReadByte() != 0 ? 1 : 0);
                        case 0x6F: return DateText(r.ReadInt32(), r.ReadUInt32());
                        default: return length == 2 ? r.ReadInt16() : r.ReadInt32();
                    }
                }

                case 0xE7: case 0xA7: case 0xAD:
                {
                    var max = r.ReadUInt16();
                    var text = type != 0xAD;
                    if (text) r.ReadBytes(5);
                    byte[] data;
                    if (max == 0xFFFF)
                    {
                        data = ReadPlp(r);
                    }
                    else
                    {
                        var length = r.ReadUInt16();
                        data = length == 0xFFFF ? null : r.ReadBytes(length);
                    }

                    if (data == null || !text) return data;
                    return type == 0xE7 ? Encoding.Unicode.GetString(data) : Encoding.Latin1.GetString(data);
                }

                case 0xF1:
                {
                    r.ReadByte();       // schema present: the library sends none
                    var data = ReadPlp(r);
                    return data == null ? null : Encoding.Unicode.GetString(data).TrimStart('\uFEFF');
                }

                case 0x62:
                {
                    r.ReadUInt32();
                    var length = r.ReadInt32();
                    return length == 0 ? null : r.ReadBytes(length);
                }

                default: throw new SqlError(50000, "Parameter type 0x" + type.ToString("X2") + " is not supported.");
            }
        }

        static string DateText(int days, uint ticks) =>
            Epoch.AddDays(days).AddMilliseconds(Math.Round(ticks / 0.3)).ToString(SqlEngine.DateFormat, CultureInfo.InvariantCulture);

        static byte[] ReadPlp(BinaryReader r)
        {
            if (r.ReadUInt64() == ulong.MaxValue)
            {
                return null;
            }

            var data = new MemoryStream();
            for (var n = r.ReadInt32(); n != 0; n = r.ReadInt32())
            {
                data.Write(r.ReadBytes(n), 0, n);
            }

            return data.ToArray();
        }

        // SQLite's message for a missing table or column takes SQL Server's number and wording.
        void Error(Exception ex)
        {
            var number = ex is SqlError e ? e.Number : 50000;
            var message = ex.Message;
            var missing = Regex.Match(message, @"no such (table|column): ([^']+)");
            if (missing.Success)
            {
                number = missing.Groups[1].Value == "table" ? 208 : 207;
                message = (number == 208 ? "Invalid object name '" : "Invalid column name '") + missing.Groups[2].Value + "'.";
            }

            var text = Encoding.Unicode.GetBytes(message);
            // The server name and line number are fixed and the procedure name is always empty,
            // where SQL Server sends its own name and the line of the failing statement.
            var server = Encoding.Unicode.GetBytes("standin");
            w.Write((byte)0xAA);
            w.Write((ushort)(4 + 1 + 1 + 2 + text.Length + 1 + server.Length + 1 + 4));
            w.Write(number);
            w.Write((byte)1);       // state
            w.Write((byte)16);      // class: an error the client raises as SqlException
            w.Write((ushort)(text.Length / 2));
            w.Write(text);
            w.Write((byte)(server.Length / 2));
            w.Write(server);
            w.Write((byte)0);
            w.Write(1);
        }

        void Done(byte token, int status, int command, long count)
        {
            w.Write(token);
            w.Write((ushort)status);
            w.Write((ushort)command);
            w.Write(count);
        }

        void EnvChange(int type, string newValue, string oldValue)
        {
            var n = Encoding.Unicode.GetBytes(newValue);
            var o = Encoding.Unicode.GetBytes(oldValue);
            w.Write((byte)0xE3);
            w.Write((ushort)(3 + n.Length + o.Length));
            w.Write((byte)type);
            w.Write((byte)(n.Length / 2));
            w.Write(n);
            w.Write((byte)(o.Length / 2));
            w.Write(o);
        }

        void EnvChange(int type, byte[] newValue, byte[] oldValue)
        {
            w.Write((byte)0xE3);
            w.Write((ushort)(3 + newValue.Length + oldValue.Length));
            w.Write((byte)type);
            w.Write((byte)newValue.Length);
            w.Write(newValue);
            w.Write((byte)oldValue.Length);
            w.Write(oldValue);
        }

        void WriteBigEndian(ushort value)
        {
            w.Write((byte)(value >> 8));
            w.Write((byte)value);
        }
    }
}
