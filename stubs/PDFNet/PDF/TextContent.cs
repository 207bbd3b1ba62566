// Stand-in for the PDF SDK (written from the library's callers): content stream operators and PdfPig's reading of a page's text.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using pdftron.SDF;
using Pig = UglyToad.PdfPig;

namespace pdftron.PDF
{
    // One content operator with its operands and its byte range in the content.
    internal sealed class ContentOp
    {
        internal string name;
        internal List<Obj> args;
        internal int start, end;
    }

    internal static class ContentOps
    {
        internal static bool IsShow(string name) => name is "Tj" or "TJ" or "'" or "\"";

        // The page's content streams.
        internal static List<Obj> Streams(Obj page)
        {
            var c = page.FindObj("Contents");
            var list = new List<Obj>();
            if (c != null && c.IsStream()) list.Add(c);
            for (var i = 0; c != null && c.IsArray() && i < c.Size(); i++)
                if (c.GetAt(i) is Obj s && s.IsStream()) list.Add(s);
            return list;
        }

        internal static byte[] Data(List<Obj> streams)
        {
            var ms = new MemoryStream();
            foreach (var s in streams) { ms.Write(s.GetDecodedData()); ms.WriteByte(10); }
            return ms.ToArray();
        }

        internal static List<ContentOp> Parse(byte[] data)
        {
            var p = new Parser(data, null);
            var ops = new List<ContentOp>();
            var args = new List<Obj>();
            var start = -1;
            while (true)
            {
                p.SkipWhite();
                if (p.pos >= data.Length) break;
                if (start < 0) start = p.pos;
                var c = data[p.pos];
                if (Parser.IsDelim(c) || c == '+' || c == '-' || c == '.' || c >= '0' && c <= '9') { args.Add(p.ReadObj()); continue; }
                var w = p.Word();
                if (w.Length == 0) { p.pos++; continue; }
                if (w is "true" or "false" or "null") { args.Add(w == "null" ? Obj.Null() : Obj.Bool(w == "true")); continue; }
                if (w == "ID")
                {
                    // Inline image data runs to an EI between white space.
                    var i = p.pos + 1;
                    while (i + 1 < data.Length && !(data[i] == 'E' && data[i + 1] == 'I' && Parser.IsWhite(data[i - 1]) && (i + 2 == data.Length || Parser.IsWhite(data[i + 2])))) i++;
                    p.pos = Math.Min(data.Length, i + 2);
                }
                ops.Add(new ContentOp { name = w, args = args, start = start, end = p.pos });
                args = new List<Obj>();
                start = -1;
            }
            return ops;
        }

        // The form XObject that a Do operator paints, or null.
        internal static Obj Form(Obj res, ContentOp op)
        {
            if (op.name != "Do" || op.args.Count == 0 || !op.args[0].IsName()) return null;
            var xo = res?.FindObj("XObject")?.FindObj(op.args[0].GetName());
            return xo != null && xo.IsStream() && xo.FindObj("Subtype")?.GetName() == "Form" ? xo : null;
        }

        // How many text-showing operators run for a form, forms inside it included (PdfPig numbers them in that order).
        internal static int Shows(Obj form, Obj res, int depth)
        {
            if (depth > 8) return 0;
            res = form.FindObj("Resources") ?? res;
            return Parse(form.GetDecodedData()).Sum(o => IsShow(o.name) ? 1 : Form(res, o) is Obj f ? Shows(f, res, depth + 1) : 0);
        }
    }

    // PdfPig's reading of one page (text of form XObjects included), in the page's unrotated user space.
    internal sealed class PageText
    {
        internal readonly ILookup<int, Pig.Content.Letter> bySeq; // letters by the number of the text-showing operator that drew them
        internal readonly List<(string text, double[] box, double y)> words;
        private readonly double dx, dy;

        internal PageText(Page page)
        {
            // PdfPig turns the page by /Rotate and moves it by the crop box: it reads a copy saved without /Rotate and is moved back.
            var had = page.obj.dict.TryGetValue("Rotate", out var rot);
            byte[] bytes;
            try
            {
                page.obj.dict["Rotate"] = Obj.Number(0);
                bytes = page.doc.sdf.SaveFull();
            }
            finally
            {
                if (had) page.obj.dict["Rotate"] = rot;
                else page.obj.dict.Remove("Rotate");
            }
            using var doc = Pig.PdfDocument.Open(bytes, new Pig.ParsingOptions { SkipMissingFonts = true });
            var p = doc.GetPage(page.GetIndex());
            dx = p.CropBox.Bounds.Left;
            dy = p.CropBox.Bounds.Bottom;
            bySeq = p.Letters.ToLookup(l => l.TextSequence);
            words = p.GetWords().Select(w => (w.Text, Box(w.Letters), w.Letters[0].StartBaseLine.Y + dy)).ToList();
        }

        private double[] Box(IReadOnlyList<Pig.Content.Letter> ls) => new[] {
            ls.Min(l => l.BoundingBox.Left) + dx, ls.Min(l => l.BoundingBox.Bottom) + dy,
            ls.Max(l => l.BoundingBox.Right) + dx, ls.Max(l => l.BoundingBox.Top) + dy };

        internal bool Inside(Pig.Content.Letter l, Rect r)
        {
            var c = l.BoundingBox.Centroid;
            return c.X + dx >= r.x1 && c.X + dx <= r.x2 && c.Y + dy >= r.y1 && c.Y + dy <= r.y2;
        }
    }
}
