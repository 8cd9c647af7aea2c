// Stands in for SQL Server (a TDS server on SQLite): written from the TDS protocol (MS-TDS, version 7.4) and
// from what its callers send, not a real SQL Server. This file: reading the values clients send (TYPE_INFO
// and data of RPC parameters) and writing the response tokens (COLMETADATA, ROW, DONE, ERROR, ENVCHANGE,
// LOGINACK, RETURNSTATUS, RETURNVALUE) with the types of SqlType.cs.
using System;
using System.Collections.Generic;
using System.Data.SqlTypes;
using System.IO;
using System.Text;

namespace TelleNo.Stubs.SqlServer
{
    static class TdsToken
    {
        public const byte ColMetadata = 0x81, Row = 0xD1, Done = 0xFD, DoneProc = 0xFE, DoneInProc = 0xFF, Error = 0xAA,
            EnvChange = 0xE3, LoginAck = 0xAD, ReturnStatus = 0x79, ReturnValue = 0xAC;
        public const ushort DoneMore = 0x01, DoneError = 0x02, DoneCount = 0x10, DoneAttention = 0x20;
        public const ushort Select = 0xC1, Insert = 0xC3, Delete = 0xC4, Update = 0xC5;

        /// <summary>SQL_Latin1_General_CP1_CI_AS: LCID 0x0409, case-insensitive, sort id 52.</summary>
        public static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };
    }

    /// <summary>Reads a request's payload (little-endian, UCS-2 strings).</summary>
    sealed class TdsReader
    {
        readonly byte[] data;
        public int Position;

        public TdsReader(byte[] data, int position = 0)
        {
            this.data = data;
            Position = position;
        }

        public bool AtEnd { get { return Position >= data.Length; } }
        public byte Peek() { return data[Position]; }
        public byte Byte() { return data[Position++]; }
        public ushort UShort() { Position += 2; return BitConverter.ToUInt16(data, Position - 2); }
        public int Int() { Position += 4; return BitConverter.ToInt32(data, Position - 4); }
        public uint UInt() { Position += 4; return BitConverter.ToUInt32(data, Position - 4); }
        public ulong ULong() { Position += 8; return BitConverter.ToUInt64(data, Position - 8); }

        public byte[] Bytes(int count)
        {
            var bytes = new byte[count];
            Buffer.BlockCopy(data, Position, bytes, 0, count);
            Position += count;
            return bytes;
        }

        public string Unicode(int chars)
        {
            string text = Encoding.Unicode.GetString(data, Position, chars * 2);
            Position += chars * 2;
            return text;
        }

        public string BVarChar() { return Unicode(Byte()); }

        /// <summary>Skips ALL_HEADERS (transaction descriptor, notifications) at the start of a request.</summary>
        public void SkipAllHeaders()
        {
            if (data.Length - Position >= 4)
            {
                int length = BitConverter.ToInt32(data, Position);
                if (length >= 4 && length <= data.Length - Position)
                    Position += length;
            }
        }

        /// <summary>A parameter's TYPE_INFO then its value; the value comes back as a .NET value (null for NULL).</summary>
        public object TypedValue(out SqlType type)
        {
            byte tds = Byte();
            int length;
            switch (tds)
            {
                case 0x26:  // INTN
                    length = Byte();
                    type = length == 8 ? SqlType.BigInt : length == 2 ? new SqlType("smallint") : length == 1 ? new SqlType("tinyint") : SqlType.Int;
                    return FixedValue(type, Byte());
                case 0x68:  // BITN
                    Byte();
                    type = SqlType.Bit;
                    return FixedValue(type, Byte());
                case 0x6A:  // DECIMALN
                case 0x6C:  // NUMERICN
                    {
                        Byte();
                        byte precision = Byte(), scale = Byte();
                        type = new SqlType("decimal", 0, precision, scale);
                        length = Byte();
                        if (length == 0)
                            return null;
                        bool positive = Byte() == 1;
                        var parts = new int[4];
                        byte[] magnitude = Bytes(length - 1);
                        Buffer.BlockCopy(magnitude, 0, parts, 0, magnitude.Length);
                        return new SqlDecimal(precision, scale, positive, parts).Value;
                    }
                case 0x6D:  // FLTN
                    type = Byte() == 4 ? new SqlType("real") : SqlType.Float;
                    return FixedValue(type, Byte());
                case 0x6E:  // MONEYN
                    Byte();
                    type = new SqlType("money");
                    return FixedValue(type, Byte());
                case 0x6F:  // DATETIMN
                    Byte();
                    type = SqlType.DateTime;
                    return FixedValue(type, Byte());
                case 0x24:  // GUID
                    Byte();
                    type = SqlType.Guid;
                    length = Byte();
                    return length == 0 ? null : (object)new Guid(Bytes(16));
                case 0x28:  // DATEN
                    type = new SqlType("date");
                    length = Byte();
                    return length == 0 ? null : (object)Date();
                case 0x29:  // TIMEN
                case 0x2A:  // DATETIME2N
                case 0x2B:  // DATETIMEOFFSETN
                    {
                        byte scale = Byte();
                        // A datetimeoffset parameter is reported as datetime2 and its offset
                        // minutes are added into the value, so the offset itself is lost; SQL
                        // Server keeps such a parameter as datetimeoffset with its offset.
                        type = new SqlType(tds == 0x29 ? "time" : "datetime2", 0, 0, scale);
                        length = Byte();
                        if (length == 0)
                            return null;
                        TimeSpan time = Time(scale);
                        if (tds == 0x29)
                            return time;
                        DateTime value = Date().Add(time);
                        if (tds == 0x2B)
                            value = value.AddMinutes((short)UShort());
                        return value;
                    }
                case 0xE7:  // NVARCHAR
                case 0xEF:  // NCHAR
                case 0xA7:  // BIGVARCHAR
                case 0xAF:  // BIGCHAR
                case 0xA5:  // BIGVARBINARY
                case 0xAD:  // BIGBINARY
                    {
                        int max = UShort();
                        bool binary = tds == 0xA5 || tds == 0xAD;
                        bool unicode = tds == 0xE7 || tds == 0xEF;
                        if (!binary)
                            Bytes(5);
                        byte[] bytes;
                        if (max == 0xFFFF)
                        {
                            type = binary ? SqlType.VarBinaryMax : SqlType.NVarCharMax;
                            bytes = Plp();
                        }
                        else
                        {
                            // Char, varchar and nchar parameters are all typed as nvarchar here,
                            // and binary as varbinary. SQL Server keeps the declared type. The
                            // collation bytes skipped above are never used.
                            type = binary ? new SqlType("varbinary", max) : new SqlType("nvarchar", unicode ? max / 2 : max);
                            length = UShort();
                            bytes = length == 0xFFFF ? null : Bytes(length);
                        }
                        return bytes == null ? null : binary ? bytes : (object)Text(bytes, unicode);
                    }
                case 0x63:  // NTEXT
                case 0x23:  // TEXT
                case 0x22:  // IMAGE
                    {
                        Int();
                        if (tds != 0x22)
                            Bytes(5);
                        // Text, ntext and image parameters become nvarchar(max) or varbinary(max)
                        // here, where SQL Server keeps the legacy types.
                        type = tds == 0x22 ? SqlType.VarBinaryMax : SqlType.NVarCharMax;
                        length = Int();
                        if (length == -1)
                            return null;
                        byte[] bytes = Bytes(length);
                        return tds == 0x22 ? bytes : (object)Text(bytes, tds == 0x63);
                    }
                case 0xF1:  // XML
                    if (Byte() != 0)
                    {
                        BVarChar();
                        BVarChar();
                        Unicode(UShort());
                    }
                    // An XML parameter is typed as nvarchar(max) and any schema collection it
                    // names is read and dropped. SQL Server keeps the xml type and checks typed
                    // XML against its schema collection.
                    type = SqlType.NVarCharMax;
                    {
                        byte[] bytes = Plp();
                        return bytes == null ? null : Text(bytes, true);
                    }
                case 0x30: type = new SqlType("tinyint"); return FixedValue(type, 1);
                case 0x32: type = SqlType.Bit; return FixedValue(type, 1);
                case 0x34: type = new SqlType("smallint"); return FixedValue(type, 2);
                case 0x38: type = SqlType.Int; return FixedValue(type, 4);
                case 0x7F: type = SqlType.BigInt; return FixedValue(type, 8);
                case 0x3B: type = new SqlType("real"); return FixedValue(type, 4);
                case 0x3E: type = SqlType.Float; return FixedValue(type, 8);
                case 0x3C: type = new SqlType("money"); return FixedValue(type, 8);
                case 0x7A: type = new SqlType("money"); return FixedValue(type, 4);
                case 0x3D: type = SqlType.DateTime; return FixedValue(type, 8);
                case 0x3A: type = SqlType.DateTime; return FixedValue(type, 4);
                case 0x1F: type = SqlType.Null; return null;
                default:
                    // Any other TDS type, such as sql_variant, table-valued parameters or
                    // user-defined types, is rejected here, whereas SQL Server accepts them.
                    throw new SqlError(8009, "The incoming TDS RPC protocol stream is incorrect: type 0x" + tds.ToString("X2") + " is not supported by the SQL Server stand-in.");
            }
        }

        static string Text(byte[] bytes, bool unicode)
        {
            // Non-Unicode text is always decoded as Latin-1, whatever collation came with it. SQL
            // Server uses the code page of the parameter's collation.
            return unicode ? Encoding.Unicode.GetString(bytes) : Encoding.Latin1.GetString(bytes);
        }

        byte[] Plp()
        {
            ulong total = ULong();
            if (total == ulong.MaxValue)
                return null;
            var bytes = new MemoryStream();
            while (true)
            {
                int chunk = Int();
                if (chunk == 0)
                    return bytes.ToArray();
                bytes.Write(data, Position, chunk);
                Position += chunk;
            }
        }

        object FixedValue(SqlType type, int length)
        {
            if (length == 0)
                return null;
            switch (type.Name)
            {
                case "tinyint": return Byte();
                case "smallint": return (short)UShort();
                case "int": return Int();
                case "bigint": return (long)ULong();
                case "bit": return Byte() != 0;
                case "real": return BitConverter.ToSingle(Bytes(4), 0);
                case "float": return BitConverter.ToDouble(Bytes(8), 0);
                case "money":
                    if (length == 4)
                        return Int() / 10000m;
                    {
                        long high = Int();
                        long low = UInt();
                        return ((high << 32) | low) / 10000m;
                    }
                default:    // datetime
                    if (length == 4)
                    {
                        int days = UShort(), minutes = UShort();
                        return new DateTime(1900, 1, 1).AddDays(days).AddMinutes(minutes);
                    }
                    {
                        int days = Int(), ticks = Int();
                        return new SqlDateTime(days, ticks).Value;
                    }
            }
        }

        DateTime Date()
        {
            int days = Byte() | (Byte() << 8) | (Byte() << 16);
            return new DateTime(1, 1, 1).AddDays(days);
        }

        TimeSpan Time(byte scale)
        {
            int length = scale <= 2 ? 3 : scale <= 4 ? 4 : 5;
            long value = 0;
            for (int i = 0; i < length; i++)
                value |= (long)Byte() << (8 * i);
            for (int i = scale; i < 7; i++)
                value *= 10;
            return TimeSpan.FromTicks(value);
        }
    }

    /// <summary>Builds a response: tokens into a buffer that the connection sends as packets.</summary>
    sealed class TdsWriter
    {
        readonly MemoryStream buffer = new MemoryStream();
        long lastDone = -1;     // where the status of the last DONE token is

        public long Length { get { return buffer.Length; } }
        public byte[] ToArray() { return buffer.ToArray(); }

        public void Byte(byte value) { buffer.WriteByte(value); }
        public void UShort(int value) { Bytes(BitConverter.GetBytes((ushort)value)); }
        public void Int(int value) { Bytes(BitConverter.GetBytes(value)); }
        public void UInt(uint value) { Bytes(BitConverter.GetBytes(value)); }
        public void Long(long value) { Bytes(BitConverter.GetBytes(value)); }
        public void Bytes(byte[] bytes) { buffer.Write(bytes, 0, bytes.Length); }
        public void Unicode(string text) { Bytes(Encoding.Unicode.GetBytes(text)); }

        public void BVarChar(string text)
        {
            Byte((byte)text.Length);
            Unicode(text);
        }

        public void UsVarChar(string text)
        {
            UShort(text.Length);
            Unicode(text);
        }

        public void Done(byte token, ushort status, ushort command, long count)
        {
            Byte(token);
            lastDone = buffer.Length;
            UShort(status);
            UShort(command);
            Long(count);
        }

        /// <summary>When the response ends with a DONE that said more would follow, it says so no longer; with no DONE at all, one is added.</summary>
        public void EndResponse()
        {
            if (lastDone >= 0 && lastDone == buffer.Length - 12)
            {
                byte[] bytes = buffer.GetBuffer();
                bytes[lastDone] = (byte)(bytes[lastDone] & ~TdsToken.DoneMore);
            }
            else
                Done(TdsToken.Done, 0, 0, 0);
        }

        public void Error(SqlError error, string procedure)
        {
            // The server name is always "localhost" and the state and line number written below
            // are always 1. SQL Server sends its own name and the real state and line of the
            // error.
            string message = error.Message, server = "localhost";
            procedure = procedure ?? "";
            Byte(TdsToken.Error);
            UShort(4 + 1 + 1 + 2 + message.Length * 2 + 1 + server.Length * 2 + 1 + procedure.Length * 2 + 4);
            Int(error.Number);
            Byte(1);    // state
            Byte(error.Class);
            UsVarChar(message);
            BVarChar(server);
            BVarChar(procedure);
            Int(1);     // line
        }

        public void EnvChange(byte type, string newValue, string oldValue)
        {
            Byte(TdsToken.EnvChange);
            UShort(1 + 1 + newValue.Length * 2 + 1 + oldValue.Length * 2);
            Byte(type);
            BVarChar(newValue);
            BVarChar(oldValue);
        }

        public void EnvChange(byte type, byte[] newValue, byte[] oldValue)
        {
            Byte(TdsToken.EnvChange);
            UShort(1 + 1 + newValue.Length + 1 + oldValue.Length);
            Byte(type);
            Byte((byte)newValue.Length);
            Bytes(newValue);
            Byte((byte)oldValue.Length);
            Bytes(oldValue);
        }

        public void LoginAck()
        {
            const string program = "Microsoft SQL Server";
            Byte(TdsToken.LoginAck);
            UShort(1 + 4 + 1 + program.Length * 2 + 4);
            Byte(1);    // SQL interface
            Bytes(new byte[] { 0x74, 0x00, 0x00, 0x04 });   // TDS 7.4
            BVarChar(program);
            Bytes(new byte[] { 11, 0, 0x08, 0x34 });        // 11.0.2100: ServerVersion "11.00.2100", manifest token 2012
        }

        public void ColMetadata(List<ResultColumn> columns)
        {
            Byte(TdsToken.ColMetadata);
            UShort(columns.Count);
            foreach (ResultColumn column in columns)
            {
                Int(0);         // user type
                // Every column is flagged nullable with user type 0 and carries no identity,
                // computed or updatable flags. SQL Server reports each column's actual flags.
                UShort(0x0001); // nullable
                TypeInfo(column.Type);
                BVarChar(column.Name ?? "");
            }
        }

        public void Row(List<ResultColumn> columns, object[] values)
        {
            Byte(TdsToken.Row);
            for (int i = 0; i < columns.Count; i++)
                Value(columns[i].Type, values[i]);
        }

        public void ReturnStatus(int status)
        {
            Byte(TdsToken.ReturnStatus);
            Int(status);
        }

        public void ReturnValue(int ordinal, string name, SqlType type, object value)
        {
            Byte(TdsToken.ReturnValue);
            UShort(ordinal);
            BVarChar(name);
            Byte(0x01);     // output parameter
            Int(0);         // user type
            UShort(0x0001); // nullable
            TypeInfo(type);
            Value(type, value);
        }

        static int DecimalLength(byte precision)
        {
            return precision <= 9 ? 5 : precision <= 19 ? 9 : precision <= 28 ? 13 : 17;
        }

        static int TimeLength(byte scale)
        {
            return scale <= 2 ? 3 : scale <= 4 ? 4 : 5;
        }

        public void TypeInfo(SqlType type)
        {
            switch (type.Name)
            {
                case "tinyint": Byte(0x26); Byte(1); break;
                case "smallint": Byte(0x26); Byte(2); break;
                case "int": Byte(0x26); Byte(4); break;
                case "bigint": Byte(0x26); Byte(8); break;
                case "bit": Byte(0x68); Byte(1); break;
                case "decimal":
                    Byte(0x6A);
                    Byte((byte)DecimalLength(type.Precision));
                    Byte(type.Precision);
                    Byte(type.Scale);
                    break;
                case "money": Byte(0x6E); Byte(8); break;
                case "float": Byte(0x6D); Byte(8); break;
                case "real": Byte(0x6D); Byte(4); break;
                case "datetime": Byte(0x6F); Byte(8); break;
                case "datetime2": Byte(0x2A); Byte(type.Scale); break;
                case "date": Byte(0x28); break;
                case "time": Byte(0x29); Byte(type.Scale); break;
                case "uniqueidentifier": Byte(0x24); Byte(16); break;
                case "varbinary":
                    Byte(0xA5);
                    UShort(type.Length == -1 ? 0xFFFF : type.Length);
                    break;
                default:    // nvarchar
                    Byte(0xE7);
                    UShort(type.Length == -1 ? 0xFFFF : type.Length * 2);
                    // Every nvarchar column carries the one fixed collation from TdsToken, where
                    // SQL Server sends each column's own collation.
                    Bytes(TdsToken.Collation);
                    break;
            }
        }

        public void Value(SqlType type, object value)
        {
            switch (type.Name)
            {
                case "tinyint":
                case "smallint":
                case "int":
                case "bigint":
                    {
                        int length = type.Name == "tinyint" ? 1 : type.Name == "smallint" ? 2 : type.Name == "int" ? 4 : 8;
                        if (value == null)
                        {
                            Byte(0);
                            break;
                        }
                        Byte((byte)length);
                        long number = Convert.ToInt64(value);
                        for (int i = 0; i < length; i++)
                            Byte((byte)(number >> (8 * i)));
                        break;
                    }
                case "bit":
                    if (value == null)
                        Byte(0);
                    else
                    {
                        Byte(1);
                        Byte((byte)(Convert.ToBoolean(value) ? 1 : 0));
                    }
                    break;
                case "decimal":
                    {
                        if (value == null)
                        {
                            Byte(0);
                            break;
                        }
                        decimal number = Math.Round(Convert.ToDecimal(value), type.Scale, MidpointRounding.AwayFromZero);
                        SqlDecimal sql = SqlDecimal.ConvertToPrecScale(new SqlDecimal(number), type.Precision, type.Scale);
                        int length = DecimalLength(type.Precision);
                        Byte((byte)length);
                        Byte((byte)(sql.IsPositive ? 1 : 0));
                        int[] parts = sql.Data;
                        for (int i = 0; i < (length - 1) / 4; i++)
                            Int(parts[i]);
                        break;
                    }
                case "money":
                    {
                        if (value == null)
                        {
                            Byte(0);
                            break;
                        }
                        long units = (long)Math.Round(Convert.ToDecimal(value) * 10000m);
                        Byte(8);
                        Int((int)(units >> 32));
                        UInt((uint)units);
                        break;
                    }
                case "float":
                    if (value == null)
                        Byte(0);
                    else
                    {
                        Byte(8);
                        Bytes(BitConverter.GetBytes(Convert.ToDouble(value)));
                    }
                    break;
                case "real":
                    if (value == null)
                        Byte(0);
                    else
                    {
                        Byte(4);
                        Bytes(BitConverter.GetBytes(Convert.ToSingle(value)));
                    }
                    break;
                case "datetime":
                    {
                        if (value == null)
                        {
                            Byte(0);
                            break;
                        }
                        DateTime date = (DateTime)value;
                        if (date < SqlDateTime.MinValue.Value)
                            date = SqlDateTime.MinValue.Value;
                        var sql = new SqlDateTime(date);
                        Byte(8);
                        Int(sql.DayTicks);
                        Int(sql.TimeTicks);
                        break;
                    }
                case "datetime2":
                case "date":
                case "time":
                    {
                        if (value == null)
                        {
                            Byte(0);
                            break;
                        }
                        bool hasTime = type.Name != "date", hasDate = type.Name != "time";
                        DateTime date = value is TimeSpan ? new DateTime(1, 1, 1).Add((TimeSpan)value) : (DateTime)value;
                        int timeLength = hasTime ? TimeLength(type.Scale) : 0;
                        Byte((byte)(timeLength + (hasDate ? 3 : 0)));
                        if (hasTime)
                        {
                            long units = date.TimeOfDay.Ticks;
                            for (int i = type.Scale; i < 7; i++)
                                units /= 10;
                            for (int i = 0; i < timeLength; i++)
                                Byte((byte)(units >> (8 * i)));
                        }
                        if (hasDate)
                        {
                            int days = (int)(date.Date - DateTime.MinValue).TotalDays;
                            Byte((byte)days);
                            Byte((byte)(days >> 8));
                            Byte((byte)(days >> 16));
                        }
                        break;
                    }
                case "uniqueidentifier":
                    if (value == null)
                        Byte(0);
                    else
                    {
                        Byte(16);
                        Bytes(((Guid)value).ToByteArray());
                    }
                    break;
                case "varbinary":
                    Variable(type, (byte[])value);
                    break;
                default:    // nvarchar
                    Variable(type, value == null ? null : Encoding.Unicode.GetBytes((string)value));
                    break;
            }
        }

        /// <summary>A string or binary value: 2-byte length, or PLP chunks for the (max) types.</summary>
        void Variable(SqlType type, byte[] bytes)
        {
            if (type.Length != -1)
            {
                if (bytes == null)
                    UShort(0xFFFF);
                else
                {
                    UShort(bytes.Length);
                    Bytes(bytes);
                }
                return;
            }
            if (bytes == null)
            {
                Long(-1);
                return;
            }
            Long(bytes.Length);
            if (bytes.Length > 0)
            {
                Int(bytes.Length);
                Bytes(bytes);
            }
            Int(0);
        }
    }
}
