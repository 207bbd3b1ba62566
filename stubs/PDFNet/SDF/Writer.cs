// Stand-in for the PDF SDK (written from the library's callers): writes objects and saves documents.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace pdftron.SDF
{
    internal static class Writer
    {
        internal static void Put(Stream s, string text) => s.Write(Encoding.Latin1.GetBytes(text));

        // Writes a value held in a container: references through refOf, direct objects in full.
        private static void WriteValue(Stream s, Obj o, Func<Obj, string> refOf)
        {
            if (o.refNum >= 0 || o.objNum > 0) Put(s, refOf(o));
            else WriteDirect(s, o, refOf);
        }

        // Writes an object's own body (an indirect object is written in full here, not as a reference).
        internal static void WriteDirect(Stream s, Obj o, Func<Obj, string> refOf)
        {
            switch (o.type)
            {
                case Obj.ObjType.e_null: Put(s, "null"); break;
                case Obj.ObjType.e_bool: Put(s, o.boolValue ? "true" : "false"); break;
                case Obj.ObjType.e_number: Put(s, Obj.Num(o.number)); break;
                case Obj.ObjType.e_name: WriteName(s, o.name); break;
                case Obj.ObjType.e_string: Put(s, StringToken(o.bytes ?? Array.Empty<byte>())); break;
                case Obj.ObjType.e_array:
                    Put(s, "[");
                    for (var i = 0; i < o.items.Count; i++)
                    {
                        if (i > 0) Put(s, " ");
                        WriteValue(s, o.items[i], refOf);
                    }
                    Put(s, "]");
                    break;
                default:
                    Put(s, "<<");
                    foreach (var kv in o.dict)
                    {
                        if (o.type == Obj.ObjType.e_stream && kv.Key == "Length") continue;
                        WriteName(s, kv.Key);
                        Put(s, " ");
                        WriteValue(s, kv.Value, refOf);
                    }
                    if (o.type != Obj.ObjType.e_stream) { Put(s, ">>"); break; }
                    var data = o.bytes ?? Array.Empty<byte>();
                    Put(s, "/Length " + data.Length + ">>\nstream\n");
                    s.Write(data);
                    Put(s, "\nendstream");
                    break;
            }
        }

        private static void WriteName(Stream s, string name)
        {
            var sb = new StringBuilder("/");
            foreach (var b in name.All(c => c < 256) ? Encoding.Latin1.GetBytes(name) : Encoding.UTF8.GetBytes(name))
                sb.Append(b < 0x21 || b > 0x7E || b == '#' || Parser.IsDelim(b) ? "#" + b.ToString("X2") : ((char)b).ToString());
            Put(s, sb.ToString());
        }

        // Printable text as a literal string, anything else in hex (in objects and in content streams).
        internal static string StringToken(byte[] b) => b.All(c => c >= 0x20 && c < 0x7F)
            ? "(" + Encoding.Latin1.GetString(b).Replace("\\", "\\\\").Replace("(", "\\(").Replace(")", "\\)") + ")"
            : "<" + Convert.ToHexString(b) + ">";
    }

    public partial class SDFDoc
    {
        private readonly Dictionary<int, byte[]> loaded = new Dictionary<int, byte[]>(); // hash of each object as loaded
        private byte[] loadedTrailer;

        // References keep the numbers they have in this document.
        private static string OwnRef(Obj o) => o.refNum >= 0 ? $"{o.refNum} {o.refGen} R" : $"{o.objNum} {o.gen} R";

        private static byte[] Hash(Obj o)
        {
            var ms = new MemoryStream();
            Writer.WriteDirect(ms, o, OwnRef);
            return SHA256.HashData(ms.ToArray());
        }

        // Saves the document and signs its pending signatures: e_incremental appends the changed and new objects to the original bytes, any other flag rewrites the file.
        internal byte[] Save(SaveOptions flags) =>
            SignPending(flags.HasFlag(SaveOptions.e_incremental) && original != null && !repaired ? SaveIncremental() : SaveFull());

        private byte[] SaveIncremental()
        {
            var changed = objects.Where(kv => kv.Value != null && !(loaded.TryGetValue(kv.Key, out var h) && h.SequenceEqual(Hash(kv.Value))))
                .OrderBy(kv => kv.Key).ToList();
            if (changed.Count == 0 && Hash(trailer).SequenceEqual(loadedTrailer)) return (byte[])original.Clone();
            var ms = new MemoryStream();
            ms.Write(original);
            if (original.Length > 0 && original[^1] != '\n' && original[^1] != '\r') Writer.Put(ms, "\n");
            var offsets = new List<(int num, long off, int gen)>();
            foreach (var (num, o) in changed)
            {
                offsets.Add((num, ms.Position, o.gen));
                WriteObj(ms, num, o.gen, o, OwnRef);
            }
            var xrefAt = ms.Position;
            Writer.Put(ms, "xref\n");
            for (var i = 0; i < offsets.Count;)
            {
                var j = i;
                while (j + 1 < offsets.Count && offsets[j + 1].num == offsets[j].num + 1) j++;
                Writer.Put(ms, $"{offsets[i].num} {j - i + 1}\n");
                for (; i <= j; i++) Writer.Put(ms, $"{offsets[i].off:D10} {offsets[i].gen:D5} n\r\n");
            }
            WriteTrailer(ms, nextNum, OwnRef, lastXref, xrefAt);
            return ms.ToArray();
        }

        // Rewrites every object reachable from the trailer, numbered afresh from 1 (pending signatures are not signed here).
        internal byte[] SaveFull()
        {
            var numbers = new Dictionary<Obj, int>(ReferenceEqualityComparer.Instance);
            var queue = new List<Obj>();
            string Renumber(Obj o)
            {
                var t = o.refNum >= 0 ? o.Resolve() : o;
                if (t == null) return "null";
                if (!numbers.TryGetValue(t, out var n)) { queue.Add(t); numbers[t] = n = queue.Count; }
                return n + " 0 R";
            }
            foreach (var key in new[] { "Root", "Info" })
                if (trailer.dict.TryGetValue(key, out var v)) Renumber(v);
            var ms = new MemoryStream();
            var header = original == null ? null : Encoding.Latin1.GetString(original, 0, Math.Min(1024, original.Length));
            var at = header?.IndexOf("%PDF-") ?? -1;
            Writer.Put(ms, (at >= 0 ? header.Substring(at, 8) : "%PDF-1.7") + "\n%\u00e2\u00e3\u00cf\u00d3\n");
            var offsets = new List<long>();
            for (var i = 0; i < queue.Count; i++)
            {
                offsets.Add(ms.Position);
                WriteObj(ms, i + 1, 0, queue[i], Renumber);
            }
            var xrefAt = ms.Position;
            Writer.Put(ms, $"xref\n0 {queue.Count + 1}\n0000000000 65535 f\r\n");
            foreach (var off in offsets) Writer.Put(ms, $"{off:D10} 00000 n\r\n");
            WriteTrailer(ms, queue.Count + 1, Renumber, -1, xrefAt);
            return ms.ToArray();
        }

        private static void WriteObj(Stream s, int num, int gen, Obj o, Func<Obj, string> refOf)
        {
            Writer.Put(s, $"{num} {gen} obj\n");
            Writer.WriteDirect(s, o, refOf);
            Writer.Put(s, "\nendobj\n");
        }

        private void WriteTrailer(Stream s, int size, Func<Obj, string> refOf, long prev, long xrefAt)
        {
            Writer.Put(s, "trailer\n");
            var t = new Obj(Obj.ObjType.e_dict);
            t.dict["Size"] = Obj.Number(size);
            foreach (var key in new[] { "Root", "Info", "ID" })
                if (trailer.dict.TryGetValue(key, out var v) && (v.refNum < 0 || v.Resolve() != null)) t.dict[key] = v;
            if (prev >= 0) t.dict["Prev"] = Obj.Number(prev);
            Writer.WriteDirect(s, t, refOf);
            Writer.Put(s, $"\nstartxref\n{xrefAt}\n%%EOF\n");
        }
    }
}
