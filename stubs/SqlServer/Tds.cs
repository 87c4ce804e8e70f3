// TDS 7.4: packets, PRELOGIN, LOGIN7, SQL batch, RPC, transaction manager requests, and the response tokens.
using System.Net.Sockets;
using System.Text;

namespace SqlServerStandIn;

sealed class TokenWriter
{
    readonly MemoryStream ms = new();
    public readonly BinaryWriter W;
    public TokenWriter() { W = new BinaryWriter(ms, Encoding.Unicode); }
    public byte[] ToArray() => ms.ToArray();

    static void BVarchar(BinaryWriter w, string s) { s ??= ""; w.Write((byte)s.Length); w.Write(Encoding.Unicode.GetBytes(s)); }
    static void UsVarchar(BinaryWriter w, string s) { s ??= ""; w.Write((ushort)s.Length); w.Write(Encoding.Unicode.GetBytes(s)); }

    // token type, USHORT length of what follows, then the body
    void Sized(byte token, Action<BinaryWriter> body)
    {
        var b = new MemoryStream(); var bw = new BinaryWriter(b);
        body(bw); bw.Flush();
        W.Write(token); W.Write((ushort)b.Length); W.Write(b.ToArray());
    }

    public void EnvChange(byte type, string newV, string oldV) => Sized(0xE3, w => { w.Write(type); BVarchar(w, newV); BVarchar(w, oldV); });
    public void EnvChangeBytes(byte type, byte[] newV, byte[] oldV) =>
        Sized(0xE3, w => { w.Write(type); w.Write((byte)newV.Length); w.Write(newV); w.Write((byte)oldV.Length); w.Write(oldV); });

    public void LoginAck() => Sized(0xAD, w =>
    {
        w.Write((byte)1);
        w.Write(new byte[] { 0x74, 0x00, 0x00, 0x04 }); // TDS 7.4
        BVarchar(w, "Microsoft SQL Server");
        w.Write(new byte[] { 16, 0, 0x10, 0x00 });
    });

    public void Error(int number, string msg) => Sized(0xAA, w =>
    {
        w.Write(number); w.Write((byte)1); w.Write((byte)16);
        UsVarchar(w, msg.Length > 4000 ? msg[..4000] : msg); BVarchar(w, "sqlserver-stand-in"); BVarchar(w, ""); w.Write(1);
    });

    public void Done(byte token, ushort status, ushort curCmd, long count) { W.Write(token); W.Write(status); W.Write(curCmd); W.Write(count); }
    public void ReturnStatus(int v) { W.Write((byte)0x79); W.Write(v); }

    public void ColMetadata(List<Col> cols)
    {
        W.Write((byte)0x81); W.Write((ushort)cols.Count);
        foreach (var c in cols)
        {
            W.Write(0u);                 // user type
            // Every column is reported as nullable here, while SQL Server sends each column's
            // declared nullability.
            W.Write((ushort)0x0009);     // nullable, read/write unknown
            Types.WriteTypeInfo(W, c.T);
            BVarchar(W, c.Name);
        }
    }

    public void Row(List<Col> cols, object[] row)
    {
        W.Write((byte)0xD1);
        for (int i = 0; i < cols.Count; i++) Types.WriteValue(W, cols[i].T, row[i]);
    }
}

sealed class TdsConnection
{
    readonly TcpClient client;
    readonly NetworkStream s;
    readonly string dataDir;
    int packetSize = 4096;
    Session session;

    public TdsConnection(TcpClient c, string dataDir) { client = c; s = c.GetStream(); this.dataDir = dataDir; }

    public void Run()
    {
        try
        {
            while (true)
            {
                var (type, status, data) = ReadMessage();
                if (data == null) break;
                if ((status & 0x18) != 0 && session != null) session.Reset();
                var w = new TokenWriter();
                switch (type)
                {
                    case 0x12: Send(PreLogin()); continue;
                    // Only the requested packet size and the database name are read from LOGIN7;
                    // this stub never checks the user name or password, whereas SQL Server answers
                    // a failed login with an error instead of LOGINACK.
                    case 0x10: { int size = Login(data, w); Send(w.ToArray()); packetSize = size; continue; }
                    case 0x01: Batch(data, w); break;
                    case 0x03: Rpc(data, w); break;
                    case 0x0E: TransactionRequest(data, w); break;
                    case 0x06: w.Done(0xFD, 0x20, 0, 0); break;
                    default: w.Error(50000, $"TDS message type {type} is not supported by the stand-in."); w.Done(0xFD, 0x02, 0, 0); break;
                }
                Send(w.ToArray());
            }
        }
        catch (Exception e) when (e is IOException or SocketException or ObjectDisposedException) { }
        catch (Exception e) { Console.Error.WriteLine("connection failed: " + e); }
        finally { session?.Dispose(); client.Dispose(); }
    }

    (byte, byte, byte[]) ReadMessage()
    {
        var msg = new MemoryStream(); var head = new byte[8]; byte type = 0, status0 = 0; bool first = true;
        while (true)
        {
            if (!ReadExactly(head)) return (0, 0, null);
            int len = (head[2] << 8) | head[3];
            var body = new byte[len - 8];
            if (!ReadExactly(body)) return (0, 0, null);
            if (first) { type = head[0]; status0 = head[1]; first = false; }
            msg.Write(body);
            if ((head[1] & 0x01) != 0) return (type, status0, msg.ToArray());
        }
    }

    bool ReadExactly(byte[] b)
    {
        int off = 0;
        while (off < b.Length) { int n = s.Read(b, off, b.Length - off); if (n <= 0) return false; off += n; }
        return true;
    }

    void Send(byte[] data)
    {
        int max = packetSize - 8, off = 0; byte id = 1;
        do
        {
            int n = Math.Min(max, data.Length - off);
            bool last = off + n >= data.Length;
            var p = new byte[n + 8];
            p[0] = 0x04; p[1] = (byte)(last ? 1 : 0); p[2] = (byte)((n + 8) >> 8); p[3] = (byte)(n + 8); p[6] = id++;
            Buffer.BlockCopy(data, off, p, 8, n);
            s.Write(p);
            off += n;
        } while (off < data.Length);
    }

    // Answers encryption NOT_SUP: with Encrypt=False the client then sends everything in the clear.
    static byte[] PreLogin()
    {
        var opts = new (byte Token, byte[] Data)[]
        {
            (0x00, new byte[] { 16, 0, 0x07, 0xD0, 0, 0 }), // version
            (0x01, new byte[] { 0x02 }),                    // encryption: not supported
            (0x02, new byte[] { 0x00 }),                    // instance: ok
            (0x03, Array.Empty<byte>()),                    // thread id
            (0x04, new byte[] { 0x00 }),                    // MARS off
        };
        var ms = new MemoryStream();
        int off = opts.Length * 5 + 1;
        foreach (var (tok, d) in opts) { ms.WriteByte(tok); ms.WriteByte((byte)(off >> 8)); ms.WriteByte((byte)off); ms.WriteByte(0); ms.WriteByte((byte)d.Length); off += d.Length; }
        ms.WriteByte(0xFF);
        foreach (var (_, d) in opts) ms.Write(d);
        return ms.ToArray();
    }

    int Login(byte[] d, TokenWriter w)
    {
        string Str(int at) { int off = BitConverter.ToUInt16(d, at), len = BitConverter.ToUInt16(d, at + 2); return Encoding.Unicode.GetString(d, off, len * 2); }
        int requested = BitConverter.ToInt32(d, 8);
        string db = Str(68);
        if (string.IsNullOrWhiteSpace(db)) db = "master";
        session?.Dispose();
        session = new Session(dataDir, db);
        int size = requested is >= 512 and <= 32767 ? requested : 4096;
        w.EnvChange(1, db, "master");
        w.EnvChangeBytes(7, Types.Collation, Array.Empty<byte>());
        w.EnvChange(2, "us_english", "");
        w.LoginAck();
        w.EnvChange(4, size.ToString(), "4096");
        w.Done(0xFD, 0, 0, 0);
        return size;
    }

    static int SkipHeaders(byte[] d) => BitConverter.ToInt32(d, 0);

    static readonly bool Trace = Environment.GetEnvironmentVariable("SQLSTANDIN_TRACE") == "1";

    bool Run(string sql, Ctx c)
    {
        if (Trace) Console.WriteLine($"[{session.Db}] {sql}" + string.Concat(c.Vars.Select(v => $"\n    {v.Key} = {Types.Text(v.Value.V) ?? "NULL"}")));
        string err = session.RunBatch(sql, c);
        if (Trace && err != null) Console.WriteLine("    ERROR: " + err);
        return err == null;
    }

    void Batch(byte[] d, TokenWriter w)
    {
        int off = SkipHeaders(d);
        string sql = Encoding.Unicode.GetString(d, off, d.Length - off);
        var c = new Ctx { W = w };
        bool ok = Run(sql, c);
        w.Done(0xFD, (ushort)(ok ? 0 : 0x02), 0, 0);
    }

    void Rpc(byte[] d, TokenWriter w)
    {
        var r = new BinaryReader(new MemoryStream(d));
        r.BaseStream.Position = SkipHeaders(d);
        ushort nameLen = r.ReadUInt16();
        // Of the well-known procedure IDs, only 10 is mapped; others such as sp_prepexec become
        // "?", though SQL Server runs them.
        string proc = nameLen == 0xFFFF ? (r.ReadUInt16() == 10 ? "sp_executesql" : "?") : Encoding.Unicode.GetString(r.ReadBytes(nameLen * 2));
        r.ReadUInt16(); // option flags
        var ps = new List<(string Name, SqlT Type, object Value)>();
        bool ok = true;
        try
        {
            while (r.BaseStream.Position < d.Length)
            {
                byte b = d[r.BaseStream.Position];
                if (b == 0xFF || b == 0x80) throw new SqlErr(50000, "Batched RPC requests are not supported by the stand-in.");
                int nl = r.ReadByte();
                string name = Encoding.Unicode.GetString(r.ReadBytes(nl * 2));
                r.ReadByte(); // status flags
                var (t, v) = Types.ReadParam(r);
                ps.Add((name, t, v));
            }
            var c = new Ctx { W = w, InProc = true };
            string bare = proc.Split('.')[^1].Trim('[', ']');
            if (bare.Equals("sp_executesql", StringComparison.OrdinalIgnoreCase))
            {
                if (ps.Count - 2 > 2100) throw new SqlErr(8003, "The incoming request has too many parameters. The server supports a maximum of 2100 parameters.");
                for (int i = 2; i < ps.Count; i++) c.Vars[ps[i].Name] = new Var(ps[i].Value, ps[i].Type);
                ok = Run((string)ps[0].Value, c);
            }
            else
            {
                if (Trace) Console.WriteLine($"[{session.Db}] RPC {bare} " + string.Join(", ", ps.Select(p => $"{p.Name} = {Types.Text(p.Value) ?? "NULL"}")));
                try { session.CallProc(bare, ps.Select(p => (p.Name == "" ? null : p.Name, p.Value)).ToList(), c); }
                catch (Exception e) { w.Error(e is SqlErr se ? se.Number : 50000, e.Message); ok = false; }
            }
        }
        catch (SqlErr e) { w.Error(e.Number, e.Message); ok = false; }
        w.ReturnStatus(ok ? 0 : -6);
        w.Done(0xFE, (ushort)(ok ? 0 : 0x02), 0, 0);
    }

    void TransactionRequest(byte[] d, TokenWriter w)
    {
        int off = SkipHeaders(d);
        ushort req = BitConverter.ToUInt16(d, off);
        string Name(int at) => at < d.Length ? Encoding.Unicode.GetString(d, at + 1, d[at] * 2) : "";
        try
        {
            switch (req)
            {
                // The isolation level and transaction name sent with BEGIN are ignored, as is
                // COMMIT's request to start a new transaction; SQL Server honours both.
                case 5: session.BeginTran(w); break;
                case 7: session.Commit(w); break;
                case 8: session.Rollback(w, Name(off + 2)); break;
                case 9: session.Save(Name(off + 2)); break;
                default: throw new SqlErr(50000, $"Transaction manager request {req} is not supported by the stand-in.");
            }
            w.Done(0xFD, 0, 0, 0);
        }
        catch (SqlErr e) { w.Error(e.Number, e.Message); w.Done(0xFD, 0x02, 0, 0); }
    }
}
