// Stand-in for the PDF SDK (written from the library's callers): page content elements, their writer and builder, fonts, images and colour spaces.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using pdftron.Common;
using pdftron.SDF;
using SkiaSharp;

namespace pdftron.PDF
{
    public class Element : IDisposable
    {
        public enum Type { e_path, e_text_begin, e_text, e_text_new_line, e_text_end, e_image, e_form }

        internal Type type;
        internal string text;     // the text of an e_text element
        internal Obj xobject;     // the form XObject of an e_form element, the image XObject of an e_image element
        internal GState gs;
        internal Matrix2D mtx;    // the text matrix of a text run, the placement of an image or form
        internal double[] rect;   // x, y, width, height of a rectangle path
        internal bool fill;

        public new Type GetType() => type;
        public GState GetGState() => gs;
        public double GetTextLength() => gs.font.Measure(text) * gs.fontSize / 1000;
        public string GetTextString() => text;
        public void SetTextMatrix(Matrix2D m) => mtx = new Matrix2D(m.m_a, m.m_b, m.m_c, m.m_d, m.m_h, m.m_v);
        public void SetPathFill(bool fill) => this.fill = fill;
        /// <summary>
        /// Dispose does nothing in this stub, as in every class of this file; PDFNet's Dispose
        /// frees the native object behind the wrapper.
        /// </summary>
        public void Dispose() { }
    }

    public class GState : IDisposable
    {
        internal Font font;
        internal double fontSize;
        internal ColorPt fillColor;
        internal ColorSpace fillColorSpace;
        internal double leading;

        internal GState Clone() => (GState)MemberwiseClone();

        public void SetFillColorSpace(ColorSpace cs) => fillColorSpace = cs;
        public void SetFillColor(ColorPt c) => fillColor = c;
        public void SetFont(Font font, double fontSize) { this.font = font; this.fontSize = fontSize; }
        public void SetLeading(double leading) => this.leading = leading;
        public Font GetFont() => font;
        public double GetFontSize() => fontSize;
        public ColorPt GetFillColor() => fillColor;
        public ColorSpace GetFillColorSpace() => fillColorSpace;
        public void Dispose() { }
    }

    // Each new element starts from a copy of the previous element's graphics state, so settings carry over until Reset.
    public class ElementBuilder : IDisposable
    {
        private GState last;

        private Element New(Element.Type type)
        {
            var e = new Element { type = type, gs = last?.Clone() ?? new GState() };
            last = e.gs;
            return e;
        }

        public Element CreateImage(Image img, double x, double y, double hscale, double vscale)
        {
            var e = New(Element.Type.e_image);
            e.xobject = img.obj;
            e.mtx = new Matrix2D(hscale, 0, 0, vscale, x, y);
            return e;
        }

        public Element CreateForm(Obj form)
        {
            var e = New(Element.Type.e_form);
            e.xobject = form;
            e.mtx = new Matrix2D();
            return e;
        }

        public Element CreateRect(double x, double y, double width, double height)
        {
            var e = New(Element.Type.e_path);
            e.rect = new[] { x, y, width, height };
            return e;
        }

        public Element CreateTextBegin(Font font, double fontSize)
        {
            var e = New(Element.Type.e_text_begin);
            e.gs.SetFont(font, fontSize);
            return e;
        }

        public Element CreateTextEnd() => New(Element.Type.e_text_end);
        public Element CreateTextNewLine() => New(Element.Type.e_text_new_line);
        public Element CreateTextRun(string text) { var e = New(Element.Type.e_text); e.text = text; return e; }
        public Element CreateUnicodeTextRun(string text) => CreateTextRun(text);
        public void Reset() => last = null;
        public void Dispose() { }
    }

    public class ElementWriter : IDisposable
    {
        private static readonly ConditionalWeakTable<Obj, object> wrappedPages = new ConditionalWeakTable<Obj, object>();
        private StringBuilder sb;
        private SDFDoc doc;
        private Page page;
        private Obj res;
        private Font font;
        private double size, leading;
        private string fillOp;
        private double x1, y1, x2, y2;

        private void Start(SDFDoc d, Page p, Obj r)
        {
            (doc, page, res, sb, font, size, leading, fillOp) = (d, p, r, new StringBuilder(), null, 0, 0, "0 g");
            (x1, y1, x2, y2) = (double.MaxValue, double.MaxValue, double.MinValue, double.MinValue);
        }

        public void Begin(PDFDoc doc) => Start(doc.sdf, null, new Obj(Obj.ObjType.e_dict));
        public void Begin(Page page) => Start(page.doc.sdf, page, PageResources(page));

        public Obj End()
        {
            // The content stream is stored as uncompressed ASCII here; PDFNet's element writer
            // compresses page content by default.
            var bytes = Encoding.ASCII.GetBytes(sb.ToString());
            if (page != null) return AppendContent(page, bytes, false);
            var form = doc.CreateIndirectStream(bytes);
            form.PutName("Type", "XObject");
            form.PutName("Subtype", "Form");
            if (x1 > x2) (x1, y1, x2, y2) = (0, 0, 0, 0);
            form.PutRect("BBox", x1, y1, x2, y2);
            form.Put("Resources", res);
            return form;
        }

        public void WritePlacedElement(Element element) => WriteElement(element);

        public void WriteElement(Element e)
        {
            switch (e.type)
            {
                case Element.Type.e_text_begin: sb.Append("BT\n"); break;
                case Element.Type.e_text_end: sb.Append("ET\n"); break;
                case Element.Type.e_text_new_line: Leading(e.gs); sb.Append("T*\n"); break;
                case Element.Type.e_text:
                    Fill(e.gs);
                    if (e.gs.font != font || e.gs.fontSize != size)
                    {
                        (font, size) = (e.gs.font, e.gs.fontSize);
                        sb.Append('/').Append(AddRes(res, "Font", font.obj, "F")).Append(' ').Append(Obj.Num(size)).Append(" Tf\n");
                    }
                    Leading(e.gs);
                    var code = font.Encode(e.text);
                    if (e.mtx != null)
                    {
                        sb.Append(Nums(e.mtx.m_a, e.mtx.m_b, e.mtx.m_c, e.mtx.m_d, e.mtx.m_h, e.mtx.m_v)).Append(" Tm\n");
                        Extend(e.mtx, 0, -size / 4, e.GetTextLength(), size);
                    }
                    sb.Append('<').Append(Convert.ToHexString(code)).Append("> Tj\n");
                    break;
                case Element.Type.e_path:
                    Fill(e.gs);
                    sb.Append(Nums(e.rect)).Append(e.fill ? " re\nf\n" : " re\nS\n");
                    Extend(new Matrix2D(), e.rect[0], e.rect[1], e.rect[0] + e.rect[2], e.rect[1] + e.rect[3]);
                    break;
                case Element.Type.e_image:
                case Element.Type.e_form:
                    var m = e.mtx;
                    var image = e.type == Element.Type.e_image;
                    sb.Append("q ").Append(Nums(m.m_a, m.m_b, m.m_c, m.m_d, m.m_h, m.m_v)).Append(" cm /")
                      .Append(AddRes(res, "XObject", e.xobject, image ? "Im" : "Fm")).Append(" Do Q\n");
                    var box = image ? new[] { 0d, 0, 1, 1 } : Enumerable.Range(0, 4).Select(i => e.xobject.FindObj("BBox")?.GetAt(i)?.GetNumber() ?? 0).ToArray();
                    Extend(m, box[0], box[1], box[2], box[3]);
                    break;
            }
        }

        private void Leading(GState gs)
        {
            if (gs.leading == leading) return;
            leading = gs.leading;
            sb.Append(Obj.Num(leading)).Append(" TL\n");
        }

        private void Fill(GState gs)
        {
            var cs = gs.fillColorSpace?.obj;
            int n = ColorSpace.Components(cs);
            var c = Enumerable.Range(0, n).Select(i => gs.fillColor?.Get(i) ?? 0).ToArray();
            var name = cs?.IsName() == true ? cs.GetName() : cs == null ? "DeviceGray" : null;
            var op = name switch
            {
                "DeviceGray" => Nums(c) + " g",
                "DeviceRGB" => Nums(c) + " rg",
                "DeviceCMYK" => Nums(c) + " k",
                _ => "/" + AddRes(res, "ColorSpace", cs, "CS") + " cs " + Nums(c) + " sc",
            };
            if (op == fillOp) return;
            fillOp = op;
            sb.Append(op).Append('\n');
        }

        // Grows the bounding box by a rectangle in the space of the matrix.
        private void Extend(Matrix2D m, double ax, double ay, double bx, double by)
        {
            var b = m.Bounds(ax, ay, bx, by);
            (x1, y1, x2, y2) = (Math.Min(x1, b.x1), Math.Min(y1, b.y1), Math.Max(x2, b.x2), Math.Max(y2, b.y2));
        }

        internal static string Nums(params double[] v) => string.Join(" ", v.Select(Obj.Num));

        // The name under which a resource dictionary's category holds obj, added under a free name when absent.
        internal static string AddRes(Obj res, string category, Obj obj, string prefix)
        {
            var cat = res.FindObj(category) ?? res.PutDict(category);
            for (var it = cat.GetDictIterator(); it.HasNext(); it.Next())
                if (it.Value() == obj) return it.Key().GetName();
            int i = 0;
            while (cat.FindObj(prefix + i) != null) i++;
            cat.Put(prefix + i, obj);
            return prefix + i;
        }

        // The page's own resource dictionary; inherited resources are copied down first.
        internal static Obj PageResources(Page page)
        {
            var own = page.obj.FindObj("Resources");
            if (own != null) return own;
            var inherited = page.obj.FindInherited("Resources");
            own = page.obj.PutDict("Resources");
            for (var it = inherited?.GetDictIterator(); it != null && it.HasNext(); it.Next()) own.Put(it.Key().GetName(), it.Value());
            return own;
        }

        // Adds a content stream after the page's content (whose graphics state is first enclosed in q/Q) or, as a background, before it.
        internal static Obj AppendContent(Page page, byte[] content, bool background)
        {
            var doc = page.doc.sdf;
            var s = doc.CreateIndirectStream(content);
            var parts = ContentOps.Streams(page.obj);
            if (background) parts.Insert(0, s);
            else
            {
                if (parts.Count > 0 && !wrappedPages.TryGetValue(page.obj, out _))
                {
                    parts.Insert(0, doc.CreateIndirectStream(Encoding.ASCII.GetBytes("q\n")));
                    parts.Add(doc.CreateIndirectStream(Encoding.ASCII.GetBytes("Q\n")));
                    wrappedPages.AddOrUpdate(page.obj, null);
                }
                parts.Add(s);
            }
            var arr = page.obj.PutArray("Contents");
            foreach (var p in parts) arr.PushBack(p);
            return s;
        }

        public void Dispose() { }
    }

    public class Font : IDisposable
    {
        private static readonly string[] standard14 = { "Times-Roman", "Times-Bold", "Times-Italic", "Times-BoldItalic", "Helvetica", "Helvetica-Bold", "Helvetica-Oblique", "Helvetica-BoldOblique", "Courier", "Courier-Bold", "Courier-Oblique", "Courier-BoldOblique", "Symbol", "ZapfDingbats" };
        private static readonly ConditionalWeakTable<SDFDoc, Dictionary<string, Font>> embedded = new ConditionalWeakTable<SDFDoc, Dictionary<string, Font>>();

        internal Obj obj;   // the font dictionary
        private TrueType tt;
        private Obj cidFont, toUnicode;
        private readonly SortedDictionary<int, int> used = new SortedDictionary<int, int>();   // glyph id -> code point written

        internal Font(Obj fontDict) => obj = fontDict;

        public enum StandardType1Font { e_times_roman, e_times_bold, e_times_italic, e_times_bolditalic, e_helvetica, e_helvetica_bold, e_helvetica_oblique, e_helvetica_boldoblique, e_courier, e_courier_bold, e_courier_oblique, e_courier_boldoblique, e_symbol, e_zapf_dingbats, e_null }

        // Embeds the whole TrueType file that fontconfig matches for the family and style; one font object per file and document.
        public static Font CreateCIDTrueTypeFont(SDFDoc doc, System.Drawing.Font font, bool embed, bool subset)
        {
            // The subset argument is never read in this stub; PDFNet embeds only the glyphs a
            // document uses when subset is true.
            var pattern = font.FontFamily.Name.Replace("\\", "\\\\").Replace("-", "\\-").Replace(":", "\\:").Replace(",", "\\,") + (font.Bold ? ":bold" : "") + (font.Italic ? ":italic" : "");
            var psi = new ProcessStartInfo("fc-match") { RedirectStandardOutput = true, UseShellExecute = false };
            psi.ArgumentList.Add("-f");
            psi.ArgumentList.Add("%{file}");
            psi.ArgumentList.Add(pattern);
            string path;
            using (var p = Process.Start(psi)) { path = p.StandardOutput.ReadToEnd().Trim(); p.WaitForExit(); }
            if (!File.Exists(path)) throw new PDFNetException("No font file found for " + pattern);
            var fonts = embedded.GetOrCreateValue(doc);
            lock (fonts)
            {
                if (!fonts.TryGetValue(path + embed, out var f)) fonts[path + embed] = f = Embed(doc, new TrueType(File.ReadAllBytes(path)), embed);
                return f;
            }
        }

        private static Font Embed(SDFDoc doc, TrueType tt, bool embed)
        {
            var fd = doc.CreateIndirectDict();
            fd.PutName("Type", "FontDescriptor");
            fd.PutName("FontName", tt.psName);
            if (tt.family != null) fd.PutString("FontFamily", tt.family);
            fd.PutNumber("Flags", 32 | (tt.fixedPitch ? 1 : 0) | (tt.italicAngle != 0 ? 64 : 0));
            fd.PutRect("FontBBox", tt.Scale(tt.bbox[0]), tt.Scale(tt.bbox[1]), tt.Scale(tt.bbox[2]), tt.Scale(tt.bbox[3]));
            fd.PutNumber("ItalicAngle", tt.italicAngle);
            fd.PutNumber("Ascent", tt.Scale(tt.ascent));
            fd.PutNumber("Descent", tt.Scale(tt.descent));
            fd.PutNumber("CapHeight", tt.Scale(tt.capHeight));
            fd.PutNumber("StemV", tt.weight >= 600 ? 120 : 80);
            if (embed) fd.Put("FontFile2", doc.CreateIndirectStream(tt.data)).PutNumber("Length1", tt.data.Length);
            var type0 = doc.CreateIndirectDict();
            type0.PutName("Type", "Font");
            type0.PutName("Subtype", "Type0");
            type0.PutName("BaseFont", tt.psName);
            type0.PutName("Encoding", "Identity-H");
            var cid = type0.PutArray("DescendantFonts").PushBackDict();
            cid.PutName("Type", "Font");
            cid.PutName("Subtype", "CIDFontType2");
            cid.PutName("BaseFont", tt.psName);
            var info = cid.PutDict("CIDSystemInfo");
            info.PutString("Registry", "Adobe");
            info.PutString("Ordering", "Identity");
            info.PutNumber("Supplement", 0);
            cid.Put("FontDescriptor", fd);
            cid.PutNumber("DW", 1000);
            cid.PutArray("W");
            cid.PutName("CIDToGIDMap", "Identity");
            var f = new Font(type0) { tt = tt, cidFont = cid, toUnicode = doc.CreateIndirectStream(Array.Empty<byte>()) };
            type0.Put("ToUnicode", f.toUnicode);
            return f;
        }

        // The advance in thousandths of the font size.
        internal double Measure(string text)
        {
            if (tt != null) return text.EnumerateRunes().Sum(r => tt.Width(tt.Glyph(r.Value)));
            var widths = obj?.FindObj("Widths");
            int first = (int)(obj?.FindObj("FirstChar")?.GetNumber() ?? 0);
            return Encoding.Latin1.GetBytes(text).Sum(b => widths?.GetAt(b - first)?.GetNumber() ?? 0);
        }

        // The bytes a text run writes: 2-byte glyph ids for the embedded font (whose /W and /ToUnicode grow with them), else Latin-1.
        internal byte[] Encode(string text)
        {
            if (tt == null) return Encoding.Latin1.GetBytes(text);
            var code = new List<byte>();
            bool added = false;
            foreach (var r in text.EnumerateRunes())
            {
                int g = tt.Glyph(r.Value);
                code.Add((byte)(g >> 8));
                code.Add((byte)g);
                added |= used.TryAdd(g, r.Value);
            }
            if (added)
            {
                var w = cidFont.PutArray("W");
                var cmap = new StringBuilder("/CIDInit /ProcSet findresource begin\n12 dict begin\nbegincmap\n/CIDSystemInfo << /Registry (Adobe) /Ordering (UCS) /Supplement 0 >> def\n/CMapName /Adobe-Identity-UCS def\n/CMapType 2 def\n1 begincodespacerange\n<0000> <FFFF>\nendcodespacerange\n");
                foreach (var chunk in used.Chunk(100))
                {
                    cmap.Append(chunk.Length).Append(" beginbfchar\n");
                    foreach (var (g, cp) in chunk)
                    {
                        w.PushBackNumber(g);
                        w.PushBackArray().PushBackNumber(tt.Width(g));
                        cmap.Append($"<{g:X4}> <{Convert.ToHexString(Encoding.BigEndianUnicode.GetBytes(char.ConvertFromUtf32(cp)))}>\n");
                    }
                    cmap.Append("endbfchar\n");
                }
                cmap.Append("endcmap\nCMapName currentdict /CMap defineresource pop\nend\nend\n");
                toUnicode.SetStreamData(Encoding.ASCII.GetBytes(cmap.ToString()));
            }
            return code.ToArray();
        }

        private Obj Descriptor() => obj?.FindObj("FontDescriptor") ?? obj?.FindObj("DescendantFonts")?.GetAt(0)?.FindObj("FontDescriptor");

        public StandardType1Font GetStandardType1FontType()
        {
            int i = obj?.FindObj("Subtype")?.GetName() == "Type1" ? Array.IndexOf(standard14, GetName()) : -1;
            return i < 0 ? StandardType1Font.e_null : (StandardType1Font)i;
        }

        public string GetName() => obj?.FindObj("BaseFont")?.GetName();

        public string GetFamilyName()
        {
            var family = Descriptor()?.FindObj("FontFamily");
            if (family != null) return family.GetAsPDFText();
            var name = GetName() ?? "";
            name = name.Substring(name.IndexOf('+') + 1);
            int cut = name.IndexOfAny(new[] { ',', '-' });
            return cut > 0 ? name.Substring(0, cut) : name;
        }

        public bool IsItalic()
        {
            var fd = Descriptor();
            if (fd != null) return ((int)(fd.FindObj("Flags")?.GetNumber() ?? 0) & 64) != 0 || (fd.FindObj("ItalicAngle")?.GetNumber() ?? 0) != 0;
            var name = GetName() ?? "";
            return name.Contains("Italic") || name.Contains("Oblique");
        }

        public Obj GetSDFObj() => obj;
        public void Dispose() { }
    }

    public class Image : IDisposable
    {
        internal Obj obj;
        private int width, height;

        // JPEG is kept as DCTDecode; other formats are decoded to RGB with an /SMask for alpha.
        public static Image Create(SDFDoc doc, byte[] imageData)
        {
            if (imageData.Length > 3 && imageData[0] == 0xFF && imageData[1] == 0xD8)
            {
                for (int o = 2; o + 9 < imageData.Length;)
                {
                    int marker = imageData[o + 1], len = imageData[o + 2] << 8 | imageData[o + 3];
                    if (marker >= 0xC0 && marker <= 0xCF && marker != 0xC4 && marker != 0xC8 && marker != 0xCC)
                    {
                        int n = imageData[o + 9];
                        var jpeg = XImage(doc, Array.Empty<byte>(), imageData[o + 7] << 8 | imageData[o + 8], imageData[o + 5] << 8 | imageData[o + 6], n == 1 ? "DeviceGray" : n == 4 ? "DeviceCMYK" : "DeviceRGB");
                        jpeg.obj.bytes = imageData;
                        jpeg.obj.PutName("Filter", "DCTDecode");
                        return jpeg;
                    }
                    o += 2 + len;
                }
                throw new PDFNetException("Unreadable JPEG image");
            }
            using var codec = SKCodec.Create(new MemoryStream(imageData)) ?? throw new PDFNetException("Unsupported image format");
            var info = new SKImageInfo(codec.Info.Width, codec.Info.Height, SKColorType.Rgba8888, SKAlphaType.Unpremul);
            using var bmp = SKBitmap.Decode(codec, info);
            var px = bmp.Bytes;
            int count = info.Width * info.Height;
            var rgb = new byte[count * 3];
            var alpha = new byte[count];
            for (int i = 0; i < count; i++)
            {
                rgb[3 * i] = px[4 * i]; rgb[3 * i + 1] = px[4 * i + 1]; rgb[3 * i + 2] = px[4 * i + 2];
                alpha[i] = px[4 * i + 3];
            }
            var img = XImage(doc, rgb, info.Width, info.Height, "DeviceRGB");
            if (alpha.Any(a => a != 255)) img.obj.Put("SMask", XImage(doc, alpha, info.Width, info.Height, "DeviceGray").obj);
            return img;
        }

        private static Image XImage(SDFDoc doc, byte[] data, int w, int h, string colorSpace)
        {
            var s = doc.CreateIndirectStream(data);
            s.PutName("Type", "XObject");
            s.PutName("Subtype", "Image");
            s.PutNumber("Width", w);
            s.PutNumber("Height", h);
            s.PutName("ColorSpace", colorSpace);
            s.PutNumber("BitsPerComponent", 8);
            return new Image { obj = s, width = w, height = h };
        }

        public int GetImageWidth() => width;
        public int GetImageHeight() => height;
        public void Dispose() { }
    }

    public class ColorSpace : IDisposable
    {
        internal readonly Obj obj;   // a name (DeviceRGB, DeviceGray, DeviceCMYK) or an ICCBased array

        internal ColorSpace(Obj colorSpace) => obj = colorSpace;

        internal static int Components(Obj cs) => cs == null ? 1 : cs.IsArray() ? (int)(cs.GetAt(1)?.FindObj("N")?.GetNumber() ?? 3)
            : cs.GetName() switch { "DeviceGray" => 1, "DeviceCMYK" => 4, _ => 3 };

        public static ColorSpace CreateDeviceRGB() => new ColorSpace(Obj.Name("DeviceRGB"));

        public static ColorSpace CreateICCFromBuffer(SDFDoc doc, byte[] buffer)
        {
            var profile = doc.CreateIndirectStream(buffer);
            // N is fixed at 3 in this stub whatever the profile holds; PDFNet takes the component
            // count from the ICC profile itself.
            profile.PutNumber("N", 3);
            var cs = new Obj(Obj.ObjType.e_array);
            cs.PushBackName("ICCBased");
            cs.PushBack(profile);
            return new ColorSpace(cs);
        }

        public void Convert2RGB(ColorPt inColor, ColorPt outColor)
        {
            double c = inColor.Get(0), m = inColor.Get(1), y = inColor.Get(2), k = inColor.Get(3);
            var rgb = Components(obj) switch
            {
                1 => new[] { c, c, c },
                4 => new[] { (1 - c) * (1 - k), (1 - m) * (1 - k), (1 - y) * (1 - k) },
                _ => new[] { c, m, y },
            };
            for (int i = 0; i < 3; i++) outColor.Set(i, rgb[i]);
        }

        public void Dispose() { }
    }
}
