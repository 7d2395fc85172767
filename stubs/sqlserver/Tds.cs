// Stand-in for SQL Server: the TDS wire format (packets, PRELOGIN, LOGIN7, RPC parameters, BulkLoad rows and
// the response tokens) as Microsoft.Data.SqlClient 2.1.4 speaks it with Encrypt=False.
using System.Net.Sockets;
using System.Text;

namespace EvveRo.Stubs.SqlServer;

/// <summary>
/// Frames, reads and writes SQL Server TDS traffic on one NetworkStream. TdsConnection joins and
/// splits packets into whole messages. TdsReader walks a request's bytes and turns TYPE_INFO plus
/// value data into .NET objects. TdsWriter builds the response tokens, including result sets
/// described by OutColumn.
/// </summary>
class TdsMessage { public byte Type; public byte Status; public byte[] Data; }

class TdsConnection
{
    readonly NetworkStream s;
    public int PacketSize = 4096;
    public TdsConnection(NetworkStream stream) { s = stream; }

    void ReadExact(byte[] b, int off, int n)
    {
        while (n > 0) { int r = s.Read(b, off, n); if (r <= 0) throw new EndOfStreamException(); off += r; n -= r; }
    }

    public TdsMessage Read()
    {
        var ms = new MemoryStream(); var hdr = new byte[8]; TdsMessage m = new TdsMessage();
        bool first = true;
        while (true)
        {
            ReadExact(hdr, 0, 8);
            int len = (hdr[2] << 8) | hdr[3];
            var body = new byte[len - 8]; ReadExact(body, 0, body.Length); ms.Write(body);
            if (first) { m.Type = hdr[0]; m.Status = hdr[1]; first = false; }
            if ((hdr[1] & 1) != 0) break;
        }
        m.Data = ms.ToArray(); return m;
    }

    public void Send(byte type, byte[] data)
    {
        int max = PacketSize - 8, off = 0; byte id = 1;
        do
        {
            int n = Math.Min(max, data.Length - off); bool last = off + n >= data.Length;
            var p = new byte[n + 8];
            // Bytes 4 and 5 of the header (the SPID) are always left at zero here, unlike SQL
            // Server, which puts the session's SPID in the packets it sends.
            p[0] = type; p[1] = (byte)(last ? 1 : 0); p[2] = (byte)((n + 8) >> 8); p[3] = (byte)(n + 8); p[6] = id++;
            Buffer.BlockCopy(data, off, p, 8, n); s.Write(p); off += n;
        } while (off < data.Length);
    }
}

// Reads the little-endian TDS encodings.
class TdsReader
{
    public readonly byte[] B; public int P;
    public TdsReader(byte[] b, int p = 0) { B = b; P = p; }
    public byte U8() => B[P++];
    public ushort U16() { var v = BitConverter.ToUInt16(B, P); P += 2; return v; }
    public int I32() { var v = BitConverter.ToInt32(B, P); P += 4; return v; }
    public long I64() { var v = BitConverter.ToInt64(B, P); P += 8; return v; }
    public byte[] Bytes(int n) { var r = new byte[n]; Buffer.BlockCopy(B, P, r, 0, n); P += n; return r; }
    public string UStr(int chars) { var r = Encoding.Unicode.GetString(B, P, chars * 2); P += chars * 2; return r; }
    public string BVarChar() => UStr(U8());
    public string UsVarChar() => UStr(U16());
    /// <summary>
    /// ALL_HEADERS is skipped only when its length field is from 4 up to 999, and otherwise the
    /// position is left unchanged. SQL Server instead reads the length as given.
    /// </summary>
    public void SkipAllHeaders() { if (P + 4 <= B.Length) { int n = BitConverter.ToInt32(B, P); if (n >= 4 && n < 1000) P += n; } }

    // TYPE_INFO of a parameter or of a BulkLoad column.
    public TdsType TypeInfo()
    {
        var t = new TdsType { Code = U8() };
        switch (t.Code)
        {
            case 0x26: case 0x68: case 0x6D: case 0x6F: case 0x24: case 0x6E: t.Len = U8(); break;
            case 0x30: t.Len = 1; break; case 0x34: t.Len = 2; break; case 0x38: t.Len = 4; break; case 0x7F: t.Len = 8; break;
            case 0x32: t.Len = 1; break; case 0x3E: t.Len = 8; break; case 0x3B: t.Len = 4; break; case 0x3D: t.Len = 8; break;
            case 0x3A: t.Len = 4; break; case 0x3C: t.Len = 8; break; case 0x7A: t.Len = 4; break;
            case 0x6A: case 0x6C: t.Len = U8(); t.Prec = U8(); t.Scale = U8(); break;
            case 0x28: break;
            case 0x29: case 0x2A: case 0x2B: t.Scale = U8(); break;
            case 0xE7: case 0xA7: case 0xEF: case 0xAF: t.Len = U16(); Bytes(5); break;
            case 0xA5: case 0xAD: t.Len = U16(); break;
            case 0x63: case 0x23: t.Len = I32(); Bytes(5); break;
            case 0x22: t.Len = I32(); break;
            case 0xF1: { U8(); U8(); break; } // xml without schema
            // Types this switch lacks, such as sql_variant, UDT and table-valued parameters, throw
            // here, whereas SQL Server accepts them.
            default: throw new NotSupportedException("TDS type 0x" + t.Code.ToString("X2"));
        }
        return t;
    }

    byte[] Plp()
    {
        long total = I64(); if (total == -1) return null;
        var ms = new MemoryStream();
        while (true) { int n = I32(); if (n == 0) break; ms.Write(B, P, n); P += n; }
        return ms.ToArray();
    }

    public object Value(TdsType t, bool bulkTextPtr = false)
    {
        switch (t.Code)
        {
            case 0x30: return (int)U8(); case 0x34: return (short)U16(); case 0x38: return I32(); case 0x7F: return I64();
            case 0x32: return U8() != 0; case 0x3E: return BitConverter.ToDouble(Bytes(8)); case 0x3B: return (double)BitConverter.ToSingle(Bytes(4));
            case 0x3D: { int d = I32(); uint tk = (uint)I32(); return Dt(d, tk); }
            case 0x26: { int n = U8(); return n switch { 0 => null, 1 => (object)(int)U8(), 2 => (short)U16(), 4 => I32(), _ => I64() }; }
            case 0x68: { int n = U8(); return n == 0 ? null : U8() != 0; }
            case 0x6D: { int n = U8(); return n == 0 ? null : n == 4 ? (double)BitConverter.ToSingle(Bytes(4)) : BitConverter.ToDouble(Bytes(8)); }
            case 0x6E: case 0x3C: case 0x7A: { int n = t.Code == 0x6E ? U8() : t.Len; if (n == 0) return null; if (n == 4) return I32() / 10000m; long hi = (uint)I32(), lo = (uint)I32(); return ((hi << 32) | lo) / 10000m; }
            case 0x6F: { int n = U8(); if (n == 0) return null; if (n == 4) { int d = U16(), m = U16(); return new DateTime(1900, 1, 1).AddDays(d).AddMinutes(m); } int dd = I32(); uint tk = (uint)I32(); return Dt(dd, tk); }
            case 0x24: { int n = U8(); return n == 0 ? null : new Guid(Bytes(16)); }
            case 0x6A: case 0x6C:
                {
                    int n = U8(); if (n == 0) return null; int sign = U8(); var mag = Bytes(n - 1);
                    var bi = new System.Numerics.BigInteger(mag.Concat(new byte[] { 0 }).ToArray());
                    var v = (decimal)bi / (decimal)Math.Pow(10, t.Scale); return sign == 1 ? v : -v;
                }
            case 0x28: { int n = U8(); if (n == 0) return null; var b = Bytes(3); return new DateTime(1, 1, 1).AddDays(b[0] | b[1] << 8 | b[2] << 16); }
            case 0x29: case 0x2A: case 0x2B:
                {
                    int n = U8(); if (n == 0) return null;
                    int tl = t.Scale <= 2 ? 3 : t.Scale <= 4 ? 4 : 5; var tb = Bytes(tl); long ticks = 0;
                    for (int i = tl - 1; i >= 0; i--) ticks = (ticks << 8) | tb[i];
                    ticks *= (long)Math.Pow(10, 7 - t.Scale);
                    if (t.Code == 0x29) return new TimeSpan(ticks);
                    var db = Bytes(3); var d = new DateTime(1, 1, 1).AddDays(db[0] | db[1] << 8 | db[2] << 16).AddTicks(ticks);
                    if (t.Code == 0x2B) { short off = (short)U16(); return d.AddMinutes(off); }
                    return d;
                }
            case 0xE7: case 0xEF: case 0xA7: case 0xAF: case 0xA5: case 0xAD:
                {
                    byte[] raw;
                    if (t.Len == 0xFFFF) raw = Plp(); else { int n = U16(); raw = n == 0xFFFF ? null : Bytes(n); }
                    if (raw == null) return null;
                    if (t.Code == 0xA5 || t.Code == 0xAD) return raw;
                    return t.Code == 0xE7 || t.Code == 0xEF ? Encoding.Unicode.GetString(raw) : Encoding.Latin1.GetString(raw);
                }
            case 0x63: case 0x23: case 0x22:
                {
                    if (bulkTextPtr) { int tp = U8(); if (tp == 0) return null; Bytes(tp + 8); }
                    int n = I32(); if (n == -1) return null; var raw = Bytes(n);
                    return t.Code == 0x63 ? Encoding.Unicode.GetString(raw) : t.Code == 0x23 ? Encoding.Latin1.GetString(raw) : raw;
                }
            case 0xF1: { var raw = Plp(); return raw == null ? null : Encoding.Unicode.GetString(raw); }
        }
        throw new NotSupportedException("TDS type 0x" + t.Code.ToString("X2"));
    }

    static DateTime Dt(int days, uint ticks) => new DateTime(1900, 1, 1).AddDays(days).AddMilliseconds(Math.Round(ticks * 10 / 3.0));
}

class TdsType { public byte Code; public int Len; public byte Prec, Scale; }

// A column of a result set as sent in COLMETADATA.
class OutColumn { public string Name; public char Kind; public int Len; public byte Prec, Scale; public bool Identity; }

// Writes response tokens.
class TdsWriter
{
    public readonly MemoryStream M = new MemoryStream();
    public static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };
    public void U8(int v) => M.WriteByte((byte)v);
    public void U16(int v) { M.WriteByte((byte)v); M.WriteByte((byte)(v >> 8)); }
    public void I32(int v) => M.Write(BitConverter.GetBytes(v));
    public void I64(long v) => M.Write(BitConverter.GetBytes(v));
    public void BStr(string s) { s ??= ""; U8(s.Length); M.Write(Encoding.Unicode.GetBytes(s)); }
    public void UsStr(string s) { s ??= ""; U16(s.Length); M.Write(Encoding.Unicode.GetBytes(s)); }

    public void EnvChange(int type, string nv, string ov)
    {
        var b = new TdsWriter(); b.U8(type); b.BStr(nv); b.BStr(ov);
        U8(0xE3); U16((int)b.M.Length); M.Write(b.M.ToArray());
    }
    public void EnvChangeBytes(int type, byte[] nv, byte[] ov)
    {
        var b = new TdsWriter(); b.U8(type); b.U8(nv.Length); b.M.Write(nv); b.U8(ov.Length); b.M.Write(ov);
        U8(0xE3); U16((int)b.M.Length); M.Write(b.M.ToArray());
    }
    public void LoginAck()
    {
        // The product name and version are always the same fixed values, unlike SQL Server, which
        // reports its own build.
        var b = new TdsWriter(); b.U8(1); b.U8(0x74); b.U8(0); b.U8(0); b.U8(4); b.BStr("Microsoft SQL Server"); b.U8(15); b.U8(0); b.U8(0x07); b.U8(0xD0);
        U8(0xAD); U16((int)b.M.Length); M.Write(b.M.ToArray());
    }
    public void Message(bool error, int number, int state, int cls, string text, int line = 1)
    {
        // The server name is fixed and the procedure name is always empty, where SQL Server fills
        // in its instance name and the current procedure.
        var b = new TdsWriter(); b.I32(number); b.U8(state); b.U8(cls); b.UsStr(text); b.BStr("EVVERO"); b.BStr(""); b.I32(line);
        U8(error ? 0xAA : 0xAB); U16((int)b.M.Length); M.Write(b.M.ToArray());
    }
    public void Done(int token, int status, int curCmd, long count) { U8(token); U16(status); U16(curCmd); I64(count); }
    public void ReturnStatus(int v) { U8(0x79); I32(v); }

    public void ColMetadata(List<OutColumn> cols)
    {
        U8(0x81); U16(cols.Count);
        foreach (var c in cols)
        {
            I32(0); U16(c.Identity ? 0x0019 : 0x0009);
            switch (c.Kind)
            {
                case 'i': U8(0x26); U8(c.Len); break;
                case 'b': U8(0x68); U8(1); break;
                case 'f': U8(0x6D); U8(8); break;
                case 'm': U8(0x6A); U8(17); U8(c.Prec); U8(c.Scale); break;
                case 'd': U8(0x6F); U8(8); break;
                case 'D': U8(0x28); break;
                case 'g': U8(0x24); U8(16); break;
                case 'x': U8(0xA5); U16(c.Len); break;
                // Every text column gets the same fixed collation, whereas SQL Server sends each
                // column's own collation.
                default: U8(0xE7); U16(c.Len); M.Write(Collation); break;
            }
            BStr(c.Name);
        }
    }

    public void Row(List<OutColumn> cols, object[] vals)
    {
        U8(0xD1);
        for (int i = 0; i < cols.Count; i++)
        {
            var c = cols[i]; var v = vals[i];
            if (v == null || v is DBNull)
            {
                if (c.Kind == 's' || c.Kind == 'x') { if (c.Len == 0xFFFF) I64(-1); else U16(0xFFFF); }
                else U8(0);
                continue;
            }
            switch (c.Kind)
            {
                case 'i':
                    U8(c.Len); var l = Convert.ToInt64(v);
                    if (c.Len == 1) U8((int)l); else if (c.Len == 2) U16((int)l); else if (c.Len == 4) I32((int)l); else I64(l); break;
                case 'b': U8(1); U8(Convert.ToBoolean(v) ? 1 : 0); break;
                case 'f': U8(8); M.Write(BitConverter.GetBytes(Convert.ToDouble(v))); break;
                case 'm':
                    {
                        var d = Convert.ToDecimal(v); U8(17); U8(d < 0 ? 0 : 1);
                        var bi = new System.Numerics.BigInteger(Math.Round(Math.Abs(d) * (decimal)Math.Pow(10, c.Scale)));
                        var bytes = bi.ToByteArray(); var o = new byte[16]; Array.Copy(bytes, o, Math.Min(16, bytes.Length)); M.Write(o); break;
                    }
                case 'd':
                    {
                        var d = v is DateTimeOffset dto ? dto.DateTime : Convert.ToDateTime(v);
                        var days = (int)(d.Date - new DateTime(1900, 1, 1)).TotalDays;
                        var ticks = (uint)Math.Round((d - d.Date).TotalMilliseconds * 0.3);
                        U8(8); I32(days); I32((int)ticks); break;
                    }
                case 'D': { var d = Convert.ToDateTime(v); int days = (int)(d.Date - DateTime.MinValue).TotalDays; U8(3); U8(days); U8(days >> 8); U8(days >> 16); break; }
                case 'g': U8(16); M.Write(((Guid)v).ToByteArray()); break;
                case 'x': { var b = (byte[])v; if (c.Len == 0xFFFF) Plp(b); else { U16(b.Length); M.Write(b); } break; }
                default:
                    {
                        var b = Encoding.Unicode.GetBytes(Session.Text(v));
                        if (c.Len == 0xFFFF) Plp(b); else { U16(b.Length); M.Write(b); }
                        break;
                    }
            }
        }
    }
    void Plp(byte[] b) { I64(b.Length); if (b.Length > 0) { I32(b.Length); M.Write(b); } I32(0); }
}
