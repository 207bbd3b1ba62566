// Stand-in for the PDF SDK (written from the library's callers): reads tokens and objects from PDF bytes.
using System;
using System.Globalization;
using System.IO;
using System.Text;

namespace pdftron.SDF
{
    internal class Parser
    {
        private readonly byte[] buf;
        internal int pos;
        private readonly SDFDoc doc;
        internal bool resolveLength = true; // false while the cross-reference is not known yet

        internal Parser(byte[] data, SDFDoc d, int start = 0) { buf = data; doc = d; pos = start; }

        internal static bool IsWhite(byte c) => c == 0 || c == 9 || c == 10 || c == 12 || c == 13 || c == 32;
        internal static bool IsDelim(byte c) => c == '(' || c == ')' || c == '<' || c == '>' || c == '[' || c == ']' || c == '{' || c == '}' || c == '/' || c == '%';

        internal void SkipWhite()
        {
            while (pos < buf.Length)
                if (IsWhite(buf[pos])) pos++;
                else if (buf[pos] == '%') while (pos < buf.Length && buf[pos] != 10 && buf[pos] != 13) pos++;
                else break;
        }

        // A regular token (keyword or number), empty at a delimiter or the end.
        internal string Word()
        {
            SkipWhite();
            var s = pos;
            while (pos < buf.Length && !IsWhite(buf[pos]) && !IsDelim(buf[pos])) pos++;
            return Encoding.Latin1.GetString(buf, s, pos - s);
        }

        // An unsigned integer token; the position is kept when there is none.
        internal bool TryNum(out long v)
        {
            var save = pos;
            var w = Word();
            v = 0;
            if (w.Length > 0 && w.Length < 19 && IsDigits(w) && long.TryParse(w, NumberStyles.None, CultureInfo.InvariantCulture, out v)) return true;
            pos = save;
            return false;
        }

        internal bool TryInt(out int v) { var ok = TryNum(out var l) && l <= int.MaxValue; v = (int)l; return ok; }

        internal bool Keyword(string k)
        {
            var save = pos;
            if (Word() == k) return true;
            pos = save;
            return false;
        }

        private static bool IsDigits(string w) { foreach (var c in w) if (c < '0' || c > '9') return false; return true; }

        private Obj Own(Obj o) { o.doc = doc; return o; }

        internal Obj ReadObj()
        {
            SkipWhite();
            if (pos >= buf.Length) return Own(Obj.Null());
            switch ((char)buf[pos])
            {
                case '/': pos++; return Own(Obj.Name(ReadName()));
                case '(': pos++; return Own(Obj.Str(ReadLiteral()));
                case '<':
                    if (pos + 1 < buf.Length && buf[pos + 1] == '<') { pos += 2; return ReadDict(); }
                    pos++;
                    return Own(Obj.Str(ReadHex()));
                case '[':
                    pos++;
                    var a = Own(new Obj(Obj.ObjType.e_array));
                    while (true)
                    {
                        SkipWhite();
                        if (pos >= buf.Length) break;
                        if (buf[pos] == ']') { pos++; break; }
                        a.items.Add(ReadObj());
                    }
                    return a;
                case ')': case '>': case ']': case '{': case '}':
                    pos++;
                    return Own(Obj.Null());
            }
            var w = Word();
            switch (w)
            {
                case "true": return Own(Obj.Bool(true));
                case "false": return Own(Obj.Bool(false));
                case "null": return Own(Obj.Null());
            }
            if (w.Length > 0 && IsDigits(w) && int.TryParse(w, NumberStyles.None, CultureInfo.InvariantCulture, out var num))
            {
                var save = pos;
                if (TryInt(out var g) && Keyword("R")) return Own(Obj.Ref(num, g));
                pos = save;
                return Own(Obj.Number(num));
            }
            return Own(double.TryParse(w, NumberStyles.Float, CultureInfo.InvariantCulture, out var d) ? Obj.Number(d) : Obj.Null());
        }

        private Obj ReadDict()
        {
            var d = Own(new Obj(Obj.ObjType.e_dict));
            while (true)
            {
                SkipWhite();
                if (pos >= buf.Length) break;
                if (buf[pos] == '>') { pos += pos + 1 < buf.Length && buf[pos + 1] == '>' ? 2 : 1; break; }
                if (buf[pos] != '/') { ReadObj(); continue; }
                pos++;
                var key = ReadName();
                var v = ReadObj();
                if (v.type != Obj.ObjType.e_null || v.refNum >= 0) d.dict[key] = v;
            }
            return d;
        }

        private string ReadName()
        {
            var ms = new MemoryStream();
            while (pos < buf.Length && !IsWhite(buf[pos]) && !IsDelim(buf[pos]))
            {
                if (buf[pos] == '#' && pos + 2 < buf.Length && Hex(buf[pos + 1]) >= 0 && Hex(buf[pos + 2]) >= 0)
                {
                    ms.WriteByte((byte)(Hex(buf[pos + 1]) * 16 + Hex(buf[pos + 2])));
                    pos += 3;
                }
                else ms.WriteByte(buf[pos++]);
            }
            return Encoding.Latin1.GetString(ms.ToArray());
        }

        private static int Hex(byte c) => c >= '0' && c <= '9' ? c - '0' : c >= 'a' && c <= 'f' ? c - 'a' + 10 : c >= 'A' && c <= 'F' ? c - 'A' + 10 : -1;

        private byte[] ReadHex()
        {
            var ms = new MemoryStream();
            var hi = -1;
            while (pos < buf.Length && buf[pos] != '>')
            {
                var h = Hex(buf[pos++]);
                if (h < 0) continue;
                if (hi < 0) hi = h;
                else { ms.WriteByte((byte)(hi * 16 + h)); hi = -1; }
            }
            pos++;
            if (hi >= 0) ms.WriteByte((byte)(hi * 16));
            return ms.ToArray();
        }

        private byte[] ReadLiteral()
        {
            var ms = new MemoryStream();
            var depth = 1;
            while (pos < buf.Length)
            {
                var c = buf[pos++];
                if (c == '(') depth++;
                else if (c == ')' && --depth == 0) break;
                else if (c == '\r') { if (pos < buf.Length && buf[pos] == '\n') pos++; c = (byte)'\n'; }
                else if (c == '\\' && pos < buf.Length)
                {
                    c = buf[pos++];
                    switch ((char)c)
                    {
                        case 'n': c = 10; break;
                        case 'r': c = 13; break;
                        case 't': c = 9; break;
                        case 'b': c = 8; break;
                        case 'f': c = 12; break;
                        case '\r': if (pos < buf.Length && buf[pos] == '\n') pos++; continue;
                        case '\n': continue;
                        default:
                            if (c >= '0' && c <= '7')
                            {
                                var v = c - '0';
                                for (var i = 0; i < 2 && pos < buf.Length && buf[pos] >= '0' && buf[pos] <= '7'; i++) v = v * 8 + buf[pos++] - '0';
                                c = (byte)v;
                            }
                            break;
                    }
                }
                ms.WriteByte(c);
            }
            return ms.ToArray();
        }

        // "num gen obj" followed by the object (and its stream data); null when the header is not there.
        internal Obj ReadIndirect(out int num, out int gen)
        {
            gen = 0;
            if (!TryInt(out num) || !TryInt(out gen) || !Keyword("obj")) return null;
            var o = ReadObj();
            if (o.type == Obj.ObjType.e_dict && Keyword("stream")) ReadStreamData(o);
            Keyword("endobj");
            return o;
        }

        private void ReadStreamData(Obj o)
        {
            if (pos < buf.Length && buf[pos] == '\r') pos++;
            if (pos < buf.Length && buf[pos] == '\n') pos++;
            var start = pos;
            var l = o.dict.TryGetValue("Length", out var v) ? v : null;
            if (l != null && l.refNum >= 0) l = resolveLength ? doc?.GetObj(l.refNum) : null;
            var len = l != null && l.type == Obj.ObjType.e_number ? (long)l.number : -1;
            if (len >= 0 && start + len <= buf.Length && EndstreamAt(start + (int)len)) pos = start + (int)len;
            else
            {
                var e = buf.AsSpan(start).IndexOf("endstream"u8);
                pos = e < 0 ? buf.Length : start + e;
                var end = pos;
                if (end > start && buf[end - 1] == '\n') end--;
                if (end > start && buf[end - 1] == '\r') end--;
                len = end - start;
            }
            o.bytes = buf.AsSpan(start, (int)len).ToArray();
            o.type = Obj.ObjType.e_stream;
            Keyword("endstream");
        }

        private bool EndstreamAt(int p)
        {
            var save = pos;
            pos = p;
            var ok = Keyword("endstream");
            pos = save;
            return ok;
        }
    }
}
