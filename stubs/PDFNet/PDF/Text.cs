// Stand-in for the PDF SDK (written from the library's callers): reading page text and removing it.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using pdftron.Common;
using pdftron.SDF;

namespace pdftron.PDF
{
    // Walks the operators of the page and of the form XObjects the caller enters; text comes from PdfPig, matched by operator.
    public class ElementReader : IDisposable
    {
        private sealed class Frame { internal List<ContentOp> ops; internal int at; internal Obj res; internal int seqAfter; }

        private readonly Stack<Frame> frames = new Stack<Frame>();
        private Page page;
        private PageText text;
        private int seq, formSeq;
        private Obj form;
        private Element pending;
        private double? lastY;

        public void Begin(Page page)
        {
            this.page = page;
            text = null;
            seq = 0;
            pending = null;
            lastY = null;
            frames.Clear();
            frames.Push(new Frame { ops = ContentOps.Parse(ContentOps.Data(ContentOps.Streams(page.obj))), res = page.obj.FindInherited("Resources") });
        }

        public Element Next()
        {
            if (pending != null) { var p = pending; pending = null; return p; }
            if (frames.Count == 0) return null;
            var f = frames.Peek();
            // Only BT, ET, text-showing operators and form XObjects produce elements here, and
            // every other operator is passed over. The SDK's reader also returns elements for
            // paths, images, shadings and other content.
            while (f.at < f.ops.Count)
            {
                var op = f.ops[f.at++];
                if (op.name == "BT") return new Element { type = Element.Type.e_text_begin };
                if (op.name == "ET") return new Element { type = Element.Type.e_text_end };
                if (ContentOps.IsShow(op.name))
                {
                    text ??= new PageText(page);
                    var ls = text.bySeq[++seq].ToList();
                    var e = new Element { type = Element.Type.e_text, text = string.Concat(ls.Select(l => l.Value)) };
                    if (ls.Count == 0) return e;
                    // A run whose baseline is off the previous run's by more than half its size starts a new line.
                    var moved = lastY is double y && Math.Abs(ls[0].StartBaseLine.Y - y) > Math.Max(1, ls[0].PointSize / 2);
                    lastY = ls[^1].EndBaseLine.Y;
                    if (!moved) return e;
                    // The SDK reports e_text_new_line for the text-positioning operators. This
                    // stub instead makes one from the shift in baseline and hands it out before
                    // the text run that caused it.
                    pending = e;
                    return new Element { type = Element.Type.e_text_new_line };
                }
                if (ContentOps.Form(f.res, op) is Obj xo)
                {
                    // The form's text is numbered now, so it is skipped unless the caller enters the form.
                    form = xo;
                    formSeq = seq;
                    seq += ContentOps.Shows(xo, f.res, 1);
                    return new Element { type = Element.Type.e_form, xobject = xo };
                }
            }
            return null;
        }

        public void FormBegin()
        {
            frames.Push(new Frame { ops = ContentOps.Parse(form.GetDecodedData()), res = form.FindObj("Resources") ?? frames.Peek().res, seqAfter = seq });
            seq = formSeq;
        }

        public bool End()
        {
            if (frames.Count > 1) seq = frames.Pop().seqAfter;
            else frames.Clear();
            return true;
        }

        public void Dispose() { }
    }

    // PdfPig's words, grouped into lines by baseline: lines from the top, words from the left.
    public class TextExtractor : IDisposable
    {
        public class Word
        {
            internal string text;
            internal double[] box;
            internal Word next;

            public bool IsValid() => text != null;
            public string GetString() => text;
            public Rect GetBBox() => new Rect(box[0], box[1], box[2], box[3]);
            public Word GetNextWord() => next ?? new Word();
        }

        public class Line
        {
            internal Word first;
            internal Line next;

            public bool IsValid() => first != null;
            public Word GetFirstWord() => first ?? new Word();
            public Line GetNextLine() => next ?? new Line();
        }

        private Line firstLine;

        public void Begin(Page page)
        {
            var lines = new List<(double y, List<(string text, double[] box, double y)> words)>();
            foreach (var w in new PageText(page).words.OrderByDescending(w => w.y))
            {
                if (lines.Count > 0 && Math.Abs(lines[^1].y - w.y) <= Math.Max(1, (w.box[3] - w.box[1]) / 2)) lines[^1].words.Add(w);
                else lines.Add((w.y, new List<(string, double[], double)> { w }));
            }
            firstLine = null;
            for (var i = lines.Count - 1; i >= 0; i--)
            {
                Word first = null;
                foreach (var w in lines[i].words.OrderByDescending(w => w.box[0])) first = new Word { text = w.text, box = w.box, next = first };
                firstLine = new Line { first = first, next = firstLine };
            }
        }

        public Line GetFirstLine() => firstLine ?? new Line();
        public void Dispose() { }
    }

    // Rewrites the page's text-showing operators without the glyphs whose box centre lies in a region; later glyphs keep their place by TJ adjustments.
    public class ContentReplacer : IDisposable
    {
        private sealed class State { internal Matrix2D ctm = new Matrix2D(); internal double tfs, tc, tw, th = 1; internal State Clone() => (State)MemberwiseClone(); }

        private readonly List<Rect> regions = new List<Rect>();

        /// <summary>
        /// The replacement text is ignored here, so glyphs in the region are only removed. The
        /// SDK's ContentReplacer writes replacementText in their place.
        /// </summary>
        public void AddText(Rect textRegion, string replacementText)
        {
            var r = new Rect(textRegion.x1, textRegion.y1, textRegion.x2, textRegion.y2);
            r.Normalize();
            regions.Add(r);
        }

        public void Process(Page page)
        {
            var streams = ContentOps.Streams(page.obj);
            var data = ContentOps.Data(streams);
            var res = page.obj.FindInherited("Resources");
            var text = new PageText(page);
            var o = new MemoryStream();
            var saved = new Stack<State>();
            var st = new State();
            var tm = new Matrix2D();
            int last = 0, seq = 0;
            foreach (var op in ContentOps.Parse(data))
            {
                var a = op.args;
                double N(int i) => a.Count > i && a[i].IsNumber() ? a[i].GetNumber() : 0;
                Matrix2D M() => new Matrix2D(N(0), N(1), N(2), N(3), N(4), N(5));
                switch (op.name)
                {
                    case "q": saved.Push(st.Clone()); break;
                    case "Q": if (saved.Count > 0) st = saved.Pop(); break;
                    case "cm": st.ctm = M() * st.ctm; break;
                    case "BT": tm = new Matrix2D(); break;
                    case "Tm": tm = M(); break;
                    case "Tf": st.tfs = N(1); break;
                    case "Tc": st.tc = N(0); break;
                    case "Tw": st.tw = N(0); break;
                    case "Tz": st.th = N(0) / 100; break;
                    case "\"": st.tw = N(0); st.tc = N(1); break;
                    case "Do": if (ContentOps.Form(res, op) is Obj xo) seq += ContentOps.Shows(xo, res, 1); break;
                }
                if (!ContentOps.IsShow(op.name)) continue;
                var m = tm * st.ctm;
                var tj = Rewrite(op, text.bySeq[++seq].ToList(), text, Math.Sqrt(m.m_a * m.m_a + m.m_b * m.m_b), st);
                if (tj == null) continue;
                o.Write(data, last, op.start - last);
                o.Write(Encoding.Latin1.GetBytes(tj));
                last = op.end;
            }
            if (last == 0) return;
            o.Write(data, last, data.Length - last);
            streams[0].SetStreamData(o.ToArray());
            foreach (var s in streams.Skip(1)) s.SetStreamData(Array.Empty<byte>());
        }

        // The operator as a TJ without the glyphs in the regions, or null when it keeps all of them.
        private string Rewrite(ContentOp op, List<UglyToad.PdfPig.Content.Letter> ls, PageText text, double scale, State st)
        {
            var last = op.args.Count > 0 ? op.args[^1] : null;
            var items = last == null ? new List<Obj>() : last.IsArray() ? last.items : new List<Obj> { last };
            var strings = items.Where(i => i.IsString()).ToList();
            var total = strings.Sum(s => s.bytes.Length);
            // One letter per character code: the code length follows from the byte count.
            var k = ls.Count == 0 ? 0 : total / ls.Count;
            if (k == 0 || total % ls.Count != 0 || strings.Any(s => s.bytes.Length % k != 0) || st.tfs == 0 || st.th == 0 || scale == 0) return null;
            var gone = ls.Select(l => regions.Any(r => text.Inside(l, r))).ToList();
            if (!gone.Contains(true)) return null;
            var sb = new StringBuilder(op.name == "'" ? "T* [" : op.name == "\"" ? $"{Obj.Num(st.tw)} Tw {Obj.Num(st.tc)} Tc T* [" : "[");
            var kept = new List<byte>();
            var adj = 0.0; // TJ adjustment owed before the next kept glyph
            void Kept() { if (kept.Count > 0) sb.Append('<').Append(Convert.ToHexString(kept.ToArray())).Append('>'); kept.Clear(); }
            void Adj() { if (adj != 0) sb.Append(' ').Append(Obj.Num(adj)).Append(' '); adj = 0; }
            var g = 0;
            foreach (var it in items)
            {
                if (it.IsNumber()) { Kept(); adj += it.GetNumber(); }
                for (var i = 0; it.IsString() && i < it.bytes.Length; i += k, g++)
                {
                    if (!gone[g]) { Adj(); kept.AddRange(it.bytes.AsSpan(i, k).ToArray()); continue; }
                    Kept();
                    // The glyph's advance in text space, PdfPig's width plus character and word spacing, as a TJ adjustment.
                    var l = ls[g];
                    var w = Math.Sqrt(Math.Pow(l.EndBaseLine.X - l.StartBaseLine.X, 2) + Math.Pow(l.EndBaseLine.Y - l.StartBaseLine.Y, 2)) / scale
                        + (st.tc + (k == 1 && it.bytes[i] == 32 ? st.tw : 0)) * st.th;
                    adj -= w * 1000 / (st.tfs * st.th);
                }
            }
            Kept();
            Adj();
            return sb.Append("] TJ").ToString();
        }

        public void Dispose() { }
    }
}
