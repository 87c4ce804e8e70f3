// SQL Server column types, and moving values between SQLite storage, CLR values and TDS.
using System.Globalization;
using System.Numerics;
using System.Text;

namespace SqlServerStandIn;

enum TT { Int, BigInt, SmallInt, TinyInt, Bit, Decimal, Float, Real, Date, DateTime, DateTime2, Time, Guid, NVarChar, VarBinary }

sealed class SqlT
{
    public TT T; public byte P, S;
    public SqlT(TT t, byte p = 0, byte s = 0) { T = t; P = p; S = s; }
    public string Ddl => T switch
    {
        TT.Decimal => $"decimal({(P == 0 ? 38 : P)},{S})", TT.NVarChar => "nvarchar", TT.VarBinary => "varbinary",
        TT.Guid => "uniqueidentifier", _ => T.ToString().ToLowerInvariant(),
    };
}

sealed class SqlErr : Exception
{
    public int Number;
    public SqlErr(int number, string msg) : base(msg) { Number = number; }
}

static class Types
{
    static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

    public static SqlT Parse(string decl)
    {
        if (decl == null) return null;
        string d = decl.Replace("\"", "").Replace("[", "").Replace("]", "").Replace(" ", "").ToLowerInvariant();
        int p = d.IndexOf('(');
        string name = p < 0 ? d : d[..p];
        var args = p < 0 ? Array.Empty<string>() : d[(p + 1)..].TrimEnd(')').Split(',');
        byte Arg(int i, byte def) => i < args.Length && byte.TryParse(args[i], out var b) ? b : def;
        return name switch
        {
            "int" or "integer" => new SqlT(TT.Int),
            "bigint" => new SqlT(TT.BigInt),
            "smallint" => new SqlT(TT.SmallInt),
            "tinyint" => new SqlT(TT.TinyInt),
            "bit" => new SqlT(TT.Bit),
            "decimal" or "numeric" or "dec" => new SqlT(TT.Decimal, Arg(0, 18), Arg(1, 0)),
            "money" or "smallmoney" => new SqlT(TT.Decimal, 19, 4),
            "float" or "double" => new SqlT(TT.Float),
            "real" => new SqlT(TT.Real),
            "date" => new SqlT(TT.Date),
            "datetime" or "smalldatetime" => new SqlT(TT.DateTime),
            "datetime2" or "datetimeoffset" => new SqlT(TT.DateTime2),
            "time" => new SqlT(TT.Time),
            "uniqueidentifier" => new SqlT(TT.Guid),
            "char" or "varchar" or "nchar" or "nvarchar" or "text" or "ntext" or "sysname" or "xml" => new SqlT(TT.NVarChar),
            "binary" or "varbinary" or "image" or "rowversion" or "timestamp" => new SqlT(TT.VarBinary),
            _ => null,
        };
    }

    // SQLite storage value -> CLR value of the column type (throws when it does not fit).
    public static object ToClr(object v, SqlT t)
    {
        if (v == null) return null;
        switch (t.T)
        {
            case TT.Int: return checked((int)ToLong(v));
            case TT.BigInt: return ToLong(v);
            case TT.SmallInt: return checked((short)ToLong(v));
            case TT.TinyInt: return checked((byte)ToLong(v));
            case TT.Bit: return v switch { long l => l != 0, double d => d != 0, string s => s == "1" || s.Equals("true", StringComparison.OrdinalIgnoreCase) ? true : s == "0" || s.Equals("false", StringComparison.OrdinalIgnoreCase) ? false : throw new FormatException(), _ => throw new FormatException() };
            case TT.Decimal: return Math.Round(v switch { long l => l, double d => (decimal)d, string s => decimal.Parse(s, NumberStyles.Float, Inv), _ => throw new FormatException() }, t.S, MidpointRounding.AwayFromZero);
            case TT.Float: case TT.Real: return v switch { long l => (double)l, double d => d, string s => double.Parse(s, Inv), _ => throw new FormatException() };
            case TT.Date: return ToDate(v).Date;
            case TT.DateTime: case TT.DateTime2: return ToDate(v);
            case TT.Time: return v is string ts ? (ToDate("2000-01-01 " + ts) - new DateTime(2000, 1, 1)) : throw new FormatException();
            case TT.Guid: return v switch { string s => Guid.Parse(s), byte[] b when b.Length == 16 => new Guid(b), _ => throw new FormatException() };
            case TT.VarBinary: return v is byte[] bb ? bb : Encoding.UTF8.GetBytes(Text(v));
            default: return Text(v);
        }
    }

    static long ToLong(object v) => v switch
    {
        long l => l,
        double d when d == Math.Floor(d) => checked((long)d),
        string s => long.Parse(s.Trim(), Inv),
        _ => throw new FormatException(),
    };
    static DateTime ToDate(object v) => v is string s ? DateTime.Parse(s, Inv, DateTimeStyles.AllowWhiteSpaces) : throw new FormatException();
    public static string Text(object v) => v switch
    {
        null => null, string s => s, double d => d.ToString("R", Inv), IFormattable f => f.ToString(null, Inv),
        byte[] b => Convert.ToHexString(b), _ => v.ToString(),
    };

    public static string Date(DateTime d) => d.ToString("yyyy-MM-dd", Inv);
    public static string DateTimeText(DateTime d) => d.ToString("yyyy-MM-dd HH:mm:ss.FFFFFFF", Inv);

    // CLR value -> SQLite storage (the same forms the rewritten SQL produces: dates as text, guids as upper-case text, bits as 0/1).
    public static object ToStorage(object v, SqlT t = null) => v switch
    {
        null or DBNull => null,
        bool b => b ? 1L : 0L,
        byte or short or int or long or sbyte or ushort or uint => Convert.ToInt64(v, Inv),
        decimal m => (double)m,
        float f => (double)f,
        double d => d,
        DateTime dt => t?.T == TT.Date ? Date(dt) : DateTimeText(dt),
        DateTimeOffset o => DateTimeText(o.DateTime),
        TimeSpan ts => ts.ToString("c", Inv),
        Guid g => g.ToString().ToUpperInvariant(),
        string s => s,
        byte[] b => b,
        _ => Text(v),
    };

    // Type of a column nothing declared: from the values it holds.
    public static SqlT FromValues(List<object[]> rows, int i)
    {
        bool anyText = false, anyReal = false, anyBlob = false, anyInt = false; long max = 0, min = 0;
        foreach (var r in rows)
            switch (r[i])
            {
                case long l: anyInt = true; max = Math.Max(max, l); min = Math.Min(min, l); break;
                case double: anyReal = true; break;
                case string: anyText = true; break;
                case byte[]: anyBlob = true; break;
            }
        if (anyText) return new SqlT(TT.NVarChar);
        if (anyBlob) return new SqlT(TT.VarBinary);
        if (anyReal) return new SqlT(TT.Float);
        if (anyInt && (max > int.MaxValue || min < int.MinValue)) return new SqlT(TT.BigInt);
        return new SqlT(TT.Int);
    }

    // ---------- TDS encoding ----------
    public static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 }; // SQL_Latin1_General_CP1_CI_AS

    static int DecBytes(byte p) => p <= 9 ? 4 : p <= 19 ? 8 : p <= 28 ? 12 : 16;

    public static void WriteTypeInfo(BinaryWriter w, SqlT t)
    {
        switch (t.T)
        {
            case TT.Int: w.Write((byte)0x26); w.Write((byte)4); break;
            case TT.BigInt: w.Write((byte)0x26); w.Write((byte)8); break;
            case TT.SmallInt: w.Write((byte)0x26); w.Write((byte)2); break;
            case TT.TinyInt: w.Write((byte)0x26); w.Write((byte)1); break;
            case TT.Bit: w.Write((byte)0x68); w.Write((byte)1); break;
            case TT.Decimal: w.Write((byte)0x6A); w.Write((byte)(1 + DecBytes(t.P))); w.Write(t.P); w.Write(t.S); break;
            case TT.Float: w.Write((byte)0x6D); w.Write((byte)8); break;
            case TT.Real: w.Write((byte)0x6D); w.Write((byte)4); break;
            case TT.Date: w.Write((byte)0x28); break;
            case TT.DateTime: w.Write((byte)0x6F); w.Write((byte)8); break;
            // datetime2 and time are always announced with scale 7, while SQL Server announces
            // each column's declared scale.
            case TT.DateTime2: w.Write((byte)0x2A); w.Write((byte)7); break;
            case TT.Time: w.Write((byte)0x29); w.Write((byte)7); break;
            case TT.Guid: w.Write((byte)0x24); w.Write((byte)16); break;
            // Binary and character columns are always announced as max types (length 0xFFFF,
            // values sent as PLP), unlike SQL Server, which announces the declared length for
            // columns that are not max.
            case TT.VarBinary: w.Write((byte)0xA5); w.Write((ushort)0xFFFF); break;
            default: w.Write((byte)0xE7); w.Write((ushort)0xFFFF); w.Write(Collation); break;
        }
    }

    public static void WriteValue(BinaryWriter w, SqlT t, object v)
    {
        if (v == null)
        {
            if (t.T is TT.NVarChar or TT.VarBinary) w.Write(ulong.MaxValue); else w.Write((byte)0);
            return;
        }
        switch (t.T)
        {
            case TT.Int: w.Write((byte)4); w.Write((int)v); break;
            case TT.BigInt: w.Write((byte)8); w.Write((long)v); break;
            case TT.SmallInt: w.Write((byte)2); w.Write((short)v); break;
            case TT.TinyInt: w.Write((byte)1); w.Write((byte)v); break;
            case TT.Bit: w.Write((byte)1); w.Write((bool)v ? (byte)1 : (byte)0); break;
            case TT.Decimal:
                {
                    decimal m = (decimal)v; int n = DecBytes(t.P);
                    var mag = new BigInteger(Math.Abs(m) * (decimal)Math.Pow(10, t.S)).ToByteArray();
                    w.Write((byte)(n + 1)); w.Write(m >= 0 ? (byte)1 : (byte)0);
                    for (int i = 0; i < n; i++) w.Write(i < mag.Length ? mag[i] : (byte)0);
                    break;
                }
            case TT.Float: w.Write((byte)8); w.Write((double)v); break;
            case TT.Real: w.Write((byte)4); w.Write((float)(double)v); break;
            case TT.Date: w.Write((byte)3); Write3(w, ((DateTime)v - DateTime.MinValue).Days); break;
            case TT.DateTime:
                {
                    var d = (DateTime)v; var b = new DateTime(1900, 1, 1);
                    w.Write((byte)8); w.Write((int)(d.Date - b).TotalDays); w.Write((uint)Math.Round(d.TimeOfDay.Ticks / (TimeSpan.TicksPerMillisecond * 10 / 3.0)));
                    break;
                }
            case TT.DateTime2:
                {
                    var d = (DateTime)v;
                    w.Write((byte)8); Write5(w, d.TimeOfDay.Ticks); Write3(w, (d.Date - DateTime.MinValue).Days);
                    break;
                }
            case TT.Time: w.Write((byte)5); Write5(w, ((TimeSpan)v).Ticks); break;
            case TT.Guid: w.Write((byte)16); w.Write(((Guid)v).ToByteArray()); break;
            case TT.VarBinary: Plp(w, (byte[])v); break;
            default: Plp(w, Encoding.Unicode.GetBytes((string)v)); break;
        }
    }

    static void Write3(BinaryWriter w, int x) { w.Write((byte)x); w.Write((byte)(x >> 8)); w.Write((byte)(x >> 16)); }
    static void Write5(BinaryWriter w, long x) { for (int i = 0; i < 5; i++) w.Write((byte)(x >> (8 * i))); }
    static void Plp(BinaryWriter w, byte[] b)
    {
        w.Write((ulong)b.Length);
        if (b.Length > 0) { w.Write(b.Length); w.Write(b); }
        w.Write(0);
    }

    // ---------- TDS decoding of RPC parameter values (TYPE_INFO + value) ----------
    public static (SqlT, object) ReadParam(BinaryReader r)
    {
        byte type = r.ReadByte();
        switch (type)
        {
            case 0x30: return (new SqlT(TT.TinyInt), (long)r.ReadByte());
            case 0x34: return (new SqlT(TT.SmallInt), (long)r.ReadInt16());
            case 0x38: return (new SqlT(TT.Int), (long)r.ReadInt32());
            case 0x7F: return (new SqlT(TT.BigInt), r.ReadInt64());
            case 0x32: return (new SqlT(TT.Bit), (long)r.ReadByte());
            case 0x3E: return (new SqlT(TT.Float), r.ReadDouble());
            case 0x26:
                {
                    byte max = r.ReadByte(), len = r.ReadByte();
                    var t = new SqlT(max switch { 1 => TT.TinyInt, 2 => TT.SmallInt, 8 => TT.BigInt, _ => TT.Int });
                    return (t, len switch { 0 => null, 1 => (long)r.ReadByte(), 2 => (long)r.ReadInt16(), 4 => (long)r.ReadInt32(), _ => r.ReadInt64() });
                }
            case 0x68: { r.ReadByte(); byte len = r.ReadByte(); return (new SqlT(TT.Bit), len == 0 ? null : (long)(r.ReadByte() != 0 ? 1 : 0)); }
            case 0x6D: { r.ReadByte(); byte len = r.ReadByte(); return (new SqlT(TT.Float), len == 0 ? null : len == 4 ? (double)r.ReadSingle() : r.ReadDouble()); }
            case 0x6A: case 0x6C:
                {
                    r.ReadByte(); byte p = r.ReadByte(), s = r.ReadByte(), len = r.ReadByte();
                    var t = new SqlT(TT.Decimal, p, s);
                    if (len == 0) return (t, null);
                    bool pos = r.ReadByte() == 1; var mag = r.ReadBytes(len - 1);
                    var bi = new BigInteger(mag.Concat(new byte[] { 0 }).ToArray());
                    decimal m = (decimal)bi / (decimal)Math.Pow(10, s);
                    return (t, (object)(double)(pos ? m : -m));
                }
            case 0x6E:
                {
                    r.ReadByte(); byte len = r.ReadByte(); var t = new SqlT(TT.Decimal, 19, 4);
                    if (len == 0) return (t, null);
                    long raw = len == 4 ? r.ReadInt32() : ((long)r.ReadInt32() << 32) | r.ReadUInt32();
                    return (t, raw / 10000.0);
                }
            case 0x6F:
                {
                    r.ReadByte(); byte len = r.ReadByte(); var t = new SqlT(TT.DateTime);
                    if (len == 0) return (t, null);
                    var b = new DateTime(1900, 1, 1);
                    var d = len == 4 ? b.AddDays(r.ReadUInt16()).AddMinutes(r.ReadUInt16()) : b.AddDays(r.ReadInt32()).AddTicks((long)Math.Round(r.ReadUInt32() * TimeSpan.TicksPerMillisecond * 10 / 3.0));
                    return (t, DateTimeText(d));
                }
            case 0x28: { byte len = r.ReadByte(); return (new SqlT(TT.Date), len == 0 ? null : Date(DateTime.MinValue.AddDays(Read3(r)))); }
            case 0x29: case 0x2A: case 0x2B:
                {
                    byte scale = r.ReadByte(), len = r.ReadByte();
                    var t = new SqlT(type == 0x29 ? TT.Time : TT.DateTime2);
                    if (len == 0) return (t, null);
                    int tlen = scale <= 2 ? 3 : scale <= 4 ? 4 : 5;
                    long ticks = 0; for (int i = 0; i < tlen; i++) ticks |= (long)r.ReadByte() << (8 * i);
                    for (int i = scale; i < 7; i++) ticks *= 10;
                    if (type == 0x29) return (t, new TimeSpan(ticks).ToString("c", Inv));
                    var d = DateTime.MinValue.AddDays(Read3(r)).AddTicks(ticks);
                    if (type == 0x2B) d = d.AddMinutes(r.ReadInt16());
                    return (t, DateTimeText(d));
                }
            case 0x24: { r.ReadByte(); byte len = r.ReadByte(); return (new SqlT(TT.Guid), len == 0 ? null : new Guid(r.ReadBytes(16)).ToString().ToUpperInvariant()); }
            case 0xE7: case 0xA7: case 0xEF: case 0xAF:
                {
                    ushort max = r.ReadUInt16(); var coll = r.ReadBytes(5);
                    bool wide = type is 0xE7 or 0xEF;
                    var bytes = max == 0xFFFF ? ReadPlp(r) : ReadShortLen(r);
                    var enc = wide ? Encoding.Unicode : (coll[3] & 0x04) != 0 ? Encoding.UTF8 : Encoding.Latin1;
                    return (new SqlT(TT.NVarChar), bytes == null ? null : enc.GetString(bytes));
                }
            case 0x63: case 0x23:
                {
                    r.ReadInt32(); var coll = r.ReadBytes(5); int len = r.ReadInt32();
                    var enc = type == 0x63 ? Encoding.Unicode : (coll[3] & 0x04) != 0 ? Encoding.UTF8 : Encoding.Latin1;
                    return (new SqlT(TT.NVarChar), len == -1 ? null : enc.GetString(r.ReadBytes(len)));
                }
            case 0xA5: case 0xAD:
                {
                    ushort max = r.ReadUInt16();
                    return (new SqlT(TT.VarBinary), max == 0xFFFF ? ReadPlp(r) : ReadShortLen(r));
                }
            // Parameter types outside this list, such as table-valued parameters and sql_variant,
            // are rejected here, although SQL Server accepts them.
            default: throw new SqlErr(8016, $"The stand-in does not support RPC parameter type 0x{type:X2}.");
        }
    }

    static int Read3(BinaryReader r) => r.ReadByte() | (r.ReadByte() << 8) | (r.ReadByte() << 16);
    static byte[] ReadShortLen(BinaryReader r) { ushort len = r.ReadUInt16(); return len == 0xFFFF ? null : r.ReadBytes(len); }
    static byte[] ReadPlp(BinaryReader r)
    {
        ulong total = r.ReadUInt64();
        if (total == ulong.MaxValue) return null;
        var ms = new MemoryStream();
        while (true) { int len = r.ReadInt32(); if (len == 0) break; ms.Write(r.ReadBytes(len)); }
        return ms.ToArray();
    }
}
