// Part of the SQL Server stand-in (see SqlServerStandInServer.cs): the TDS 7.4 pieces it reads and writes, that is
// packets, TYPE_INFO and values of the types SqlClient sends and the stand-in reports, and the reply tokens.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace SqlServerStandIn
{
    /// <summary>A message is the payload of one or more packets; the last one has the end-of-message bit.</summary>
    internal static class TdsPackets
    {
        public const byte SqlBatch = 0x01, Rpc = 0x03, Reply = 0x04, Attention = 0x06, BulkLoad = 0x07, TransactionManager = 0x0E,
            Login7 = 0x10, PreLogin = 0x12;

        /// <summary>Reads one message; false when the client has closed the connection. Status holds the first packet's bits.</summary>
        public static bool Read(Stream stream, out byte type, out byte status, out byte[] payload)
        {
            type = status = 0;
            payload = null;
            var message = new MemoryStream();
            var header = new byte[8];
            bool first = true;
            while (true)
            {
                if (!ReadExactly(stream, header, 8)) return false;
                int length = (header[2] << 8) | header[3];
                var body = new byte[length - 8];
                if (!ReadExactly(stream, body, body.Length)) return false;
                message.Write(body, 0, body.Length);
                if (first) { type = header[0]; status = header[1]; first = false; }
                if ((header[1] & 0x01) != 0) break;
            }
            payload = message.ToArray();
            return true;
        }

        public static void Write(Stream stream, byte type, byte[] payload, int packetSize)
        {
            int chunk = packetSize - 8, offset = 0;
            byte packetId = 1;
            do
            {
                int length = Math.Min(chunk, payload.Length - offset);
                bool last = offset + length >= payload.Length;
                var packet = new byte[length + 8];
                packet[0] = type;
                packet[1] = (byte)(last ? 0x01 : 0x00);
                packet[2] = (byte)(packet.Length >> 8);
                packet[3] = (byte)packet.Length;
                // Header bytes 4–5 (SPID) and 7 (window) are always left zero, whereas SQL Server
                // writes the session's SPID into bytes 4–5 of its replies.
                packet[6] = packetId++;
                Buffer.BlockCopy(payload, offset, packet, 8, length);
                stream.Write(packet, 0, packet.Length);
                offset += length;
            } while (offset < payload.Length);
            stream.Flush();
        }

        private static bool ReadExactly(Stream stream, byte[] buffer, int count)
        {
            int read = 0;
            while (read < count)
            {
                int n = stream.Read(buffer, read, count - read);
                if (n <= 0) return false;
                read += n;
            }
            return true;
        }
    }

    /// <summary>A column's (or a parameter's) type as TDS describes it.</summary>
    internal class TdsColumn
    {
        public const byte IntN = 0x26, BitN = 0x68, FloatN = 0x6D, DecimalN = 0x6A, DateTimeN = 0x6F, DateN = 0x28, Guid = 0x24,
            NVarChar = 0xE7, VarBinary = 0xA5;
        /// <summary>Maximum length of a USHORTLEN type that marks a (max) column, whose values go as partial-length chunks.</summary>
        public const int Max = 0xFFFF;

        public string Name = string.Empty;
        public byte Type;
        public int Length;
        public byte Precision, Scale;

        public bool IsPlp { get { return Type == 0xF1 || (Length == Max && (Type == NVarChar || Type == VarBinary || Type == 0xA7)); } }
    }

    /// <summary>Reads the values of a client message (little endian, UTF-16 text).</summary>
    internal class TdsReader
    {
        private static readonly DateTime Base1900 = new DateTime(1900, 1, 1);
        private readonly byte[] _data;

        public TdsReader(byte[] data) { _data = data; }

        public int Position { get; set; }
        public int Length { get { return _data.Length; } }
        public bool AtEnd { get { return Position >= _data.Length; } }

        public byte Byte() { return _data[Position++]; }
        public byte Peek() { return _data[Position]; }
        public ushort UShort() { var v = BitConverter.ToUInt16(_data, Position); Position += 2; return v; }
        public int Int() { var v = BitConverter.ToInt32(_data, Position); Position += 4; return v; }
        public uint UInt() { return (uint)Int(); }
        public long Long() { var v = BitConverter.ToInt64(_data, Position); Position += 8; return v; }
        public byte[] Bytes(int count) { var v = new byte[count]; Buffer.BlockCopy(_data, Position, v, 0, count); Position += count; return v; }
        public string Chars(int count) { var v = Encoding.Unicode.GetString(_data, Position, count * 2); Position += count * 2; return v; }
        public string BVarChar() { return Chars(Byte()); }
        public string UsVarChar() { return Chars(UShort()); }
        public void Skip(int count) { Position += count; }

        /// <summary>The UTF-16 text at <paramref name="offset"/> of <paramref name="chars"/> characters (LOGIN7's fields).</summary>
        public string TextAt(int offset, int chars) { return Encoding.Unicode.GetString(_data, offset, chars * 2); }

        /// <summary>Skips the ALL_HEADERS block (transaction descriptor, ...) that starts SQL batches, RPCs and transaction requests.</summary>
        public void SkipAllHeaders() { Position += BitConverter.ToInt32(_data, Position); }

        public TdsColumn TypeInfo()
        {
            var c = new TdsColumn { Type = Byte() };
            switch (c.Type)
            {
                case 0x1F: break;
                case 0x30: case 0x32: c.Length = 1; break;
                case 0x34: c.Length = 2; break;
                case 0x38: case 0x3A: case 0x3B: case 0x7A: c.Length = 4; break;
                case 0x3C: case 0x3D: case 0x3E: case 0x7F: c.Length = 8; break;
                case 0x24: case 0x26: case 0x68: case 0x6D: case 0x6E: case 0x6F: c.Length = Byte(); break;
                case 0x37: case 0x3F: case 0x6A: case 0x6C: c.Length = Byte(); c.Precision = Byte(); c.Scale = Byte(); break;
                case 0x28: break;
                case 0x29: case 0x2A: case 0x2B: c.Scale = Byte(); break;
                case 0xA5: case 0xAD: c.Length = UShort(); break;
                case 0xA7: case 0xAF: case 0xE7: case 0xEF: c.Length = UShort(); Skip(5); break;
                case 0x22: c.Length = Int(); break;
                case 0x23: case 0x63: c.Length = Int(); Skip(5); break;
                case 0xF1: if (Byte() == 1) { BVarChar(); BVarChar(); UsVarChar(); } break;
                // Any type byte outside this list, such as a CLR UDT, ends the read with
                // NotSupportedException, whereas SQL Server accepts every TDS 7.4 type.
                default: throw new NotSupportedException(string.Format("Tipo TDS 0x{0:X2} no soportado", c.Type));
            }
            return c;
        }

        /// <summary>A value of the type (parameters and bulk-copy rows); DBNull.Value for NULL.</summary>
        public object Value(TdsColumn c)
        {
            switch (c.Type)
            {
                case 0x1F: return DBNull.Value;
                case 0x30: case 0x32: case 0x34: case 0x38: case 0x3A: case 0x3B: case 0x3C: case 0x3D: case 0x3E: case 0x7A: case 0x7F:
                    return Fixed(c.Type, c.Length);
                case 0x24: case 0x26: case 0x68: case 0x6D: case 0x6E: case 0x6F: case 0x37: case 0x3F: case 0x6A: case 0x6C:
                case 0x28: case 0x29: case 0x2A: case 0x2B:
                    int length = Byte();
                    return length == 0 ? DBNull.Value : Sized(c, length);
                case 0x22: case 0x23: case 0x63:
                    int longLength = Int();
                    return longLength < 0 ? DBNull.Value : Decode(c.Type, Bytes(longLength));
                default:
                    if (c.IsPlp) return Plp(c.Type);
                    int shortLength = UShort();
                    return shortLength == 0xFFFF ? DBNull.Value : Decode(c.Type, Bytes(shortLength));
            }
        }

        private object Fixed(byte type, int length)
        {
            switch (type)
            {
                case 0x30: return (short)Byte();
                case 0x32: return Byte() != 0;
                case 0x34: return (short)UShort();
                case 0x38: return Int();
                case 0x7F: return Long();
                case 0x3B: { var v = BitConverter.ToSingle(_data, Position); Position += 4; return v; }
                case 0x3E: { var v = BitConverter.ToDouble(_data, Position); Position += 8; return v; }
                case 0x3C: { int hi = Int(); uint lo = UInt(); return (((long)hi << 32) | lo) / 10000m; }
                case 0x7A: return Int() / 10000m;
                case 0x3D: { int days = Int(); uint ticks = UInt(); return Base1900.AddDays(days).AddMilliseconds(ticks * 10 / 3.0); }
                default: { int days = UShort(); int minutes = UShort(); return Base1900.AddDays(days).AddMinutes(minutes); }
            }
        }

        private object Sized(TdsColumn c, int length)
        {
            switch (c.Type)
            {
                case 0x24: return new Guid(Bytes(16));
                case 0x26: return length == 1 ? (short)Byte() : Fixed(length == 2 ? (byte)0x34 : length == 4 ? (byte)0x38 : (byte)0x7F, length);
                case 0x68: return Byte() != 0;
                case 0x6D: return Fixed(length == 4 ? (byte)0x3B : (byte)0x3E, length);
                case 0x6E: return Fixed(length == 4 ? (byte)0x7A : (byte)0x3C, length);
                case 0x6F: return Fixed(length == 4 ? (byte)0x3A : (byte)0x3D, length);
                case 0x28: return Date();
                case 0x29: return TimeSpan.FromTicks(Time(c.Scale, length));
                case 0x2A: { long ticks = Time(c.Scale, length - 3); return Date().AddTicks(ticks); }
                case 0x2B: { long ticks = Time(c.Scale, length - 5); DateTime utc = Date().AddTicks(ticks); short offset = (short)UShort();
                        return new DateTimeOffset(utc.AddMinutes(offset), TimeSpan.FromMinutes(offset)); }
                default: return Decimal(c.Scale, length);
            }
        }

        private DateTime Date()
        {
            int days = _data[Position] | (_data[Position + 1] << 8) | (_data[Position + 2] << 16);
            Position += 3;
            return DateTime.MinValue.AddDays(days);
        }

        /// <summary>Time of day in ticks from <paramref name="length"/> bytes counting units of 10^-scale seconds.</summary>
        private long Time(byte scale, int length)
        {
            long units = 0;
            for (int i = 0; i < length; i++) units |= (long)_data[Position + i] << (8 * i);
            Position += length;
            for (int i = scale; i < 7; i++) units *= 10;
            return units;
        }

        private decimal Decimal(byte scale, int length)
        {
            bool positive = Byte() == 1;
            var parts = new int[4];
            for (int i = 0; i < (length - 1) / 4; i++) parts[i] = Int();
            // Only values that fit in 96 bits are accepted; larger magnitudes throw, whereas SQL
            // Server's DECIMAL holds up to 38 digits.
            if (parts[3] != 0) throw new OverflowException("Valor DECIMAL fuera del intervalo de System.Decimal");
            return new decimal(parts[0], parts[1], parts[2], !positive, scale);
        }

        private object Plp(byte type)
        {
            ulong total = (ulong)Long();
            if (total == ulong.MaxValue) return DBNull.Value;
            var data = new MemoryStream();
            for (int chunk = Int(); chunk != 0; chunk = Int())
            {
                data.Write(_data, Position, chunk);
                Position += chunk;
            }
            return Decode(type, data.ToArray());
        }

        private static object Decode(byte type, byte[] bytes)
        {
            switch (type)
            {
                case 0xE7: case 0xEF: case 0x63: case 0xF1: return Encoding.Unicode.GetString(bytes);
                case 0xA7: case 0xAF: case 0x23: return Encoding.GetEncoding(1252).GetString(bytes);
                default: return bytes;
            }
        }
    }

    /// <summary>Builds the tokens of a reply.</summary>
    internal class TdsWriter
    {
        public const byte Done = 0xFD, DoneProc = 0xFE, DoneInProc = 0xFF;
        public const ushort DoneFinal = 0x00, DoneMore = 0x01, DoneError = 0x02, DoneCount = 0x10, DoneAttention = 0x20;
        public const ushort CmdSelect = 0xC1;
        /// <summary>Collation of the text columns: LCID 1033, case- accent-, kana- and width-insensitive, sort 52 (code page 1252).</summary>
        public static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };
        private static readonly DateTime Base1900 = new DateTime(1900, 1, 1);

        private readonly MemoryStream _stream = new MemoryStream();
        private readonly BinaryWriter _w;

        public TdsWriter() { _w = new BinaryWriter(_stream, Encoding.Unicode); }

        public byte[] ToArray() { _w.Flush(); return _stream.ToArray(); }

        private void BVarChar(string s) { _w.Write((byte)s.Length); _w.Write(Encoding.Unicode.GetBytes(s)); }
        private void BVarByte(byte[] b) { _w.Write((byte)b.Length); _w.Write(b); }

        public void EnvChange(byte type, string newValue, string oldValue)
        {
            _w.Write((byte)0xE3);
            _w.Write((ushort)(3 + 2 * (newValue.Length + oldValue.Length)));
            _w.Write(type);
            BVarChar(newValue);
            BVarChar(oldValue);
        }

        public void EnvChange(byte type, byte[] newValue, byte[] oldValue)
        {
            _w.Write((byte)0xE3);
            _w.Write((ushort)(3 + newValue.Length + oldValue.Length));
            _w.Write(type);
            BVarByte(newValue);
            BVarByte(oldValue);
        }

        public void LoginAck(string program)
        {
            _w.Write((byte)0xAD);
            _w.Write((ushort)(10 + 2 * program.Length));
            _w.Write((byte)1);
            _w.Write(new byte[] { 0x74, 0x00, 0x00, 0x04 });
            BVarChar(program);
            _w.Write(new byte[] { 14, 0, 0x0F, 0xA0 });
        }

        public void Error(int number, byte severity, string message, string server)
        {
            if (message.Length > 4000) message = message.Substring(0, 4000);
            _w.Write((byte)0xAA);
            _w.Write((ushort)(4 + 1 + 1 + 2 + 2 * message.Length + 1 + 2 * server.Length + 1 + 4));
            _w.Write(number);
            _w.Write((byte)1);
            _w.Write(severity);
            _w.Write((ushort)message.Length);
            _w.Write(Encoding.Unicode.GetBytes(message));
            BVarChar(server);
            BVarChar(string.Empty);
            // State and line number are always 1 and the procedure name is always empty, whereas
            // SQL Server reports the real line and procedure of the error.
            _w.Write(1);
        }

        public void DoneToken(byte token, ushort status, ushort command, long count)
        {
            _w.Write(token);
            _w.Write(status);
            _w.Write(command);
            _w.Write(count);
        }

        public void ColMetadata(IList<TdsColumn> columns)
        {
            _w.Write((byte)0x81);
            _w.Write((ushort)columns.Count);
            foreach (TdsColumn c in columns)
            {
                // The same user type and flags are written for every column, whereas SQL Server
                // reports each column's own nullability and other properties.
                _w.Write(0);
                _w.Write((ushort)0x0009);
                _w.Write(c.Type);
                switch (c.Type)
                {
                    case TdsColumn.IntN: case TdsColumn.BitN: case TdsColumn.FloatN: case TdsColumn.DateTimeN: case TdsColumn.Guid:
                        _w.Write((byte)c.Length);
                        break;
                    case TdsColumn.DecimalN:
                        // The length is always 17 whatever the precision, whereas SQL Server sends
                        // 5, 9, 13 or 17 bytes depending on the precision.
                        _w.Write((byte)17);
                        _w.Write(c.Precision);
                        _w.Write(c.Scale);
                        break;
                    case TdsColumn.DateN:
                        break;
                    case TdsColumn.VarBinary:
                        _w.Write((ushort)c.Length);
                        break;
                    default:
                        _w.Write((ushort)c.Length);
                        // Every text column gets this one collation, whereas SQL Server reports
                        // each column's own.
                        _w.Write(Collation);
                        break;
                }
                BVarChar(c.Name);
            }
        }

        public void Row(IList<TdsColumn> columns, object[] values)
        {
            _w.Write((byte)0xD1);
            for (int i = 0; i < columns.Count; i++)
            {
                Value(columns[i], values[i]);
            }
        }

        private void Value(TdsColumn c, object value)
        {
            bool isNull = value == null || value == DBNull.Value;
            if (c.IsPlp)
            {
                if (isNull) { _w.Write(ulong.MaxValue); return; }
                byte[] data = value as byte[] ?? Encoding.Unicode.GetBytes(Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture));
                _w.Write((ulong)data.Length);
                if (data.Length > 0) { _w.Write(data.Length); _w.Write(data); }
                _w.Write(0);
                return;
            }
            if (c.Type == TdsColumn.NVarChar || c.Type == TdsColumn.VarBinary)
            {
                if (isNull) { _w.Write((ushort)0xFFFF); return; }
                byte[] data = value as byte[] ?? Encoding.Unicode.GetBytes(Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture));
                _w.Write((ushort)data.Length);
                _w.Write(data);
                return;
            }
            if (isNull) { _w.Write((byte)0); return; }
            switch (c.Type)
            {
                case TdsColumn.IntN:
                    _w.Write((byte)c.Length);
                    if (c.Length == 2) _w.Write(Convert.ToInt16(value));
                    else if (c.Length == 4) _w.Write(Convert.ToInt32(value));
                    else _w.Write(Convert.ToInt64(value));
                    break;
                case TdsColumn.BitN:
                    _w.Write((byte)1);
                    _w.Write((byte)(Convert.ToBoolean(value) ? 1 : 0));
                    break;
                case TdsColumn.FloatN:
                    _w.Write((byte)c.Length);
                    if (c.Length == 4) _w.Write(Convert.ToSingle(value)); else _w.Write(Convert.ToDouble(value));
                    break;
                case TdsColumn.DecimalN:
                    // The magnitude at exactly the column's scale: adding a zero of that scale sets it.
                    decimal d = Math.Round(Convert.ToDecimal(value), c.Scale) + new decimal(0, 0, 0, false, c.Scale);
                    int[] bits = decimal.GetBits(d);
                    _w.Write((byte)17);
                    _w.Write((byte)(d < 0 ? 0 : 1));
                    _w.Write(bits[0]); _w.Write(bits[1]); _w.Write(bits[2]); _w.Write(0);
                    break;
                case TdsColumn.DateTimeN:
                    DateTime dt = value is DateTimeOffset ? ((DateTimeOffset)value).LocalDateTime : Convert.ToDateTime(value);
                    long ticks = (long)Math.Round(dt.TimeOfDay.TotalMilliseconds * 0.3);
                    int days = (dt.Date - Base1900).Days;
                    if (ticks >= 25920000) { ticks = 0; days++; }
                    // Always the 8-byte form; the 4-byte smalldatetime form is never sent, even
                    // when c.Length is 4.
                    _w.Write((byte)8);
                    _w.Write(days);
                    _w.Write((uint)ticks);
                    break;
                case TdsColumn.DateN:
                    int day = (Convert.ToDateTime(value).Date - DateTime.MinValue).Days;
                    _w.Write((byte)3);
                    _w.Write((byte)day); _w.Write((byte)(day >> 8)); _w.Write((byte)(day >> 16));
                    break;
                case TdsColumn.Guid:
                    _w.Write((byte)16);
                    _w.Write(((Guid)value).ToByteArray());
                    break;
            }
        }

        public void Write(byte[] raw) { _w.Write(raw); }
    }
}
