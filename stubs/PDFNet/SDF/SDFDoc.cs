// Stand-in for the PDF SDK (written from the library's callers): the object table of a PDF file, its loading and saving.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using pdftron.Common;

namespace pdftron.SDF
{
    public partial class SDFDoc : IDisposable
    {
        /// <summary>
        /// Only two of PDFNet's save flags are declared here, with the library's values; others,
        /// such as e_remove_unused or e_linearized, do not exist in this stub.
        /// </summary>
        public enum SaveOptions { e_incremental = 1, e_compatibility = 32 }

        // Where an object of the file lives: type 1 at offset a with generation b, type 2 in object stream a at index b, type 0 free.
        private readonly Dictionary<int, (int type, long a, int b)> xref = new Dictionary<int, (int, long, int)>();
        private readonly Dictionary<int, (byte[] data, int[] nums, int[] offs)> objStms = new Dictionary<int, (byte[], int[], int[])>();
        private readonly Dictionary<int, Obj> objects = new Dictionary<int, Obj>();
        internal Obj trailer;
        private byte[] original;
        internal bool repaired;
        private long lastXref = -1;   // the file's last startxref
        private int nextNum = 1;      // the number the next new indirect object gets

        /// <summary>
        /// The constructors are internal in this stub, while PDFNet's SDFDoc can be constructed
        /// directly by callers.
        /// </summary>
        internal SDFDoc() => trailer = new Obj(Obj.ObjType.e_dict) { doc = this };

        internal SDFDoc(byte[] data) : this()
        {
            original = data;
            try { LoadXRef(); }
            catch (Exception)
            {
                xref.Clear();
                objects.Clear();
                loaded.Clear();
                objStms.Clear();
                trailer = new Obj(Obj.ObjType.e_dict) { doc = this };
                Rebuild();
                repaired = true;
            }
            if (Root() == null && trailer.FindObj("Encrypt") == null) throw new PDFNetException("not a PDF file: no document catalog found");
            nextNum = Math.Max(xref.Count == 0 ? 1 : xref.Keys.Max() + 1, (int)(trailer.FindObj("Size")?.GetNumber() ?? 0));
            loadedTrailer = Hash(trailer);
        }

        private void LoadXRef()
        {
            var sx = original.AsSpan().LastIndexOf("startxref"u8);
            if (sx < 0 || !new Parser(original, this, sx + 9).TryNum(out lastXref)) throw new FormatException("no startxref");
            var seen = new HashSet<long>();
            for (var off = lastXref; off >= 0 && seen.Add(off);)
            {
                var t = ReadSection(off);
                off = t.dict.TryGetValue("Prev", out var prev) && prev.IsNumber() ? (long)prev.number : -1;
            }
            foreach (var e in xref)
                if (e.Value.type == 1 && !HeaderAt(e.Value.a, e.Key)) throw new FormatException("bad offset");
            if (!(trailer.dict.TryGetValue("Root", out var root) && xref.ContainsKey(root.refNum))) throw new FormatException("no root");
        }

        private bool HeaderAt(long off, int num)
        {
            var p = new Parser(original, this, (int)Math.Min(off, original.Length));
            return p.TryInt(out var n) && n == num && p.TryInt(out _) && p.Keyword("obj");
        }

        // Reads one cross-reference section (table or stream) at off; older sections never override newer entries.
        private Obj ReadSection(long off)
        {
            var p = new Parser(original, this, (int)off) { resolveLength = false };
            Obj t;
            if (p.Keyword("xref"))
            {
                var entries = new List<(int, (int, long, int))>();
                while (!p.Keyword("trailer"))
                {
                    if (!p.TryInt(out var start) || !p.TryInt(out var count)) throw new FormatException("bad xref");
                    for (var i = 0; i < count; i++)
                    {
                        if (!p.TryNum(out var o) || !p.TryInt(out var g)) throw new FormatException("bad xref entry");
                        entries.Add((start + i, p.Word() == "n" ? (1, o, g) : (0, 0, g)));
                    }
                }
                t = p.ReadObj();
                if (!t.IsDict()) throw new FormatException("bad trailer");
                if (t.dict.TryGetValue("XRefStm", out var xs) && xs.IsNumber()) ReadSection((long)xs.number);
                foreach (var (n, e) in entries) xref.TryAdd(n, e);
            }
            else
            {
                t = p.ReadIndirect(out _, out _);
                if (t == null || !t.IsStream() || t.FindObj("Type")?.GetName() != "XRef") throw new FormatException("bad xref stream");
                var w = t.FindObj("W");
                var idx = t.FindObj("Index");
                int w0 = (int)w.GetAt(0).number, w1 = (int)w.GetAt(1).number, w2 = (int)w.GetAt(2).number;
                var data = t.GetDecodedData();
                var pos = 0;
                for (var k = 0; k < (idx?.Size() ?? 2); k += 2)
                {
                    var start = idx == null ? 0 : (int)idx.GetAt(k).number;
                    var count = idx == null ? (int)t.FindObj("Size").number : (int)idx.GetAt(k + 1).number;
                    for (var i = 0; i < count && pos + w0 + w1 + w2 <= data.Length; i++)
                    {
                        long F(int width, long dflt) { if (width == 0) return dflt; long v = 0; for (var j = 0; j < width; j++) v = v << 8 | data[pos++]; return v; }
                        var type = (int)F(w0, 1);
                        var a = F(w1, 0);
                        var b = (int)F(w2, 0);
                        xref.TryAdd(start + i, type == 1 || type == 2 ? (type, a, b) : (0, 0, 0));
                    }
                }
            }
            foreach (var key in new[] { "Root", "Info", "ID", "Encrypt", "Size" })
                if (t.dict.TryGetValue(key, out var v)) trailer.dict.TryAdd(key, v);
            return t;
        }

        // Rebuilds the cross-reference by scanning the file for "num gen obj" and trailers; later ones win.
        private void Rebuild()
        {
            var text = Encoding.Latin1.GetString(original);
            var objRe = new Regex(@"(?<![0-9])[0-9]+[ \t\r\n\f\0]+[0-9]+[ \t\r\n\f\0]+obj(?![A-Za-z])");
            var trailers = new List<(int at, Obj dict)>();
            var stms = new List<int>();
            var catalog = -1;
            for (var at = 0; ;)
            {
                var m = objRe.Match(text, at);
                if (!m.Success) break;
                var p = new Parser(original, this, m.Index) { resolveLength = false };
                Obj o = null;
                int num = 0, gen = 0;
                try { o = p.ReadIndirect(out num, out gen); } catch (Exception) { }
                at = m.Index + m.Length;
                if (o == null) continue;
                at = Math.Max(at, p.pos);
                xref[num] = (1, m.Index, gen);
                var type = o.IsDict() && o.dict.TryGetValue("Type", out var tn) ? tn.name : null;
                if (type == "ObjStm") stms.Add(num);
                if (type == "XRef") trailers.Add((m.Index, o));
                if (type == "Catalog") catalog = num;
            }
            foreach (Match m in Regex.Matches(text, "trailer"))
            {
                var t = new Parser(original, this, m.Index + 7).ReadObj();
                if (t.IsDict()) trailers.Add((m.Index, t));
            }
            foreach (var (_, t) in trailers.OrderBy(t => t.at))
                foreach (var key in new[] { "Root", "Info", "ID", "Encrypt" })
                    if (t.dict.TryGetValue(key, out var v)) trailer.dict[key] = v;
            foreach (var s in stms)
            {
                var nums = ObjStm(s)?.nums ?? Array.Empty<int>();
                for (var i = 0; i < nums.Length; i++) xref.TryAdd(nums[i], (2, s, i));
            }
            if (Root() == null && catalog > 0) trailer.dict["Root"] = new Obj(Obj.ObjType.e_null) { refNum = catalog, doc = this };
        }

        private (byte[] data, int[] nums, int[] offs)? ObjStm(int num)
        {
            if (objStms.TryGetValue(num, out var s)) return s;
            var so = GetObj(num);
            if (so == null || !so.IsStream()) return null;
            var data = so.GetDecodedData();
            var n = (int)(so.FindObj("N")?.GetNumber() ?? 0);
            var first = (int)(so.FindObj("First")?.GetNumber() ?? 0);
            var p = new Parser(data, this);
            var nums = new List<int>();
            var offs = new List<int>();
            for (var i = 0; i < n && p.TryInt(out var on) && p.TryInt(out var oo); i++) { nums.Add(on); offs.Add(first + oo); }
            return objStms[num] = (data, nums.ToArray(), offs.ToArray());
        }

        // The indirect object num (always the same instance), or null when the file has none.
        internal Obj GetObj(int num)
        {
            if (objects.TryGetValue(num, out var o)) return o;
            if (!xref.TryGetValue(num, out var e) || e.type == 0) return null;
            objects[num] = null; // guards against an object whose loading needs itself
            var gen = 0;
            try
            {
                if (e.type == 1)
                {
                    o = new Parser(original, this, (int)e.a).ReadIndirect(out var n, out gen);
                    if (n != num) o = null;
                }
                else if (ObjStm((int)e.a) is { } s)
                {
                    var i = e.b < s.nums.Length && s.nums[e.b] == num ? e.b : Array.IndexOf(s.nums, num);
                    if (i >= 0) o = new Parser(s.data, this, s.offs[i]).ReadObj();
                }
            }
            catch (Exception) { o = null; }
            if (o == null) return objects[num] = null;
            o.objNum = num;
            o.gen = gen;
            loaded[num] = Hash(o);
            return objects[num] = o;
        }

        // Makes o an indirect object of this document with the next free number.
        private Obj AddIndirect(Obj o)
        {
            if (o.objNum > 0) return o;
            Obj.Own(o, this);
            o.objNum = nextNum++;
            o.gen = 0;
            return objects[o.objNum] = o;
        }

        internal Obj CreateIndirectStream(byte[] data)
        {
            var s = new Obj(Obj.ObjType.e_stream);
            s.SetStreamData(data);
            return AddIndirect(s);
        }

        internal Obj Root() => trailer.FindObj("Root");

        internal Obj CreateIndirectDict() => AddIndirect(new Obj(Obj.ObjType.e_dict));

        /// <summary>
        /// Dispose does nothing here; in PDFNet it releases the document's native resources.
        /// </summary>
        public void Dispose() { }
    }
}
