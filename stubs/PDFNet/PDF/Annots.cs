// Stand-in for the PDF SDK (written from the library's callers): annotations and widgets.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using pdftron.Common;
using pdftron.SDF;

namespace pdftron.PDF
{
    public partial class Annot : IDisposable
    {
        public enum Type { e_Text, e_Link, e_FreeText, e_Line, e_Square, e_Circle, e_Polygon, e_Polyline, e_Highlight, e_Underline, e_Squiggly, e_StrikeOut, e_Stamp, e_Caret, e_Ink, e_Popup, e_FileAttachment, e_Sound, e_Movie, e_Widget, e_Screen, e_PrinterMark, e_TrapNet, e_Watermark, e_3D, e_Redact, e_Projection, e_RichMedia, e_Unknown }
        public enum Flag { e_invisible, e_hidden, e_print, e_no_zoom, e_no_rotate, e_no_view, e_read_only, e_locked, e_toggle_no_view, e_locked_contents }

        private static readonly string[] Subtypes = { "Text", "Link", "FreeText", "Line", "Square", "Circle", "Polygon", "PolyLine", "Highlight", "Underline", "Squiggly", "StrikeOut", "Stamp", "Caret", "Ink", "Popup", "FileAttachment", "Sound", "Movie", "Widget", "Screen", "PrinterMark", "TrapNet", "Watermark", "3D", "Redact", "Projection", "RichMedia" };

        public class BorderStyle : IDisposable
        {
            public enum Style { e_solid }
            internal readonly double width;
            /// <summary>
            /// The style argument is ignored and only the width is kept, so SetBorderStyle always
            /// writes a solid border; PDFNet's BorderStyle keeps the style it is given and offers
            /// more styles than e_solid.
            /// </summary>
            public BorderStyle(Style s, double borderWidth) => width = borderWidth;
            public void Dispose() { }
        }

        internal readonly Obj obj;

        public Annot(Obj annotDict) => obj = annotDict;

        public Obj GetSDFObj() => obj;
        public bool IsValid() => obj != null && obj.IsDict() && (obj.FindObj("Subtype") != null || obj.FindInherited("FT") != null);

        public new Type GetType()
        {
            var i = Array.IndexOf(Subtypes, obj.FindObj("Subtype")?.GetName());
            return i < 0 ? Type.e_Unknown : (Type)i;
        }

        public Rect GetRect() => Page.ToRect(obj.FindObj("Rect"), false) ?? new Rect();

        // A new annotation's common entries: subtype, normalised rectangle, print flag.
        internal static Obj Init(Obj a, string subtype, Rect pos)
        {
            a.PutName("Type", "Annot");
            a.PutName("Subtype", subtype);
            a.PutRect("Rect", Math.Min(pos.x1, pos.x2), Math.Min(pos.y1, pos.y2), Math.Max(pos.x1, pos.x2), Math.Max(pos.y1, pos.y2));
            a.PutNumber("F", 4);
            return a;
        }

        private int F() => (int)(obj.FindObj("F")?.GetNumber() ?? 0);
        public bool GetFlag(Flag flag) => (F() & 1 << (int)flag) != 0;

        // Only /F changes: a widget's read-only flag is its field's, the annotation bit alone means nothing for widgets.
        public void SetFlag(Flag flag, bool value)
        {
            obj.PutNumber("F", value ? F() | 1 << (int)flag : F() & ~(1 << (int)flag));
        }

        public void SetBorderStyle(BorderStyle bs)
        {
            var d = obj.PutDict("BS");
            d.PutNumber("W", bs.width);
            d.PutName("S", "S");
            Field.Changed.AddOrUpdate(obj, null);
        }

        public void SetContents(string contents) { obj.PutText("Contents", contents); Field.Changed.AddOrUpdate(obj, null); }
        public void SetPage(Page page) => obj.Put("P", page.obj);
        /// <summary>
        /// Only the normal appearance /N is set; PDFNet's SetAppearance also takes an annotation
        /// state and an appearance state name, which this stub has no parameters for.
        /// </summary>
        public void SetAppearance(Obj appearanceStream) => (obj.FindObj("AP") ?? obj.PutDict("AP")).Put("N", appearanceStream);

        // Generates the normal appearance where none was set, or where a generated kind's value changed.
        public void RefreshAppearance()
        {
            var n = obj.FindObj("AP")?.FindObj("N");
            // Only free text annotations and check box, text and choice widgets get an appearance
            // here, and any other kind is left as it is; PDFNet's RefreshAppearance also builds
            // appearances for other kinds, such as squares, lines and buttons.
            switch (GetType())
            {
                case Type.e_FreeText:
                    if (n == null || Field.Changed.TryGetValue(obj, out _)) Appearance.FreeText(obj);
                    Field.Changed.Remove(obj);
                    break;
                case Type.e_Widget:
                    var f = new Field(obj);
                    var t = f.GetType();
                    if (t == Field.Type.e_check && (n == null || n.IsStream())) Appearance.CheckBox(obj, f);
                    else if ((t == Field.Type.e_text || t == Field.Type.e_choice) && (n == null || Field.Changed.TryGetValue(f.Owner, out _))) Appearance.FieldValue(obj, f);
                    break;
            }
        }

        // Draws the normal appearance into the page as a form XObject at the annotation's rectangle.
        public void Flatten(Page page)
        {
            var n = obj.FindObj("AP")?.FindObj("N");
            if (n != null && !n.IsStream()) n = obj.FindObj("AS") is Obj s && s.IsName() ? n.FindObj(s.GetName()) : null;
            var r = Page.ToRect(obj.FindObj("Rect"));
            if (n != null && n.IsStream() && !GetFlag(Flag.e_hidden) && r != null && n.FindObj("BBox") is Obj bb && bb.Size() == 4)
            {
                var m = n.FindObj("Matrix");
                var mx = m != null && m.Size() == 6
                    ? new Matrix2D(m.GetAt(0).GetNumber(), m.GetAt(1).GetNumber(), m.GetAt(2).GetNumber(), m.GetAt(3).GetNumber(), m.GetAt(4).GetNumber(), m.GetAt(5).GetNumber())
                    : new Matrix2D();
                var (x0, y0, x1, y1) = mx.Bounds(bb.GetAt(0).GetNumber(), bb.GetAt(1).GetNumber(), bb.GetAt(2).GetNumber(), bb.GetAt(3).GetNumber());
                if (x1 > x0 && y1 > y0 && r.Width() > 0 && r.Height() > 0)
                {
                    n.PutName("Type", "XObject");
                    n.PutName("Subtype", "Form");
                    var name = ElementWriter.AddRes(ElementWriter.PageResources(page), "XObject", n, "Fm");
                    double sx = r.Width() / (x1 - x0), sy = r.Height() / (y1 - y0);
                    ElementWriter.AppendContent(page, Encoding.ASCII.GetBytes($"q {Obj.Num(sx)} 0 0 {Obj.Num(sy)} {Obj.Num(r.x1 - x0 * sx)} {Obj.Num(r.y1 - y0 * sy)} cm /{name} Do Q\n"), false);
                }
            }
            page.AnnotRemove(this);
        }

        /// <summary>
        /// Empty, since the stub holds no native handle; PDFNet's annotation releases its native
        /// resources on disposal.
        /// </summary>
        public void Dispose() { }
    }

    public partial class Page
    {
        public int GetNumAnnots() => obj.FindObj("Annots")?.Size() ?? 0;
        public Annot GetAnnot(int index) => new Annot(obj.FindObj("Annots")?.GetAt(index));

        public void AnnotPushBack(Annot annot)
        {
            (obj.FindObj("Annots") ?? obj.PutArray("Annots")).PushBack(annot.obj);
            annot.obj.Put("P", obj);
        }

        public void AnnotRemove(Annot annot)
        {
            var a = obj.FindObj("Annots");
            for (var i = 0; a != null && i < a.Size(); i++)
                if (ReferenceEquals(a.GetAt(i), annot.obj)) { a.EraseAt(i); return; }
        }
    }

    // Builds the generated appearance streams (standard Helvetica, /Helv).
    internal static class Appearance
    {
        // Helvetica advance widths of the characters 32 to 126, in 1/1000 em.
        private static readonly short[] Widths = { 278, 278, 355, 556, 556, 889, 667, 191, 333, 333, 389, 584, 278, 333, 278, 278, 556, 556, 556, 556, 556, 556, 556, 556, 556, 556, 278, 278, 584, 584, 584, 556, 1015, 667, 667, 722, 722, 667, 611, 778, 722, 278, 500, 667, 556, 833, 722, 778, 667, 778, 722, 667, 611, 722, 667, 944, 667, 667, 611, 278, 278, 278, 469, 556, 333, 556, 556, 500, 556, 556, 278, 556, 556, 222, 222, 500, 222, 833, 556, 556, 556, 556, 333, 500, 278, 556, 500, 722, 500, 500, 500, 334, 260, 334, 584 };

        internal static double Width(string s, double size) => s.Sum(ch => ch >= 32 && ch <= 126 ? Widths[ch - 32] : 556) * size / 1000;

        internal static Obj NewHelv(SDFDoc sdf)
        {
            var f = sdf.CreateIndirectDict();
            f.PutName("Type", "Font");
            f.PutName("Subtype", "Type1");
            f.PutName("BaseFont", "Helvetica");
            f.PutName("Encoding", "WinAnsiEncoding");
            return f;
        }

        // "/Helv 12 Tf 0 0 1 rg" gives (Helv, 12, [0, 0, 1]).
        internal static (string font, double size, double[] color) ParseDA(string da)
        {
            string font = "Helv";
            double size = 0;
            var color = new double[] { 0 };
            foreach (var op in ContentOps.Parse(Encoding.Latin1.GetBytes(da)))
            {
                var a = op.args;
                var n = op.name == "g" ? 1 : op.name == "rg" ? 3 : op.name == "k" ? 4 : 0;
                if (op.name == "Tf" && a.Count >= 2) { font = a[^2].GetName() ?? font; size = a[^1].GetNumber(); }
                else if (n > 0 && a.Count >= n) color = a.Skip(a.Count - n).Select(o => o.GetNumber()).ToArray();
            }
            return (font, size, color);
        }

        internal static string DA(string font, double size, double[] color) => $"/{font} {Obj.Num(size)} Tf {ColorOp(color)}";
        private static string ColorOp(double[] c) => ElementWriter.Nums(c) + (c.Length == 1 ? " g" : c.Length == 4 ? " k" : " rg");

        private static string Text(string font, double size, double[] color, double x, double y, string s) =>
            $"BT /{font} {Obj.Num(size)} Tf {ColorOp(color)} {Obj.Num(x)} {Obj.Num(y)} Td {Writer.StringToken(Encoding.Latin1.GetBytes(s))} Tj ET\n";

        private static List<string> Wrap(string text, double size, double width)
        {
            var lines = new List<string>();
            foreach (var para in text.Replace("\r\n", "\n").Split('\n'))
            {
                var line = "";
                foreach (var word in para.Split(' '))
                {
                    var next = line.Length == 0 ? word : line + " " + word;
                    if (line.Length > 0 && Width(next, size) > width) { lines.Add(line); line = word; }
                    else line = next;
                }
                lines.Add(line);
            }
            return lines;
        }

        private static Rect RectOf(Obj annot) => Page.ToRect(annot.FindObj("Rect")) ?? new Rect();

        // The font dictionary for a name: the form's /DR, else the standard Helvetica under /Helv.
        private static (string, Obj) FontOf(Obj annot, string name)
        {
            var dr = PDFDoc.AcroForm(annot.GetDoc())?.FindObj("DR")?.FindObj("Font");
            if (dr?.FindObj(name) is Obj f) return (name, f);
            var old = annot.FindObj("AP")?.FindObj("N")?.FindObj("Resources")?.FindObj("Font")?.FindObj("Helv");
            return ("Helv", dr?.FindObj("Helv") ?? old ?? NewHelv(annot.GetDoc()));
        }

        private static Obj Form(Obj s, double w, double h, double[] m, string font, Obj fontDict)
        {
            s.PutName("Type", "XObject");
            s.PutName("Subtype", "Form");
            s.PutRect("BBox", 0, 0, w, h);
            if (m != null) { var a = s.PutArray("Matrix"); foreach (var v in m) a.PushBackNumber(v); }
            else s.Erase("Matrix");
            var res = s.PutDict("Resources");
            if (font != null) res.PutDict("Font").Put(font, fontDict);
            return s;
        }

        private static Obj NewForm(Obj annot, string content, double w, double h, double[] m, string font, Obj fontDict) =>
            Form(annot.GetDoc().CreateIndirectStream(Encoding.Latin1.GetBytes(content)), w, h, m, font, fontDict);

        // Streams generated here; only these are rewritten in place (another stream may be shared).
        private static readonly System.Runtime.CompilerServices.ConditionalWeakTable<Obj, object> Generated = new System.Runtime.CompilerServices.ConditionalWeakTable<Obj, object>();

        // Replaces the single normal appearance stream.
        private static void SetNormal(Obj annot, string content, double w, double h, double[] m, string font, Obj fontDict)
        {
            var ap = annot.FindObj("AP") ?? annot.PutDict("AP");
            var s = ap.FindObj("N");
            if (s == null || !Generated.TryGetValue(s, out _)) { Generated.AddOrUpdate(ap.Put("N", NewForm(annot, content, w, h, m, font, fontDict)), null); return; }
            s.SetStreamData(Encoding.Latin1.GetBytes(content));
            Form(s, w, h, m, font, fontDict);
        }

        // The box size in the widget's own orientation (/MK /R) and the matrix that turns it onto the page.
        private static (double w, double h, double[] m) Box(Obj widget, Rect r)
        {
            var rot = ((int)(widget.FindObj("MK")?.FindObj("R")?.GetNumber() ?? 0) % 360 + 360) % 360;
            double W = r.Width(), H = r.Height();
            return rot switch
            {
                90 => (H, W, new double[] { 0, 1, -1, 0, W, 0 }),
                180 => (W, H, new double[] { -1, 0, 0, -1, W, H }),
                270 => (H, W, new double[] { 0, -1, 1, 0, 0, H }),
                _ => (W, H, null)
            };
        }

        // Text fields and combo boxes show the value on one line; list boxes show every option, selected ones highlighted.
        internal static void FieldValue(Obj widget, Field f)
        {
            var r = RectOf(widget);
            if (r.Width() == 0 || r.Height() == 0) return;
            var (w, h, m) = Box(widget, r);
            var (fontName, size, color) = ParseDA(f.DA()?.GetAsPDFText() ?? "/Helv 0 Tf 0 g");
            var (font, fontDict) = FontOf(widget, fontName);
            var sb = new StringBuilder($"/Tx BMC q 1 1 {Obj.Num(w - 2)} {Obj.Num(h - 2)} re W n\n");
            if (f.GetType() == Field.Type.e_choice && !f.GetFlag(Field.Flag.e_combo))
            {
                var opt = f.FindInheritedAttribute("Opt");
                var items = new List<string>();
                for (var i = 0; opt != null && i < opt.Size(); i++)
                    items.Add(opt.GetAt(i).IsArray() ? opt.GetAt(i).GetAt(opt.GetAt(i).Size() - 1).GetAsPDFText() : opt.GetAt(i).GetAsPDFText());
                var v = f.FindInheritedAttribute("V");
                var sel = v == null ? new List<string>() : v.IsArray() ? Enumerable.Range(0, v.Size()).Select(i => v.GetAt(i).GetAsPDFText()).ToList() : new List<string> { v.GetAsPDFText() };
                if (size == 0) size = Math.Max(6, Math.Min(12, (h - 2) / (Math.Max(1, items.Count) * 1.15)));
                var lh = size * 1.15;
                for (var i = 0; i < items.Count; i++)
                {
                    var y = h - 1 - (i + 1) * lh;
                    if (sel.Contains(items[i])) sb.Append($"0.6 0.75 0.9 rg 1 {Obj.Num(y)} {Obj.Num(w - 2)} {Obj.Num(lh)} re f\n");
                    sb.Append(Text(font, size, color, 2, y + 0.25 * lh, items[i]));
                }
            }
            else
            {
                var value = f.GetValueAsString();
                if (size == 0)
                {
                    size = Math.Min(12, (h - 4) / 1.15);
                    if (Width(value, size) > w - 4) size *= (w - 4) / Width(value, size);
                    size = Math.Max(4, size);
                }
                sb.Append(Text(font, size, color, 2, (h - 0.7 * size) / 2, value));
            }
            SetNormal(widget, sb.Append("Q EMC\n").ToString(), w, h, m, font, fontDict);
        }

        // A box, and in the on state a check mark drawn with lines.
        internal static void CheckBox(Obj widget, Field f)
        {
            var r = RectOf(widget);
            if (r.Width() == 0 || r.Height() == 0) return;
            var (w, h, m) = Box(widget, r);
            var v = f.FindInheritedAttribute("V");
            var on = v != null && v.IsName() && v.GetName() != "Off" ? v.GetName() : "Yes";
            var box = $"q 0 G 1 w 0.5 0.5 {Obj.Num(w - 1)} {Obj.Num(h - 1)} re S Q\n";
            var mark = box + $"q 0 G {Obj.Num(Math.Max(1, Math.Min(w, h) / 10))} w 1 J 1 j {Obj.Num(0.2 * w)} {Obj.Num(0.5 * h)} m {Obj.Num(0.42 * w)} {Obj.Num(0.25 * h)} l {Obj.Num(0.8 * w)} {Obj.Num(0.78 * h)} l S Q\n";
            var ap = widget.FindObj("AP") ?? widget.PutDict("AP");
            var n = ap.PutDict("N");
            n.Put(on, NewForm(widget, mark, w, h, m, null, null));
            n.Put("Off", NewForm(widget, box, w, h, m, null, null));
            widget.PutName("AS", v != null && v.IsName() && v.GetName() == on ? on : "Off");
        }

        // The contents wrapped inside the rectangle, in the /DA font, size and colour, with the /BS border.
        internal static void FreeText(Obj annot)
        {
            var r = RectOf(annot);
            if (r.Width() == 0 || r.Height() == 0) return;
            var (fontName, size, color) = ParseDA(annot.FindObj("DA")?.GetAsPDFText() ?? "/Helv 12 Tf 0 g");
            if (size == 0) size = 12;
            var (font, fontDict) = FontOf(annot, fontName);
            double w = r.Width(), h = r.Height();
            var bw = annot.FindObj("BS")?.FindObj("W")?.GetNumber() ?? 1;
            var sb = new StringBuilder();
            if (bw > 0) sb.Append($"q 0 G {Obj.Num(bw)} w {Obj.Num(bw / 2)} {Obj.Num(bw / 2)} {Obj.Num(w - bw)} {Obj.Num(h - bw)} re S Q\n");
            var lines = Wrap(annot.FindObj("Contents")?.GetAsPDFText() ?? "", size, w - 4 - 2 * bw);
            for (var i = 0; i < lines.Count; i++) sb.Append(Text(font, size, color, 2 + bw, h - 2 - bw - size * (0.8 + 1.15 * i), lines[i]));
            SetNormal(annot, sb.ToString(), w, h, null, font, fontDict);
        }
    }
}

namespace pdftron.PDF.Annots
{
    public class Widget : Annot
    {
        public Widget(Obj widgetDict) : base(widgetDict) { }

        // The field dictionary itself becomes the widget when it has none yet, else a new kid.
        public static Widget Create(SDFDoc doc, Rect pos, Field field) => new Widget(New(doc, pos, field));

        internal static Obj New(SDFDoc doc, Rect pos, Field field)
        {
            var f = field.Owner;
            var w = f;
            if (f.FindObj("Subtype") != null || f.FindObj("Kids") != null)
            {
                w = doc.CreateIndirectDict();
                w.Put("Parent", f);
                (f.FindObj("Kids") ?? f.PutArray("Kids")).PushBack(w);
            }
            return Init(w, "Widget", pos);
        }

        public Field GetField() => new Field(new Field(obj).Owner);

        // Appends choices to the field's /Opt.
        internal void AddOpt(string[] opts)
        {
            var f = GetField().GetSDFObj();
            var a = f.FindObj("Opt") ?? f.PutArray("Opt");
            foreach (var o in opts) a.PushBackText(o);
            Field.Changed.AddOrUpdate(f, null);
        }

        public void SetRotation(int angle)
        {
            (obj.FindObj("MK") ?? obj.PutDict("MK")).PutNumber("R", angle);
            Field.Changed.AddOrUpdate(new Field(obj).Owner, null);
        }
    }

    public class TextWidget : Widget
    {
        internal TextWidget(Obj o) : base(o) { }
        public static TextWidget Create(SDFDoc doc, Rect pos, string fieldName) => new TextWidget(New(doc, pos, PDFDoc.FieldCreate(doc, fieldName, Field.Type.e_text)));
        public void SetText(string text) => GetField().SetValue(text);
    }

    public class CheckBoxWidget : Widget
    {
        internal CheckBoxWidget(Obj o) : base(o) { }

        public static CheckBoxWidget Create(SDFDoc doc, Rect pos, string fieldName)
        {
            var w = New(doc, pos, PDFDoc.FieldCreate(doc, fieldName, Field.Type.e_check));
            w.PutName("AS", "Off");
            return new CheckBoxWidget(w);
        }

        public void SetChecked(bool value) => GetField().SetValue(value);
    }

    public class ComboBoxWidget : Widget
    {
        internal ComboBoxWidget(Obj o) : base(o) { }

        public static new ComboBoxWidget Create(SDFDoc doc, Rect pos, Field field)
        {
            field.SetFlag(Field.Flag.e_combo, true);
            return new ComboBoxWidget(New(doc, pos, field));
        }

        public void AddOptions(string[] opts) => AddOpt(opts);
        public void SetSelectedOption(string value) => GetField().SetValue(value);
    }

    public class ListBoxWidget : Widget
    {
        public ListBoxWidget(Obj o) : base(o) { }
        public static new ListBoxWidget Create(SDFDoc doc, Rect pos, Field field) => new ListBoxWidget(New(doc, pos, field));
        public void AddOptions(string[] opts) => AddOpt(opts);

        public void SetSelectedOptions(string[] values)
        {
            var f = GetField();
            if (values.Length == 1) f.SetValue(values[0]);
            else
            {
                var a = f.GetSDFObj().PutArray("V");
                foreach (var v in values) a.PushBackText(v);
                Field.Changed.AddOrUpdate(f.GetSDFObj(), null);
            }
        }
    }

    public class FreeText : Annot
    {
        internal FreeText(Obj o) : base(o) { }

        public static FreeText Create(SDFDoc doc, Rect pos)
        {
            var a = Init(doc.CreateIndirectDict(), "FreeText", pos);
            a.PutString("DA", "/Helv 12 Tf 0 g");
            return new FreeText(a);
        }

        private void SetDA(Func<(string font, double size, double[] color), string> change)
        {
            obj.PutString("DA", change(Appearance.ParseDA(obj.FindObj("DA")?.GetAsPDFText() ?? "")));
            Field.Changed.AddOrUpdate(obj, null);
        }

        public void SetFontSize(double fontSize) => SetDA(d => Appearance.DA(d.font, fontSize, d.color));
        public void SetTextColor(ColorPt color, int colComp) => SetDA(d => Appearance.DA(d.font, d.size, Enumerable.Range(0, colComp).Select(color.Get).ToArray()));
    }

    public class FileAttachment : Annot
    {
        internal FileAttachment(Obj o) : base(o) { }

        public static FileAttachment Create(SDFDoc doc, Rect pos, string path, string iconName)
        {
            var a = Init(doc.CreateIndirectDict(), "FileAttachment", pos);
            a.Put("FS", FileSpec.Create(doc, path, true).GetSDFObj());
            a.PutName("Name", iconName);
            a.PutText("Contents", System.IO.Path.GetFileName(path));
            return new FileAttachment(a);
        }
    }
}
