// Stand-in for Microsoft SQL Server: one client connection speaking TDS 7.4 (prelogin, login, SQL batch,
// RPC sp_executesql) whose statements run on MariaDB through MySqlConnector; not the real server.
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Net.Sockets;
using System.Numerics;
using System.Text;
using MySqlConnector;

namespace SqlServerStandIn
{
    class TdsSession
    {
        static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };
        static readonly DateTime Epoch = new DateTime(1900, 1, 1);
        readonly TcpClient _client;
        readonly NetworkStream _net;
        readonly string _mariaHost;
        readonly int _mariaPort;
        MySqlConnection _db;
        byte _packetId;

        public TdsSession(TcpClient client, string mariaHost, int mariaPort)
        {
            _client = client;
            _net = client.GetStream();
            _mariaHost = mariaHost;
            _mariaPort = mariaPort;
        }

        public void Run()
        {
            try
            {
                byte type;
                byte[] msg;
                while ((msg = ReadMessage(out type)) != null && Handle(type, msg)) { }
            }
            catch (IOException) { }
            catch (Exception e) { Console.WriteLine("Session error: " + e); }
            finally
            {
                _db?.Dispose();
                _client.Close();
            }
        }

        // ---- packets ----

        byte[] ReadMessage(out byte type)
        {
            type = 0;
            var body = new MemoryStream();
            var header = new byte[8];
            while (true)
            {
                if (!ReadFull(header)) return null;
                type = header[0];
                var data = new byte[((header[2] << 8) | header[3]) - 8];
                if (!ReadFull(data)) return null;
                body.Write(data, 0, data.Length);
                if ((header[1] & 0x01) != 0) return body.ToArray();
            }
        }

        bool ReadFull(byte[] buffer)
        {
            for (int done = 0, n; done < buffer.Length; done += n)
                if ((n = _net.Read(buffer, done, buffer.Length - done)) <= 0) return false;
            return true;
        }

        void Send(MemoryStream reply)
        {
            byte[] data = reply.ToArray();
            int pos = 0;
            do
            {
                // Replies are always cut into 4096-byte packets, whatever packet size the client
                // asked for at login; SQL Server uses the size agreed in the login exchange.
                int len = Math.Min(4096 - 8, data.Length - pos);
                bool last = pos + len >= data.Length;
                var packet = new byte[len + 8];
                packet[0] = 0x04;
                packet[1] = (byte)(last ? 0x01 : 0x00);
                packet[2] = (byte)((len + 8) >> 8);
                packet[3] = (byte)(len + 8);
                // The header's process id bytes hold the same fixed value in every session,
                // whereas SQL Server puts the session's own id there.
                packet[5] = 0x33;
                packet[6] = ++_packetId;
                Array.Copy(data, pos, packet, 8, len);
                _net.Write(packet, 0, packet.Length);
                pos += len;
            } while (pos < data.Length);
        }

        // ---- requests ----

        bool Handle(byte type, byte[] msg)
        {
            var reply = new MemoryStream();
            var w = new BinaryWriter(reply, Encoding.Unicode);
            bool keep = true;
            switch (type)
            {
                case 0x12: // PRELOGIN: VERSION and ENCRYPTION = not supported
                    w.Write(new byte[] { 0x00, 0x00, 0x0B, 0x00, 0x06, 0x01, 0x00, 0x11, 0x00, 0x01, 0xFF,
                                         0x10, 0x00, 0x0F, 0xA0, 0x00, 0x00, 0x02 });
                    break;
                case 0x10:
                    keep = Login(msg, w);
                    break;
                case 0x01: // SQLBatch: ALL_HEADERS then UTF-16 text
                    // The ALL_HEADERS block is skipped unread, so any transaction descriptor it
                    // carries has no effect here, whereas SQL Server reads and checks these
                    // headers.
                    int skip = BitConverter.ToInt32(msg, 0);
                    Execute(Encoding.Unicode.GetString(msg, skip, msg.Length - skip), new List<MySqlParameter>(), w);
                    break;
                case 0x03:
                    Rpc(msg, w);
                    break;
                case 0x06: // attention
                    Done(w, 0x0020, 0, 0);
                    break;
                default:
                    Done(w, 0, 0, 0);
                    break;
            }
            Send(reply);
            return keep;
        }

        bool Login(byte[] m, BinaryWriter w)
        {
            // Only the user name, password and database are read from the login record; the other
            // login fields (host, application, language, packet size) are ignored, which SQL
            // Server does not do.
            Func<int, string> str = at => Encoding.Unicode.GetString(m, BitConverter.ToUInt16(m, at), BitConverter.ToUInt16(m, at + 2) * 2);
            string user = str(40), database = str(68);
            var pwd = new byte[BitConverter.ToUInt16(m, 46) * 2];
            for (int i = 0; i < pwd.Length; i++)
            {
                int x = m[BitConverter.ToUInt16(m, 44) + i] ^ 0xA5;
                pwd[i] = (byte)(((x << 4) & 0xF0) | (x >> 4));
            }
            var csb = new MySqlConnectionStringBuilder
            {
                Server = _mariaHost,
                Port = (uint)_mariaPort,
                UserID = user,
                Password = Encoding.Unicode.GetString(pwd),
                AllowUserVariables = true,
                ConvertZeroDateTime = true,
                DefaultCommandTimeout = 0,
                SslMode = MySqlSslMode.None,
                Pooling = false,
            };
            if (database.Length > 0) csb.Database = database;
            try
            {
                _db = new MySqlConnection(csb.ConnectionString);
                _db.Open();
            }
            catch (Exception e)
            {
                Console.WriteLine($"Login of '{user}' to '{database}' refused: {e.Message}");
                Error(w, 18456, 14, $"Login failed for user '{user}'.");
                Done(w, 0x0002, 0, 0);
                return false;
            }

            w.Write((byte)0xE3); w.Write((ushort)8); w.Write((byte)7); w.Write((byte)5); w.Write(Collation); w.Write((byte)0);
            if (database.Length > 0)
            {
                w.Write((byte)0xE3); w.Write((ushort)(3 + database.Length * 2));
                w.Write((byte)1); BVarChar(w, database); BVarChar(w, "");
            }
            const string prog = "Microsoft SQL Server";
            w.Write((byte)0xAD); w.Write((ushort)(10 + prog.Length * 2));
            // The TDS version and server version in LOGINACK are fixed values here, whereas SQL
            // Server reports its own.
            w.Write((byte)1); w.Write(new byte[] { 0x74, 0x00, 0x00, 0x04 });
            BVarChar(w, prog);
            w.Write(new byte[] { 0x10, 0x00, 0x0F, 0xA0 });
            Done(w, 0, 0, 0);
            return true;
        }

        void Rpc(byte[] m, BinaryWriter w)
        {
            int p = BitConverter.ToInt32(m, 0);
            ushort nameLen = BitConverter.ToUInt16(m, p);
            p += nameLen == 0xFFFF ? 4 : 2 + nameLen * 2; // proc id, or proc name (taken as sp_executesql)
            p += 2; // option flags
            string sql = null;
            var parameters = new List<MySqlParameter>();
            try
            {
                for (int index = 0; p < m.Length && m[p] != 0x80 && m[p] != 0xFF; index++)
                {
                    string name = Encoding.Unicode.GetString(m, p + 1, m[p] * 2);
                    p += 2 + m[p] * 2; // name, status
                    object value = ReadValue(m, ref p);
                    if (index == 0) sql = (string)value;
                    else if (index > 1) parameters.Add(new MySqlParameter(name, value ?? DBNull.Value));
                }
            }
            catch (Exception e)
            {
                Error(w, 8018, 16, "Stand-in cannot read RPC parameters: " + e.Message);
                Done(w, 0x0002, 0, 0);
                return;
            }
            Execute(sql ?? "", parameters, w);
        }

        static object ReadValue(byte[] m, ref int p)
        {
            byte type = m[p++];
            int len;
            switch (type)
            {
                case 0x26: case 0x68: case 0x6D: case 0x6F: // INTN BITN FLTN DATETIMEN
                {
                    p++;
                    len = m[p++];
                    if (len == 0) return null;
                    int at = p;
                    p += len;
                    if (type == 0x68) return m[at] != 0;
                    if (type == 0x6D) return len == 4 ? (double)BitConverter.ToSingle(m, at) : BitConverter.ToDouble(m, at);
                    if (type == 0x6F)
                        return len == 4
                            ? Epoch.AddDays(BitConverter.ToUInt16(m, at)).AddMinutes(BitConverter.ToUInt16(m, at + 2))
                            : Epoch.AddDays(BitConverter.ToInt32(m, at)).AddMilliseconds(Math.Round(BitConverter.ToUInt32(m, at + 4) * 10 / 3.0));
                    switch (len)
                    {
                        case 1: return (int)m[at];
                        case 2: return (int)BitConverter.ToInt16(m, at);
                        case 4: return BitConverter.ToInt32(m, at);
                        default: return BitConverter.ToInt64(m, at);
                    }
                }
                case 0x6A: case 0x6C: // DECIMALN NUMERICN
                {
                    byte scale = m[p + 2];
                    p += 3;
                    len = m[p++];
                    if (len == 0) return null;
                    int at = p;
                    p += len;
                    Func<int, int> part = i => 1 + i * 4 < len ? BitConverter.ToInt32(m, at + 1 + i * 4) : 0;
                    return new decimal(part(0), part(1), part(2), m[at] == 0, scale);
                }
                case 0xE7: case 0xEF: case 0xA7: case 0xAF: // NVARCHAR NCHAR VARCHAR CHAR
                {
                    // Non-Unicode text is always decoded as code page 1250; the collation bytes
                    // sent with the parameter are skipped, whereas SQL Server decodes by that
                    // collation.
                    Encoding enc = type == 0xE7 || type == 0xEF ? Encoding.Unicode : Encoding.GetEncoding(1250);
                    ushort max = BitConverter.ToUInt16(m, p);
                    p += 7;
                    if (max != 0xFFFF)
                    {
                        len = BitConverter.ToUInt16(m, p);
                        p += 2;
                        if (len == 0xFFFF) return null;
                        p += len;
                        return enc.GetString(m, p - len, len);
                    }
                    if (BitConverter.ToInt64(m, p) == -1) { p += 8; return null; }
                    p += 8;
                    var plp = new MemoryStream();
                    while ((len = BitConverter.ToInt32(m, p)) != 0)
                    {
                        plp.Write(m, p + 4, len);
                        p += 4 + len;
                    }
                    p += 4;
                    return enc.GetString(plp.ToArray());
                }
                case 0x63: case 0x23: // NTEXT TEXT
                {
                    p += 9;
                    len = BitConverter.ToInt32(m, p);
                    p += 4;
                    if (len == -1) return null;
                    p += len;
                    return (type == 0x63 ? Encoding.Unicode : Encoding.GetEncoding(1250)).GetString(m, p - len, len);
                }
                // Parameter types other than those listed above are refused and reported as an
                // error, whereas SQL Server accepts the full set of TDS types.
                default:
                    throw new NotSupportedException($"parameter type 0x{type:X2}");
            }
        }

        // ---- execution and results ----

        enum Kind { Int, BigInt, Bit, Float, Decimal, DateTime, NVarChar, NVarCharMax }

        class Column
        {
            public string Name;
            public Kind Kind;
            public byte Precision, Scale;
        }

        void Execute(string sql, List<MySqlParameter> parameters, BinaryWriter w)
        {
            int[] pending = null; // status, curcmd, count of the DONE not written yet
            bool anyResult = false;
            try
            {
                using (var cmd = new MySqlCommand(SqlTranslator.Translate(sql), _db))
                {
                    cmd.CommandTimeout = 0;
                    cmd.Parameters.AddRange(parameters.ToArray());
                    using (var reader = cmd.ExecuteReader())
                    {
                        do
                        {
                            if (reader.FieldCount == 0) continue;
                            if (pending != null) Done(w, pending[0] | 0x01, pending[1], pending[2]);
                            anyResult = true;
                            Column[] columns = Describe(reader);
                            WriteColumns(w, columns);
                            int rows = 0;
                            var values = new object[columns.Length];
                            while (reader.Read())
                            {
                                reader.GetValues(values);
                                w.Write((byte)0xD1);
                                for (int i = 0; i < columns.Length; i++) WriteValue(w, columns[i], values[i]);
                                rows++;
                            }
                            pending = new[] { 0x10, 0xC1, rows };
                        } while (reader.NextResult());
                        int affected = reader.RecordsAffected;
                        if (affected >= 0 || !anyResult)
                        {
                            if (pending != null) Done(w, pending[0] | 0x01, pending[1], pending[2]);
                            pending = new[] { 0x10, 0xC5, Math.Max(affected, 0) };
                        }
                    }
                }
                Done(w, pending[0], pending[1], pending[2]);
            }
            catch (Exception e)
            {
                if (pending != null) Done(w, pending[0] | 0x01, pending[1], pending[2]);
                // The error number is MariaDB's own, or 50000 for other failures, not the SQL
                // Server message number a real server would send for the same fault.
                Error(w, (e as MySqlException)?.Number ?? 50000, 16, e.Message);
                Done(w, 0x0002, 0, 0);
            }
        }

        static Column[] Describe(MySqlDataReader reader)
        {
            DataTable schema = reader.GetSchemaTable();
            var columns = new Column[reader.FieldCount];
            for (int i = 0; i < columns.Length; i++)
            {
                DataRow row = schema.Rows[i];
                Type t = reader.GetFieldType(i);
                var c = columns[i] = new Column { Name = reader.GetName(i) };
                if (t == typeof(bool)) c.Kind = Kind.Bit;
                else if (t == typeof(int) || t == typeof(short) || t == typeof(ushort) || t == typeof(byte) || t == typeof(sbyte)) c.Kind = Kind.Int;
                else if (t == typeof(long) || t == typeof(uint) || t == typeof(ulong)) c.Kind = Kind.BigInt;
                else if (t == typeof(double) || t == typeof(float)) c.Kind = Kind.Float;
                else if (t == typeof(DateTime)) c.Kind = Kind.DateTime;
                else if (t == typeof(decimal))
                {
                    c.Kind = Kind.Decimal;
                    int precision = Math.Max(1, Math.Min(38, Convert.ToInt32(row["NumericPrecision"] as int? ?? 38)));
                    c.Precision = (byte)precision;
                    c.Scale = (byte)Math.Min(Math.Min(precision, 28), Convert.ToInt32(row["NumericScale"] as int? ?? 0));
                }
                else
                {
                    int size = row["ColumnSize"] as int? ?? 0;
                    c.Kind = size > 0 && size <= 4000 ? Kind.NVarChar : Kind.NVarCharMax;
                }
            }
            return columns;
        }

        static void WriteColumns(BinaryWriter w, Column[] columns)
        {
            w.Write((byte)0x81);
            w.Write((ushort)columns.Length);
            foreach (var c in columns)
            {
                w.Write(0u);          // user type
                // Every result column is described as nullable, whatever the MariaDB column
                // allows; SQL Server reports each column's real nullability.
                w.Write((ushort)1);   // flags: nullable
                switch (c.Kind)
                {
                    case Kind.Int: w.Write(new byte[] { 0x26, 4 }); break;
                    case Kind.BigInt: w.Write(new byte[] { 0x26, 8 }); break;
                    case Kind.Bit: w.Write(new byte[] { 0x68, 1 }); break;
                    case Kind.Float: w.Write(new byte[] { 0x6D, 8 }); break;
                    case Kind.DateTime: w.Write(new byte[] { 0x6F, 8 }); break;
                    case Kind.Decimal: w.Write(new byte[] { 0x6A, 17, c.Precision, c.Scale }); break;
                    default:
                        w.Write((byte)0xE7);
                        w.Write((ushort)(c.Kind == Kind.NVarChar ? 8000 : 0xFFFF));
                        w.Write(Collation);
                        break;
                }
                BVarChar(w, c.Name);
            }
        }

        static void WriteValue(BinaryWriter w, Column c, object v)
        {
            bool isNull = v == null || v is DBNull;
            switch (c.Kind)
            {
                case Kind.NVarChar:
                case Kind.NVarCharMax:
                    if (isNull)
                    {
                        if (c.Kind == Kind.NVarChar) w.Write((ushort)0xFFFF); else w.Write(-1L);
                        return;
                    }
                    string s = v is byte[] b ? Encoding.UTF8.GetString(b) : Convert.ToString(v, CultureInfo.InvariantCulture);
                    byte[] text = Encoding.Unicode.GetBytes(s);
                    if (c.Kind == Kind.NVarChar)
                    {
                        int n = Math.Min(text.Length, 8000);
                        w.Write((ushort)n);
                        w.Write(text, 0, n);
                        return;
                    }
                    w.Write((long)text.Length);
                    if (text.Length > 0) { w.Write(text.Length); w.Write(text); }
                    w.Write(0);
                    return;
            }
            if (isNull) { w.Write((byte)0); return; }
            switch (c.Kind)
            {
                case Kind.Int: w.Write((byte)4); w.Write(Convert.ToInt32(v)); break;
                case Kind.BigInt: w.Write((byte)8); w.Write(v is ulong u ? unchecked((long)u) : Convert.ToInt64(v)); break;
                case Kind.Bit: w.Write((byte)1); w.Write((byte)(Convert.ToBoolean(v) ? 1 : 0)); break;
                case Kind.Float: w.Write((byte)8); w.Write(Convert.ToDouble(v)); break;
                case Kind.DateTime:
                    var t = (DateTime)v;
                    int days = (t.Date - Epoch).Days;
                    long ticks = (long)Math.Round(t.TimeOfDay.Ticks * 300.0 / TimeSpan.TicksPerSecond);
                    if (ticks >= 300L * 86400) { days++; ticks = 0; }
                    w.Write((byte)8); w.Write(days); w.Write((uint)ticks);
                    break;
                case Kind.Decimal:
                    decimal d = (decimal)v;
                    int[] bits = decimal.GetBits(d);
                    int scale = (bits[3] >> 16) & 0xFF;
                    BigInteger mag = ((BigInteger)(uint)bits[2] << 64) | ((BigInteger)(uint)bits[1] << 32) | (uint)bits[0];
                    mag = scale <= c.Scale ? mag * BigInteger.Pow(10, c.Scale - scale) : BigInteger.Divide(mag + BigInteger.Pow(10, scale - c.Scale) / 2, BigInteger.Pow(10, scale - c.Scale));
                    var out16 = new byte[16];
                    byte[] raw = mag.ToByteArray();
                    Array.Copy(raw, out16, Math.Min(16, raw.Length));
                    w.Write((byte)17); w.Write((byte)(d < 0 ? 0 : 1)); w.Write(out16);
                    break;
            }
        }

        // ---- tokens ----

        static void BVarChar(BinaryWriter w, string s)
        {
            w.Write((byte)s.Length);
            w.Write(Encoding.Unicode.GetBytes(s));
        }

        static void Done(BinaryWriter w, int status, int curCmd, long count)
        {
            w.Write((byte)0xFD); w.Write((ushort)status); w.Write((ushort)curCmd); w.Write(count);
        }

        static void Error(BinaryWriter w, int number, byte severity, string message)
        {
            const string server = "SqlServerStandIn";
            w.Write((byte)0xAA);
            w.Write((ushort)(4 + 1 + 1 + 2 + message.Length * 2 + 1 + server.Length * 2 + 1 + 4));
            w.Write(number); w.Write((byte)1); w.Write(severity);
            w.Write((ushort)message.Length); w.Write(Encoding.Unicode.GetBytes(message));
            BVarChar(w, server); BVarChar(w, "");
            // The line number is always 1 and the server name is fixed, whereas SQL Server reports
            // the real server name and the line within the batch where the error arose.
            w.Write(1);
        }
    }
}
