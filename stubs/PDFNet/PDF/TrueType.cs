// Stand-in for the PDF SDK (written from the library's callers): reads the TrueType tables a CID font needs (cmap, hmtx, head, hhea, name, post, OS/2).
using System;
using System.Collections.Generic;
using System.Text;

namespace pdftron.PDF
{
    internal class TrueType
    {
        internal readonly byte[] data;
        internal readonly int upem, ascent, descent, capHeight, weight;
        internal readonly int[] bbox;
        internal readonly double italicAngle;
        internal readonly bool fixedPitch;
        internal readonly string psName, family;
        private readonly int[] advances;
        private readonly Dictionary<int, int> cmap = new Dictionary<int, int>();
        private readonly Dictionary<string, int> tables = new Dictionary<string, int>();

        internal TrueType(byte[] file)
        {
            data = file;
            for (int i = 0, n = U16(4); i < n; i++) tables[Encoding.ASCII.GetString(data, 12 + 16 * i, 4)] = (int)U32(12 + 16 * i + 8);
            int head = tables["head"], hhea = tables["hhea"], hmtx = tables["hmtx"];
            upem = U16(head + 18);
            bbox = new int[] { S16(head + 36), S16(head + 38), S16(head + 40), S16(head + 42) };
            ascent = S16(hhea + 4);
            descent = S16(hhea + 6);
            advances = new int[U16(hhea + 34)];
            for (int i = 0; i < advances.Length; i++) advances[i] = U16(hmtx + 4 * i);
            if (tables.TryGetValue("post", out var post)) { italicAngle = (int)U32(post + 4) / 65536.0; fixedPitch = U32(post + 12) != 0; }
            capHeight = ascent;
            if (tables.TryGetValue("OS/2", out var os2)) { weight = U16(os2 + 4); if (U16(os2) >= 2) capHeight = S16(os2 + 88); }
            psName = Name(6)?.Replace(" ", "") ?? "Font";
            family = Name(1);
            ReadCmap();
        }

        private int U16(int o) => data[o] << 8 | data[o + 1];
        private short S16(int o) => (short)U16(o);
        private uint U32(int o) => (uint)(U16(o) << 16 | U16(o + 2));

        // The width in thousandths of the font size, as written in /W.
        internal int Width(int gid) => (int)Math.Round(advances[Math.Min(gid, advances.Length - 1)] * 1000.0 / upem);

        internal int Scale(int v) => (int)Math.Round(v * 1000.0 / upem);

        internal int Glyph(int codePoint) => cmap.TryGetValue(codePoint, out var g) ? g : 0;

        private string Name(int id)
        {
            if (!tables.TryGetValue("name", out var t)) return null;
            int strings = t + U16(t + 4);
            for (int i = 0, n = U16(t + 2); i < n; i++)
            {
                int r = t + 6 + 12 * i, platform = U16(r);
                if (U16(r + 6) != id || platform != 3 && platform != 1) continue;
                var enc = platform == 3 ? Encoding.BigEndianUnicode : Encoding.Latin1;
                return enc.GetString(data, strings + U16(r + 10), U16(r + 8));
            }
            return null;
        }

        // Unicode subtables: format 12 (3,10) preferred, else format 4 (3,1 or 0,x).
        private void ReadCmap()
        {
            int t = tables["cmap"], best = -1, bestFormat = 0;
            for (int i = 0, n = U16(t + 2); i < n; i++)
            {
                int r = t + 4 + 8 * i, platform = U16(r), encoding = U16(r + 2), sub = t + (int)U32(r + 4), format = U16(sub);
                if ((platform == 3 && (encoding == 1 || encoding == 10) || platform == 0) && (format == 12 || format == 4 && bestFormat != 12)) { best = sub; bestFormat = format; }
            }
            if (best < 0) return;
            if (bestFormat == 12)
            {
                for (uint g = 0, n = U32(best + 12); g < n; g++)
                {
                    int o = best + 16 + 12 * (int)g, start = (int)U32(o), end = (int)U32(o + 4), gid = (int)U32(o + 8);
                    for (int c = start; c <= end; c++) cmap.TryAdd(c, gid + c - start);
                }
                return;
            }
            int segs = U16(best + 6) / 2, ends = best + 14, starts = ends + 2 * segs + 2, deltas = starts + 2 * segs, ranges = deltas + 2 * segs;
            for (int s = 0; s < segs; s++)
            {
                int start = U16(starts + 2 * s), end = U16(ends + 2 * s), delta = U16(deltas + 2 * s), range = U16(ranges + 2 * s);
                for (int c = start; c <= end && c != 0xFFFF; c++)
                {
                    int gid = range == 0 ? c + delta : U16(ranges + 2 * s + range + 2 * (c - start));
                    if (range != 0 && gid != 0) gid += delta;
                    if ((gid & 0xFFFF) != 0) cmap.TryAdd(c, gid & 0xFFFF);
                }
            }
        }
    }
}
