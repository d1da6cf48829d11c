// Sustituye a SQL Server: tipos de datos TDS. Lee los parámetros que manda System.Data.SqlClient
// (TYPE_INFO + valor) y escribe columnas y valores de salida en el formato TDS 7.4.
using System;
using System.Collections;
using System.Globalization;
using System.Numerics;
using System.Text;

namespace SqlServer
{
    /// <summary>Lector secuencial de un mensaje TDS ya reunido.</summary>
    internal sealed class TdsReader
    {
        private readonly byte[] _buf;
        public int Position;

        public TdsReader(byte[] buf, int position) { _buf = buf; Position = position; }

        public bool AtEnd { get { return Position >= _buf.Length; } }
        public byte Peek() { return _buf[Position]; }
        public byte Byte() { return _buf[Position++]; }
        public ushort UShort() { ushort v = BitConverter.ToUInt16(_buf, Position); Position += 2; return v; }
        public short Short() { short v = BitConverter.ToInt16(_buf, Position); Position += 2; return v; }
        public int Int() { int v = BitConverter.ToInt32(_buf, Position); Position += 4; return v; }
        public uint UInt() { uint v = BitConverter.ToUInt32(_buf, Position); Position += 4; return v; }
        public long Long() { long v = BitConverter.ToInt64(_buf, Position); Position += 8; return v; }
        public ulong ULong() { ulong v = BitConverter.ToUInt64(_buf, Position); Position += 8; return v; }

        public byte[] Bytes(int n)
        {
            byte[] b = new byte[n];
            Buffer.BlockCopy(_buf, Position, b, 0, n);
            Position += n;
            return b;
        }

        public string Unicode(int chars)
        {
            string s = Encoding.Unicode.GetString(_buf, Position, chars * 2);
            Position += chars * 2;
            return s;
        }

        public string BVarChar() { return Unicode(Byte()); }
        public string UsVarChar() { return Unicode(UShort()); }

        /// <summary>Salta el bloque ALL_HEADERS del principio de lotes, RPC y pedidos de transacción.</summary>
        public void SkipAllHeaders()
        {
            int start = Position;
            uint total = UInt();
            Position = start + (int)total;
        }
    }

    /// <summary>TYPE_INFO de un parámetro recibido.</summary>
    internal sealed class TdsTypeInfo
    {
        public byte Type;
        public int MaxLen;
        public byte Precision;
        public byte Scale;
        public bool Plp;
        public int FixedLen = -1;

        public static TdsTypeInfo Read(TdsReader r)
        {
            var t = new TdsTypeInfo { Type = r.Byte() };
            switch (t.Type)
            {
                case 0x1F: t.FixedLen = 0; break;                                   // NULL
                case 0x30: case 0x32: t.FixedLen = 1; break;                         // INT1, BIT
                case 0x34: t.FixedLen = 2; break;                                    // INT2
                case 0x38: case 0x3A: case 0x3B: case 0x7A: t.FixedLen = 4; break;   // INT4, DATETIM4, FLT4, MONEY4
                case 0x7F: case 0x3C: case 0x3D: case 0x3E: t.FixedLen = 8; break;   // INT8, MONEY, DATETIME, FLT8
                case 0x26: case 0x68: case 0x6D: case 0x6E: case 0x6F: case 0x24:   // INTN, BITN, FLTN, MONEYN, DATETIMN, GUID
                    t.MaxLen = r.Byte(); break;
                case 0x6A: case 0x6C: case 0x37: case 0x3F:                          // DECIMALN, NUMERICN
                    t.MaxLen = r.Byte(); t.Precision = r.Byte(); t.Scale = r.Byte(); break;
                case 0x28: break;                                                    // DATEN
                case 0x29: case 0x2A: case 0x2B: t.Scale = r.Byte(); break;          // TIMEN, DATETIME2N, DATETIMEOFFSETN
                case 0xA7: case 0xAF: case 0xE7: case 0xEF:                          // (N)VARCHAR, (N)CHAR
                    // The five collation bytes are read and dropped, so the parameter's collation
                    // never affects how its text is decoded.
                    t.MaxLen = r.UShort(); r.Bytes(5); t.Plp = t.MaxLen == 0xFFFF; break;
                case 0xA5: case 0xAD:                                                // VARBINARY, BINARY
                    t.MaxLen = r.UShort(); t.Plp = t.MaxLen == 0xFFFF; break;
                case 0x23: case 0x63:                                                // TEXT, NTEXT
                    t.MaxLen = r.Int(); r.Bytes(5); break;
                case 0x22: t.MaxLen = r.Int(); break;                                // IMAGE
                case 0xF1:                                                           // XML
                    // The schema collection names are read and discarded, and the value is then
                    // taken as plain text with no schema validation, which a real server applies
                    // to typed XML.
                    if (r.Byte() != 0) { r.BVarChar(); r.BVarChar(); r.UsVarChar(); }
                    t.Plp = true; break;
                case 0xF0:                                                           // UDT: base, esquema y tipo; valor binario
                    r.BVarChar(); r.BVarChar(); r.BVarChar(); t.Plp = true; break;
                default:
                    throw new NotSupportedException("Tipo de parámetro TDS no soportado por el sustituto: 0x" + t.Type.ToString("X2"));
            }
            return t;
        }

        public bool IsAnsi { get { return Type == 0xA7 || Type == 0xAF || Type == 0x23; } }
        public bool IsUnicodeText { get { return Type == 0xE7 || Type == 0xEF || Type == 0x63 || Type == 0xF1; } }
        public bool IsBinary { get { return Type == 0xA5 || Type == 0xAD || Type == 0x22 || Type == 0xF0; } }

        /// <summary>Lee el valor que sigue al TYPE_INFO; DBNull para NULL.</summary>
        public object ReadValue(TdsReader r)
        {
            if (Plp)
            {
                ulong total = r.ULong();
                if (total == ulong.MaxValue)
                    return DBNull.Value;
                var ms = new System.IO.MemoryStream();
                while (true)
                {
                    uint chunk = r.UInt();
                    if (chunk == 0) break;
                    byte[] b = r.Bytes((int)chunk);
                    ms.Write(b, 0, b.Length);
                }
                return Decode(ms.ToArray());
            }
            if (IsAnsi || IsUnicodeText || IsBinary)
            {
                int len;
                if (Type == 0x23 || Type == 0x63 || Type == 0x22)
                {
                    len = r.Int();
                    if (len < 0) return DBNull.Value;
                }
                else
                {
                    len = r.UShort();
                    if (len == 0xFFFF) return DBNull.Value;
                }
                return Decode(r.Bytes(len));
            }
            int n = FixedLen >= 0 ? FixedLen : r.Byte();
            if (n == 0)
                return DBNull.Value;
            byte[] d = r.Bytes(n);
            switch (Type)
            {
                case 0x30: return d[0];
                case 0x32: case 0x68: return d[0] != 0;
                case 0x34: case 0x38: case 0x7F: case 0x26:
                    if (n == 1) return d[0];
                    if (n == 2) return BitConverter.ToInt16(d, 0);
                    if (n == 4) return BitConverter.ToInt32(d, 0);
                    return BitConverter.ToInt64(d, 0);
                case 0x3B: case 0x3E: case 0x6D:
                    if (n == 4) return BitConverter.ToSingle(d, 0);
                    return BitConverter.ToDouble(d, 0);
                case 0x3C: case 0x7A: case 0x6E:
                    if (n == 4) return BitConverter.ToInt32(d, 0) / 10000m;
                    long money = ((long)BitConverter.ToInt32(d, 0) << 32) | BitConverter.ToUInt32(d, 4);
                    return money / 10000m;
                case 0x3D: case 0x3A: case 0x6F:
                    if (n == 4)
                        return new DateTime(1900, 1, 1).AddDays(BitConverter.ToUInt16(d, 0)).AddMinutes(BitConverter.ToUInt16(d, 2));
                    return new DateTime(1900, 1, 1).AddDays(BitConverter.ToInt32(d, 0))
                        .AddTicks((long)Math.Round(BitConverter.ToUInt32(d, 4) * 10000000m / 300m));
                case 0x6A: case 0x6C: case 0x37: case 0x3F:
                    return DecodeDecimal(d, Scale);
                case 0x24: return new Guid(d);
                case 0x28: return DateFromDays(d, 0);
                case 0x29: return TimeFromBytes(d, 0, n, Scale);
                case 0x2A: return DateFromDays(d, n - 3).Add(TimeFromBytes(d, 0, n - 3, Scale));
                case 0x2B:
                    {
                        DateTime utc = DateFromDays(d, n - 5).Add(TimeFromBytes(d, 0, n - 5, Scale));
                        short offset = BitConverter.ToInt16(d, n - 2);
                        return new DateTimeOffset(DateTime.SpecifyKind(utc, DateTimeKind.Utc)).ToOffset(TimeSpan.FromMinutes(offset));
                    }
            }
            throw new NotSupportedException("Tipo de parámetro TDS no soportado por el sustituto: 0x" + Type.ToString("X2"));
        }

        private object Decode(byte[] data)
        {
            if (IsBinary) return data;
            // Non-Unicode text is always decoded as Latin-1 here, while a real server uses the
            // code page of the collation sent with the parameter.
            string s = IsAnsi ? Encoding.Latin1.GetString(data) : Encoding.Unicode.GetString(data);
            return s.TrimStart('\uFEFF');
        }

        /// <summary>Decimal con más de 28 dígitos vuelve como texto exacto (PostgreSQL lo acepta así).</summary>
        private static object DecodeDecimal(byte[] d, int scale)
        {
            bool positive = d[0] == 1;
            byte[] mag = new byte[d.Length];
            Buffer.BlockCopy(d, 1, mag, 0, d.Length - 1);
            var value = new BigInteger(mag);
            if (value < (BigInteger.One << 96))
            {
                byte[] b = value.ToByteArray();
                byte[] p = new byte[12];
                Buffer.BlockCopy(b, 0, p, 0, Math.Min(12, b.Length));
                return new decimal(BitConverter.ToInt32(p, 0), BitConverter.ToInt32(p, 4), BitConverter.ToInt32(p, 8), !positive, (byte)scale);
            }
            string digits = value.ToString().PadLeft(scale + 1, '0');
            string text = scale > 0 ? digits.Substring(0, digits.Length - scale) + "." + digits.Substring(digits.Length - scale) : digits;
            return positive ? text : "-" + text;
        }

        private static DateTime DateFromDays(byte[] d, int offset)
        {
            int days = d[offset] | (d[offset + 1] << 8) | (d[offset + 2] << 16);
            return new DateTime(1, 1, 1).AddDays(days);
        }

        private static TimeSpan TimeFromBytes(byte[] d, int offset, int len, int scale)
        {
            long units = 0;
            for (int i = len - 1; i >= 0; i--)
                units = (units << 8) | d[offset + i];
            for (int i = scale; i < 7; i++)
                units *= 10;
            return TimeSpan.FromTicks(units);
        }
    }

    /// <summary>Parámetro recibido en una llamada RPC.</summary>
    internal sealed class TdsParam
    {
        public string Name;
        public byte Status;
        public TdsTypeInfo Type;
        public object Value;
        public bool ByRef { get { return (Status & 0x01) != 0; } }

        /// <summary>Nombre sin @.</summary>
        public string BareName { get { return Name != null && Name.StartsWith("@") ? Name.Substring(1) : Name ?? string.Empty; } }
    }

    internal enum TdsKind { Int, Bit, Float, Decimal, Money, DateTime, Date, Time, DateTime2, DateTimeOffset, Guid, NVarChar, VarBinary }

    /// <summary>Una columna de resultado (o el tipo de un valor de salida) tal como se manda al cliente.</summary>
    internal sealed class TdsColumn
    {
        public string Name;
        public TdsKind Kind;
        public int Size;       // bytes de enteros/flotantes; caracteres o bytes máximos (-1 = MAX)
        public byte Precision = 38;
        public byte Scale;

        private static readonly DateTime Epoch1900 = new DateTime(1900, 1, 1);

        public static TdsColumn ForParam(TdsTypeInfo t)
        {
            var c = new TdsColumn();
            switch (t.Type)
            {
                case 0x30: c.Kind = TdsKind.Int; c.Size = 1; break;
                case 0x34: c.Kind = TdsKind.Int; c.Size = 2; break;
                case 0x38: c.Kind = TdsKind.Int; c.Size = 4; break;
                case 0x7F: c.Kind = TdsKind.Int; c.Size = 8; break;
                case 0x26: c.Kind = TdsKind.Int; c.Size = t.MaxLen; break;
                case 0x32: case 0x68: c.Kind = TdsKind.Bit; break;
                case 0x3B: c.Kind = TdsKind.Float; c.Size = 4; break;
                case 0x3E: c.Kind = TdsKind.Float; c.Size = 8; break;
                case 0x6D: c.Kind = TdsKind.Float; c.Size = t.MaxLen; break;
                case 0x6A: case 0x6C: case 0x37: case 0x3F:
                    c.Kind = TdsKind.Decimal; c.Precision = t.Precision; c.Scale = t.Scale; break;
                case 0x3C: case 0x7A: case 0x6E: c.Kind = TdsKind.Money; break;
                case 0x3D: case 0x3A: case 0x6F: c.Kind = TdsKind.DateTime; break;
                case 0x28: c.Kind = TdsKind.Date; break;
                case 0x29: c.Kind = TdsKind.Time; c.Scale = t.Scale; break;
                case 0x2A: c.Kind = TdsKind.DateTime2; c.Scale = t.Scale; break;
                case 0x2B: c.Kind = TdsKind.DateTimeOffset; c.Scale = t.Scale; break;
                case 0x24: c.Kind = TdsKind.Guid; break;
                // Binary, image and UDT types become varbinary(max), and every type not listed,
                // including char, text and xml, becomes nvarchar(max). An output value can
                // therefore come back with a type other than the one the client declared, unlike
                // on a real server.
                case 0xA5: case 0xAD: case 0x22: case 0xF0: c.Kind = TdsKind.VarBinary; c.Size = -1; break;
                default: c.Kind = TdsKind.NVarChar; c.Size = -1; break;
            }
            return c;
        }

        public void WriteTypeInfo(TdsWriter w)
        {
            switch (Kind)
            {
                case TdsKind.Int: w.Byte(0x26); w.Byte((byte)Size); break;
                case TdsKind.Bit: w.Byte(0x68); w.Byte(1); break;
                case TdsKind.Float: w.Byte(0x6D); w.Byte((byte)Size); break;
                // Decimals always go out with length 17, and ExecuteRpc also raises output
                // precision to 38, whereas a real server sizes the value to 5, 9, 13 or 17 bytes
                // according to precision.
                case TdsKind.Decimal: w.Byte(0x6A); w.Byte(17); w.Byte(Precision); w.Byte(Scale); break;
                // Money and datetime are always sent in their 8-byte forms, even when the
                // parameter came in as the 4-byte smallmoney or smalldatetime, which a real server
                // would return in 4 bytes.
                case TdsKind.Money: w.Byte(0x6E); w.Byte(8); break;
                case TdsKind.DateTime: w.Byte(0x6F); w.Byte(8); break;
                case TdsKind.Date: w.Byte(0x28); break;
                case TdsKind.Time: w.Byte(0x29); w.Byte(Scale); break;
                case TdsKind.DateTime2: w.Byte(0x2A); w.Byte(Scale); break;
                case TdsKind.DateTimeOffset: w.Byte(0x2B); w.Byte(Scale); break;
                case TdsKind.Guid: w.Byte(0x24); w.Byte(16); break;
                case TdsKind.NVarChar:
                    w.Byte(0xE7); w.UShort(Size < 0 ? 0xFFFF : Size * 2); w.Bytes(TdsWriter.Collation); break;
                case TdsKind.VarBinary:
                    w.Byte(0xA5); w.UShort(Size < 0 ? 0xFFFF : Size); break;
            }
        }

        public void WriteValue(TdsWriter w, object value)
        {
            bool isNull = value == null || value is DBNull;
            switch (Kind)
            {
                case TdsKind.NVarChar:
                    WriteVariable(w, isNull ? null : Encoding.Unicode.GetBytes(AsString(value)));
                    return;
                case TdsKind.VarBinary:
                    WriteVariable(w, isNull ? null : (value as byte[] ?? Encoding.UTF8.GetBytes(AsString(value))));
                    return;
            }
            if (isNull)
            {
                w.Byte(0);
                return;
            }
            var inv = CultureInfo.InvariantCulture;
            switch (Kind)
            {
                case TdsKind.Int:
                    w.Byte((byte)Size);
                    if (Size == 1) w.Byte(Convert.ToByte(value, inv));
                    else if (Size == 2) w.UShort(Convert.ToInt16(value, inv));
                    else if (Size == 4) w.Int(Convert.ToInt32(value, inv));
                    else w.Long(Convert.ToInt64(value, inv));
                    break;
                case TdsKind.Bit:
                    w.Byte(1); w.Byte((byte)(Convert.ToBoolean(value, inv) ? 1 : 0)); break;
                case TdsKind.Float:
                    w.Byte((byte)Size);
                    if (Size == 4) w.Bytes(BitConverter.GetBytes(Convert.ToSingle(value, inv)));
                    else w.Bytes(BitConverter.GetBytes(Convert.ToDouble(value, inv)));
                    break;
                case TdsKind.Decimal: WriteDecimal(w, ToDecimal(value)); break;
                case TdsKind.Money:
                    {
                        long v = (long)Math.Round(ToDecimal(value) * 10000m, MidpointRounding.AwayFromZero);
                        w.Byte(8); w.Int((int)(v >> 32)); w.UInt((uint)v);
                        break;
                    }
                case TdsKind.DateTime:
                    {
                        DateTime dt = ToDateTime(value);
                        int days = (dt.Date - Epoch1900).Days;
                        long ticks300 = (long)Math.Round(dt.TimeOfDay.Ticks * 300m / 10000000m, MidpointRounding.AwayFromZero);
                        if (ticks300 >= 25920000) { days++; ticks300 = 0; }
                        w.Byte(8); w.Int(days); w.UInt((uint)ticks300);
                        break;
                    }
                case TdsKind.Date:
                    w.Byte(3); WriteDays(w, ToDateTime(value)); break;
                case TdsKind.Time:
                    {
                        TimeSpan ts = value is TimeOnly to ? to.ToTimeSpan() : value is TimeSpan t ? t : ToDateTime(value).TimeOfDay;
                        w.Byte((byte)TimeLength); WriteTime(w, ts.Ticks);
                        break;
                    }
                case TdsKind.DateTime2:
                    {
                        DateTime dt = ToDateTime(value);
                        w.Byte((byte)(TimeLength + 3)); WriteTime(w, dt.TimeOfDay.Ticks); WriteDays(w, dt);
                        break;
                    }
                case TdsKind.DateTimeOffset:
                    {
                        DateTimeOffset dto = value is DateTimeOffset o ? o
                            : value is DateTime d && d.Kind == DateTimeKind.Utc ? new DateTimeOffset(d)
                            : new DateTimeOffset(DateTime.SpecifyKind(ToDateTime(value), DateTimeKind.Unspecified), TimeSpan.Zero);
                        DateTime utc = dto.UtcDateTime;
                        w.Byte((byte)(TimeLength + 5)); WriteTime(w, utc.TimeOfDay.Ticks); WriteDays(w, utc);
                        w.UShort((short)dto.Offset.TotalMinutes);
                        break;
                    }
                case TdsKind.Guid:
                    w.Byte(16); w.Bytes(value is Guid g ? g.ToByteArray() : Guid.Parse(AsString(value)).ToByteArray()); break;
            }
        }

        private int TimeLength { get { return Scale <= 2 ? 3 : Scale <= 4 ? 4 : 5; } }

        private void WriteTime(TdsWriter w, long ticks)
        {
            long units = ticks;
            for (int i = Scale; i < 7; i++)
                units /= 10;
            for (int i = 0; i < TimeLength; i++)
                w.Byte((byte)(units >> (8 * i)));
        }

        private static void WriteDays(TdsWriter w, DateTime dt)
        {
            int days = (int)(dt.Date.Ticks / TimeSpan.TicksPerDay);
            w.Byte((byte)days); w.Byte((byte)(days >> 8)); w.Byte((byte)(days >> 16));
        }

        private void WriteDecimal(TdsWriter w, decimal value)
        {
            decimal d = Math.Round(value, Math.Min((int)Scale, 28), MidpointRounding.AwayFromZero);
            int[] bits = decimal.GetBits(d);
            int current = (bits[3] >> 16) & 0xFF;
            bool negative = bits[3] < 0;
            BigInteger mant = ((BigInteger)(uint)bits[2] << 64) | ((BigInteger)(uint)bits[1] << 32) | (uint)bits[0];
            if (current < Scale)
                mant *= BigInteger.Pow(10, Scale - current);
            byte[] mb = mant.ToByteArray();
            byte[] out16 = new byte[16];
            Buffer.BlockCopy(mb, 0, out16, 0, Math.Min(16, mb.Length));
            w.Byte(17);
            w.Byte((byte)(negative ? 0 : 1));
            w.Bytes(out16);
        }

        private static void WriteVariableMax(TdsWriter w, byte[] data)
        {
            if (data == null) { w.ULong(ulong.MaxValue); return; }
            w.ULong((ulong)data.Length);
            if (data.Length > 0) { w.UInt((uint)data.Length); w.Bytes(data); }
            w.UInt(0);
        }

        private void WriteVariable(TdsWriter w, byte[] data)
        {
            if (Size < 0) { WriteVariableMax(w, data); return; }
            if (data == null) { w.UShort(0xFFFF); return; }
            w.UShort(data.Length);
            w.Bytes(data);
        }

        private static decimal ToDecimal(object value)
        {
            if (value is string s) return decimal.Parse(s, NumberStyles.Float, CultureInfo.InvariantCulture);
            return Convert.ToDecimal(value, CultureInfo.InvariantCulture);
        }

        private static DateTime ToDateTime(object value)
        {
            if (value is DateOnly d) return d.ToDateTime(TimeOnly.MinValue);
            if (value is DateTimeOffset o) return o.DateTime;
            if (value is string s) return DateTime.Parse(s, CultureInfo.InvariantCulture);
            return Convert.ToDateTime(value, CultureInfo.InvariantCulture);
        }

        public static string AsString(object value)
        {
            if (value is string s) return s;
            if (value is bool b) return b ? "1" : "0";
            if (value is DateTime dt) return dt.ToString("yyyy-MM-dd HH:mm:ss.FFFFFFF", CultureInfo.InvariantCulture);
            if (value is byte[] bytes) return Convert.ToHexString(bytes);
            if (value is IEnumerable e)
            {
                var sb = new StringBuilder();
                foreach (object o in e)
                {
                    if (sb.Length > 0) sb.Append(',');
                    sb.Append(AsString(o));
                }
                return sb.ToString();
            }
            return Convert.ToString(value, CultureInfo.InvariantCulture);
        }
    }
}
