// A stand-in for SQL Server used by this project's tests and example: it speaks TDS 7.4 to SqlClient
// and translates every statement and procedure call to PostgreSQL.
// This file: TDS packets, the token writer, and decoding/encoding of TDS values.
using System.Numerics;
using System.Text;

namespace SqlServerStandIn;

/// <summary>TDS data type as sent in TYPE_INFO (of a parameter, a result column or a return value).</summary>
sealed class TdsType
{
    public byte Code;          // TDS type byte (0x26 INTN, 0xE7 NVARCHAR, ...)
    public int Len;            // length in TYPE_INFO; 0xFFFF = (max), values sent as PLP
    public byte Prec, Scale;   // DECIMALN/NUMERICN; scale of DATETIME2N/TIMEN
    public byte[] Collation;   // character types
    public int UserType;       // 0x50 for timestamp
    public List<TdsType> TvpColumns;

    public bool IsVar => Code is Tds.NVARCHAR or Tds.NCHAR or Tds.BIGVARCHAR or Tds.BIGCHAR or Tds.BIGVARBINARY or Tds.BIGBINARY;
    public bool IsPlp => Len == 0xFFFF && IsVar;
    public bool IsChar => Code is Tds.NVARCHAR or Tds.NCHAR or Tds.BIGVARCHAR or Tds.BIGCHAR;

    public static TdsType Int(int len) => new() { Code = Tds.INTN, Len = len };
    public static TdsType Bit() => new() { Code = Tds.BITN, Len = 1 };
    public static TdsType Decimal(byte p, byte s) => new() { Code = Tds.DECIMALN, Len = Tds.DecimalLen(p), Prec = p, Scale = s };
    public static TdsType DateTime() => new() { Code = Tds.DATETIMN, Len = 8 };
    public static TdsType Float(int len) => new() { Code = Tds.FLTN, Len = len };
    public static TdsType Guid() => new() { Code = Tds.GUIDN, Len = 16 };
    public static TdsType NVarChar(int chars) => new() { Code = Tds.NVARCHAR, Len = chars is < 0 or > 4000 ? 0xFFFF : chars * 2, Collation = Tds.Collation };
    public static TdsType VarBinary(int len) => new() { Code = Tds.BIGVARBINARY, Len = len is < 0 or > 8000 ? 0xFFFF : len };
    public override string ToString() => $"0x{Code:X2}({Len},{Prec},{Scale})";
}

static class Tds
{
    public const byte PKT_SQLBATCH = 0x01, PKT_RESPONSE = 0x04, PKT_RPC = 0x03, PKT_ATTENTION = 0x06,
        PKT_TM = 0x0E, PKT_LOGIN7 = 0x10, PKT_PRELOGIN = 0x12;
    public const byte TOK_COLMETADATA = 0x81, TOK_ERROR = 0xAA, TOK_INFO = 0xAB, TOK_RETURNVALUE = 0xAC,
        TOK_LOGINACK = 0xAD, TOK_ROW = 0xD1, TOK_ENVCHANGE = 0xE3, TOK_DONE = 0xFD, TOK_DONEPROC = 0xFE,
        TOK_DONEINPROC = 0xFF, TOK_RETURNSTATUS = 0x79;
    public const ushort DONE_MORE = 0x01, DONE_ERROR = 0x02, DONE_COUNT = 0x10, DONE_ATTN = 0x20;
    public const byte NULLTYPE = 0x1F, INT1 = 0x30, BIT = 0x32, INT2 = 0x34, INT4 = 0x38, FLT4 = 0x3B, DATETIME = 0x3D,
        FLT8 = 0x3E, INT8 = 0x7F, GUIDN = 0x24, INTN = 0x26, BITN = 0x68, DECIMALN = 0x6A, NUMERICN = 0x6C, FLTN = 0x6D,
        DATETIMN = 0x6F, DATEN = 0x28, TIMEN = 0x29, DATETIME2N = 0x2A, BIGVARBINARY = 0xA5, BIGVARCHAR = 0xA7,
        BIGBINARY = 0xAD, BIGCHAR = 0xAF, NVARCHAR = 0xE7, NCHAR = 0xEF, NTEXT = 0x63, TVP = 0xF3;

    /// <summary>SQL_Latin1_General_CP1_CI_AS</summary>
    public static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };
    public static readonly DateTime Epoch1900 = new(1900, 1, 1);

    public static int DecimalLen(int prec) => prec <= 9 ? 5 : prec <= 19 ? 9 : prec <= 28 ? 13 : 17;

    /// <summary>Reads one whole message (its packets up to end-of-message); null at end of stream.</summary>
    public static (byte type, byte status, byte[] data)? ReadMessage(Stream s)
    {
        var body = new MemoryStream();
        var hdr = new byte[8];
        byte type = 0, status = 0;
        for (bool first = true; ; first = false)
        {
            if (!ReadExact(s, hdr)) return null;
            int len = (hdr[2] << 8) | hdr[3];
            if (len < 8) throw new InvalidDataException("bad TDS packet length");
            var payload = new byte[len - 8];
            if (!ReadExact(s, payload)) return null;
            if (first) { type = hdr[0]; status = hdr[1]; }
            body.Write(payload);
            if ((hdr[1] & 0x01) != 0) return (type, status, body.ToArray());
        }
    }

    static bool ReadExact(Stream s, byte[] buf)
    {
        for (int off = 0, r; off < buf.Length; off += r)
            if ((r = s.Read(buf, off, buf.Length - off)) <= 0) return false;
        return true;
    }

    public static void SendMessage(Stream s, byte type, byte[] data, int packetSize)
    {
        int chunk = Math.Max(512, packetSize) - 8, off = 0;
        byte id = 1;
        var buf = new MemoryStream();
        do
        {
            int n = Math.Min(chunk, data.Length - off), len = n + 8;
            bool last = off + n >= data.Length;
            buf.Write(new byte[] { type, (byte)(last ? 1 : 0), (byte)(len >> 8), (byte)len, 0, 0, id++, 0 });
            buf.Write(data, off, n);
            off += n;
        } while (off < data.Length);
        s.Write(buf.GetBuffer(), 0, (int)buf.Length);
        s.Flush();
    }
}

/// <summary>Little-endian reader over a request body.</summary>
sealed class TdsReader
{
    readonly byte[] b; public int Pos;
    public TdsReader(byte[] data) { b = data; }
    public int Remaining => b.Length - Pos;
    public byte Byte() => b[Pos++];
    public byte Peek() => b[Pos];
    public ushort UShort() { var v = BitConverter.ToUInt16(b, Pos); Pos += 2; return v; }
    public int Int() { var v = BitConverter.ToInt32(b, Pos); Pos += 4; return v; }
    public byte[] Bytes(int n) { var r = new byte[n]; Array.Copy(b, Pos, r, 0, n); Pos += n; return r; }
    public string Unicode(int chars) { var s = Encoding.Unicode.GetString(b, Pos, chars * 2); Pos += chars * 2; return s; }
    public string BVarChar() => Unicode(Byte());
    public void SkipAllHeaders() { if (Remaining >= 4) Pos += BitConverter.ToInt32(b, Pos); }

    public TdsType TypeInfo()
    {
        var t = new TdsType { Code = Byte() };
        switch (t.Code)
        {
            case Tds.NULLTYPE: break;
            case Tds.INT1: case Tds.BIT: t.Len = 1; break;
            case Tds.INT2: t.Len = 2; break;
            case Tds.INT4: case Tds.FLT4: t.Len = 4; break;
            case Tds.INT8: case Tds.FLT8: case Tds.DATETIME: t.Len = 8; break;
            case Tds.GUIDN: case Tds.INTN: case Tds.BITN: case Tds.FLTN: case Tds.DATETIMN: t.Len = Byte(); break;
            case Tds.DECIMALN: case Tds.NUMERICN: t.Len = Byte(); t.Prec = Byte(); t.Scale = Byte(); break;
            case Tds.DATEN: break;
            case Tds.TIMEN: case Tds.DATETIME2N: t.Scale = Byte(); break;
            case Tds.BIGVARBINARY: case Tds.BIGBINARY: t.Len = UShort(); break;
            case Tds.BIGVARCHAR: case Tds.BIGCHAR: case Tds.NVARCHAR: case Tds.NCHAR: t.Len = UShort(); t.Collation = Bytes(5); break;
            case Tds.NTEXT: t.Len = Int(); t.Collation = Bytes(5); break; // SqlClient's sp_executesql text over 4000 characters
            case Tds.TVP:
                BVarChar(); BVarChar(); BVarChar(); // database, schema, type name
                ushort n = UShort();
                t.TvpColumns = new List<TdsType>();
                for (int i = 0; n != 0xFFFF && i < n; i++)
                {
                    Int(); ushort flags = UShort();
                    var ct = TypeInfo(); BVarChar();
                    if ((flags & 0x0200) != 0) ct.UserType = -1; // a default column is not sent in rows
                    t.TvpColumns.Add(ct);
                }
                while (Peek() != 0) { byte tok = Byte(); Pos += UShort() * (tok == 0x10 ? 3 : 2); } // ORDER_UNIQUE, COLUMN_ORDERING
                Byte();
                break;
            default: throw new NotSupportedException($"parameter type 0x{t.Code:X2} is not supported by the SQL Server stand-in");
        }
        return t;
    }

    /// <summary>Reads a value of the given type; null for NULL.</summary>
    public object Value(TdsType t)
    {
        switch (t.Code)
        {
            case Tds.NULLTYPE: return null;
            case Tds.INT1: return Byte();
            case Tds.BIT: return Byte() != 0;
            case Tds.INT2: return (short)UShort();
            case Tds.INT4: return Int();
            case Tds.INT8: return BitConverter.ToInt64(Bytes(8));
            case Tds.FLT4: return BitConverter.ToSingle(Bytes(4));
            case Tds.FLT8: return BitConverter.ToDouble(Bytes(8));
            case Tds.DATETIME: return DateTimeValue(Bytes(8));
            case Tds.NTEXT: { int n = Int(); return n == -1 ? null : Encoding.Unicode.GetString(Bytes(n)); }
            case Tds.TVP:
                var rows = new List<object[]>();
                while (Byte() == 0x01) // TVP_ROW
                    rows.Add(t.TvpColumns.Select(c => c.UserType == -1 ? null : Value(c)).ToArray());
                return rows;
        }
        byte[] d;
        if (t.IsPlp)
        {
            ulong total = BitConverter.ToUInt64(Bytes(8));
            if (total == ulong.MaxValue) return null;
            var ms = new MemoryStream();
            for (int n; (n = Int()) != 0;) ms.Write(Bytes(n));
            d = ms.ToArray();
        }
        else
        {
            int len = t.IsVar ? UShort() : Byte();
            if (t.IsVar ? len == 0xFFFF : len == 0) return null;
            d = Bytes(len);
        }
        switch (t.Code)
        {
            case Tds.INTN: return d.Length switch { 1 => d[0], 2 => BitConverter.ToInt16(d), 4 => BitConverter.ToInt32(d), _ => (object)BitConverter.ToInt64(d) };
            case Tds.BITN: return d[0] != 0;
            case Tds.FLTN: return d.Length == 4 ? BitConverter.ToSingle(d) : BitConverter.ToDouble(d);
            case Tds.GUIDN: return new Guid(d);
            case Tds.DATETIMN: return DateTimeValue(d);
            case Tds.DECIMALN: case Tds.NUMERICN:
                var mag = new BigInteger(d.AsSpan(1), isUnsigned: true);
                return (decimal)(d[0] == 0 ? -mag : mag) / Pow10(t.Scale);
            case Tds.DATEN: return DateTime.MinValue.AddDays(d[0] | d[1] << 8 | d[2] << 16);
            case Tds.TIMEN: return TimeSpan.FromTicks(Units(d, d.Length) * TicksPerUnit(t.Scale));
            case Tds.DATETIME2N:
                int tl = d.Length - 3;
                return DateTime.MinValue.AddDays(d[tl] | d[tl + 1] << 8 | d[tl + 2] << 16).AddTicks(Units(d, tl) * TicksPerUnit(t.Scale));
            case Tds.NVARCHAR: case Tds.NCHAR: return Encoding.Unicode.GetString(d);
            case Tds.BIGVARCHAR: case Tds.BIGCHAR: return Encoding.Latin1.GetString(d);
            default: return d;
        }
    }

    static long Units(byte[] d, int n) { long v = 0; for (int i = n - 1; i >= 0; i--) v = (v << 8) | d[i]; return v; }
    static long TicksPerUnit(int scale) { long r = 1; for (int i = scale; i < 7; i++) r *= 10; return r; }
    static decimal Pow10(int n) { decimal r = 1; for (int i = 0; i < n; i++) r *= 10; return r; }

    static DateTime DateTimeValue(byte[] d) => d.Length == 4
        ? Tds.Epoch1900.AddDays(BitConverter.ToUInt16(d, 0)).AddMinutes(BitConverter.ToUInt16(d, 2))
        : Tds.Epoch1900.AddDays(BitConverter.ToInt32(d, 0)).AddTicks((long)Math.Round(BitConverter.ToUInt32(d, 4) * 10000000.0 / 300.0));
}

/// <summary>Builds the token stream of one response message.</summary>
sealed class TdsWriter
{
    readonly MemoryStream ms = new();
    int lastDone = -1;
    public byte[] ToArray() => ms.ToArray();

    public void Byte(byte v) => ms.WriteByte(v);
    public void UShort(int v) { ms.WriteByte((byte)v); ms.WriteByte((byte)(v >> 8)); }
    public void Int(int v) => ms.Write(BitConverter.GetBytes(v));
    public void Long(long v) => ms.Write(BitConverter.GetBytes(v));
    public void Bytes(byte[] v) => ms.Write(v);
    public void BVarChar(string s) { Byte((byte)s.Length); Bytes(Encoding.Unicode.GetBytes(s)); }
    public void USVarChar(string s) { UShort(s.Length); Bytes(Encoding.Unicode.GetBytes(s)); }

    public void EnvChange(byte type, string newValue, string oldValue) =>
        EnvChangeBinary(type, Encoding.Unicode.GetBytes(newValue), Encoding.Unicode.GetBytes(oldValue), 2);

    /// <summary>ENVCHANGE; lengths are in bytes, or in characters (unit 2) for the string kinds.</summary>
    public void EnvChangeBinary(byte type, byte[] newValue, byte[] oldValue, int unit = 1)
    {
        Byte(Tds.TOK_ENVCHANGE); UShort(3 + newValue.Length + oldValue.Length); Byte(type);
        Byte((byte)(newValue.Length / unit)); Bytes(newValue); Byte((byte)(oldValue.Length / unit)); Bytes(oldValue);
    }

    public void LoginAck(string progName)
    {
        Byte(Tds.TOK_LOGINACK); UShort(10 + progName.Length * 2);
        Byte(1); Bytes(new byte[] { 0x74, 0x00, 0x00, 0x04 }); // SQL_TSQL, TDS 7.4
        BVarChar(progName); Bytes(new byte[] { 11, 0, 0x0C, 0x38 }); // version 11.0.3128
    }

    public void Message(bool error, int number, byte cls, string text)
    {
        if (text.Length > 4000) text = text[..4000];
        const string server = "SQLSTANDIN";
        Byte(error ? Tds.TOK_ERROR : Tds.TOK_INFO);
        UShort(4 + 1 + 1 + 2 + text.Length * 2 + 1 + server.Length * 2 + 1 + 4);
        Int(number); Byte(1); Byte(cls); USVarChar(text); BVarChar(server); BVarChar(""); Int(1);
    }

    public void Done(byte token, ushort status, ushort curCmd, long count)
    {
        Byte(token);
        if (token == Tds.TOK_DONE) lastDone = (int)ms.Length;
        UShort(status); UShort(curCmd); Long(count);
    }

    /// <summary>Clears DONE_MORE on the last DONE written, making it the final one; false if there is none.</summary>
    public bool FinishDone()
    {
        if (lastDone < 0) return false;
        ms.GetBuffer()[lastDone] &= unchecked((byte)~Tds.DONE_MORE);
        return true;
    }

    public void ReturnStatus(int v) { Byte(Tds.TOK_RETURNSTATUS); Int(v); }

    public void TypeInfo(TdsType t)
    {
        Byte(t.Code);
        switch (t.Code)
        {
            case Tds.DECIMALN: case Tds.NUMERICN: Byte((byte)t.Len); Byte(t.Prec); Byte(t.Scale); break;
            case Tds.DATEN: break;
            case Tds.TIMEN: case Tds.DATETIME2N: Byte(t.Scale); break;
            case Tds.BIGVARBINARY: case Tds.BIGBINARY: UShort(t.Len); break;
            case Tds.NVARCHAR: case Tds.NCHAR: case Tds.BIGVARCHAR: case Tds.BIGCHAR: UShort(t.Len); Bytes(t.Collation ?? Tds.Collation); break;
            default: Byte((byte)t.Len); break; // INTN, BITN, FLTN, DATETIMN, GUIDN
        }
    }

    public void ColMetadata(IList<(string name, TdsType type)> cols)
    {
        Byte(Tds.TOK_COLMETADATA); UShort(cols.Count);
        foreach (var (name, type) in cols) { Int(type.UserType); UShort(0x0009); TypeInfo(type); BVarChar(name); } // nullable, updateable unknown
    }

    public void Row(IList<TdsType> types, object[] values)
    {
        Byte(Tds.TOK_ROW);
        for (int i = 0; i < types.Count; i++) Value(types[i], values[i]);
    }

    public void ReturnValue(int ordinal, string name, TdsType t, object value)
    {
        Byte(Tds.TOK_RETURNVALUE); UShort(ordinal); BVarChar(name); Byte(0x01);
        Int(t.UserType); UShort(0x0001); TypeInfo(t); Value(t, value);
    }

    /// <summary>Writes a value of the given type (converting from what PostgreSQL returned); null = NULL.</summary>
    public void Value(TdsType t, object v)
    {
        if (v is DBNull) v = null;
        if (t.IsVar)
        {
            var d = v == null ? null : Bin(t, v);
            if (!t.IsPlp) { UShort(d?.Length ?? 0xFFFF); if (d != null) Bytes(d); return; }
            if (d == null) { Long(-1); return; }
            Long(d.Length);
            if (d.Length > 0) { Int(d.Length); Bytes(d); }
            Int(0);
            return;
        }
        if (v == null) { Byte(0); return; }
        var inv = System.Globalization.CultureInfo.InvariantCulture;
        switch (t.Code)
        {
            case Tds.INTN:
                Byte((byte)t.Len);
                if (t.Len == 1) Byte(Convert.ToByte(v, inv));
                else if (t.Len == 2) UShort(Convert.ToInt16(v, inv));
                else if (t.Len == 4) Int(Convert.ToInt32(v, inv));
                else Long(Convert.ToInt64(v, inv));
                break;
            case Tds.BITN: Byte(1); Byte((byte)(Convert.ToBoolean(v, inv) ? 1 : 0)); break;
            case Tds.FLTN:
                Byte((byte)t.Len);
                Bytes(t.Len == 4 ? BitConverter.GetBytes(Convert.ToSingle(v, inv)) : BitConverter.GetBytes(Convert.ToDouble(v, inv)));
                break;
            case Tds.GUIDN: Byte(16); Bytes((v is Guid g ? g : System.Guid.Parse(v.ToString())).ToByteArray()); break;
            case Tds.DATETIMN:
                {
                    var dt = ToDateTime(v);
                    int days = (int)Math.Floor((dt - Tds.Epoch1900).TotalDays);
                    long ticks = (long)Math.Round((dt - Tds.Epoch1900.AddDays(days)).Ticks * 300.0 / 10000000.0);
                    if (ticks >= 300L * 86400) { days++; ticks = 0; }
                    Byte(8); Int(days); Int((int)(uint)ticks);
                    break;
                }
            case Tds.DATETIME2N: case Tds.DATEN:
                {
                    var dt = ToDateTime(v);
                    int tl = t.Code == Tds.DATEN ? 0 : t.Scale <= 2 ? 3 : t.Scale <= 4 ? 4 : 5;
                    long units = dt.TimeOfDay.Ticks / TicksPerUnit(t.Scale);
                    int days = (int)(dt.Date - DateTime.MinValue).TotalDays;
                    Byte((byte)(tl + 3));
                    for (int i = 0; i < tl; i++) Byte((byte)(units >> (8 * i)));
                    Byte((byte)days); Byte((byte)(days >> 8)); Byte((byte)(days >> 16));
                    break;
                }
            case Tds.TIMEN:
                {
                    long units = (v is TimeSpan ts ? ts : ToDateTime(v).TimeOfDay).Ticks / TicksPerUnit(t.Scale);
                    int tl = t.Scale <= 2 ? 3 : t.Scale <= 4 ? 4 : 5;
                    Byte((byte)tl);
                    for (int i = 0; i < tl; i++) Byte((byte)(units >> (8 * i)));
                    break;
                }
            case Tds.DECIMALN: case Tds.NUMERICN:
                {
                    var mag = Scaled(Convert.ToDecimal(v, inv), t.Scale);
                    Byte((byte)t.Len); Byte((byte)(mag.Sign < 0 ? 0 : 1));
                    var outb = new byte[t.Len - 1];
                    var bytes = BigInteger.Abs(mag).ToByteArray(isUnsigned: true);
                    Array.Copy(bytes, outb, Math.Min(bytes.Length, outb.Length));
                    Bytes(outb);
                    break;
                }
            default: throw new NotSupportedException($"cannot send type 0x{t.Code:X2}");
        }
    }

    static long TicksPerUnit(int scale) { long r = 1; for (int i = scale; i < 7; i++) r *= 10; return r; }

    static DateTime ToDateTime(object v) => v switch
    {
        DateTime d => d, DateTimeOffset o => o.DateTime, DateOnly d => d.ToDateTime(TimeOnly.MinValue), _ => Convert.ToDateTime(v)
    };

    static byte[] Bin(TdsType t, object v)
    {
        if (t.IsChar)
        {
            string s = v as string ?? Convert.ToString(v, System.Globalization.CultureInfo.InvariantCulture);
            return t.Code is Tds.NVARCHAR or Tds.NCHAR ? Encoding.Unicode.GetBytes(s) : Encoding.Latin1.GetBytes(s);
        }
        if (v is byte[] b) return b;
        if (v is long l) { var r = BitConverter.GetBytes(l); Array.Reverse(r); return r; } // a bigint as a rowversion
        return Encoding.UTF8.GetBytes(v.ToString());
    }

    /// <summary>value * 10^scale rounded to an integer, exactly.</summary>
    static BigInteger Scaled(decimal m, int scale)
    {
        m = Math.Round(m, Math.Min(scale, 28), MidpointRounding.AwayFromZero);
        int[] bits = decimal.GetBits(m);
        var mant = new BigInteger((uint)bits[0]) | new BigInteger((uint)bits[1]) << 32 | new BigInteger((uint)bits[2]) << 64;
        int s = (bits[3] >> 16) & 0xFF;
        mant = s < scale ? mant * BigInteger.Pow(10, scale - s) : mant / BigInteger.Pow(10, s - scale);
        return bits[3] < 0 ? -mant : mant;
    }
}
