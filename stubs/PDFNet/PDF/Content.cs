// Stand-in for the PDF SDK (written from the library's callers): page content elements, their writer and builder, fonts, images and colour spaces.
using System;
using pdftron.Common;
using pdftron.SDF;

namespace pdftron.PDF
{
    public class Element : IDisposable
    {
        public enum Type { e_null, e_path, e_text_begin, e_text, e_text_new_line, e_text_end, e_image, e_inline_image, e_shading, e_form, e_group_begin, e_group_end, e_marked_content_begin, e_marked_content_end, e_marked_content_point }

        internal Type type;
        internal string text;     // the text of an e_text element
        internal Obj xobject;     // the form XObject of an e_form element

        public new Type GetType() => throw Todo.Issue(8);
        public GState GetGState() => throw Todo.Issue(8);
        public double GetTextLength() => throw Todo.Issue(8);
        public string GetTextString() => throw Todo.Issue(4);
        public void SetTextMatrix(Matrix2D mtx) => throw Todo.Issue(8);
        public void SetPathFill(bool fill) => throw Todo.Issue(8);
        public void Dispose() { }
    }

    public class GState : IDisposable
    {
        internal Font font;
        internal double fontSize;
        internal ColorPt fillColor;
        internal ColorSpace fillColorSpace;

        public void SetFillColorSpace(ColorSpace cs) => throw Todo.Issue(8);
        public void SetFillColor(ColorPt c) => throw Todo.Issue(8);
        public void SetFont(Font font, double fontSize) => throw Todo.Issue(8);
        public void SetLeading(double leading) => throw Todo.Issue(8);
        public Font GetFont() => throw Todo.Issue(4);
        public double GetFontSize() => throw Todo.Issue(4);
        public ColorPt GetFillColor() => throw Todo.Issue(4);
        public ColorSpace GetFillColorSpace() => throw Todo.Issue(4);
        public void Dispose() { }
    }

    public class ElementBuilder : IDisposable
    {
        public Element CreateImage(Image img, double x, double y, double hscale, double vscale) => throw Todo.Issue(5);
        public Element CreateForm(Obj form) => throw Todo.Issue(5);
        public Element CreateRect(double x, double y, double width, double height) => throw Todo.Issue(8);
        public Element CreateTextBegin(Font font, double fontSize) => throw Todo.Issue(8);
        public Element CreateTextEnd() => throw Todo.Issue(8);
        public Element CreateTextNewLine() => throw Todo.Issue(8);
        public Element CreateTextRun(string text) => throw Todo.Issue(8);
        public Element CreateUnicodeTextRun(string text) => throw Todo.Issue(8);
        public void Reset() => throw Todo.Issue(8);
        public void Dispose() { }
    }

    public class ElementWriter : IDisposable
    {
        public void Begin(PDFDoc doc) => throw Todo.Issue(5);
        public void Begin(Page page) => throw Todo.Issue(8);
        public Obj End() => throw Todo.Issue(5);
        public void WriteElement(Element element) => throw Todo.Issue(8);
        public void WritePlacedElement(Element element) => throw Todo.Issue(5);
        public void Dispose() { }
    }

    public class Font : IDisposable
    {
        internal Obj obj;   // the font dictionary

        internal Font(Obj fontDict) => obj = fontDict;

        public enum StandardType1Font { e_times_roman, e_times_bold, e_times_italic, e_times_bolditalic, e_helvetica, e_helvetica_bold, e_helvetica_oblique, e_helvetica_boldoblique, e_courier, e_courier_bold, e_courier_oblique, e_courier_boldoblique, e_symbol, e_zapf_dingbats, e_null }

        public static Font CreateCIDTrueTypeFont(SDFDoc doc, System.Drawing.Font font, bool embed, bool subset) => throw Todo.Issue(8);
        public StandardType1Font GetStandardType1FontType() => throw Todo.Issue(8);
        public string GetName() => throw Todo.Issue(8);
        public string GetFamilyName() => throw Todo.Issue(4);
        public bool IsItalic() => throw Todo.Issue(4);
        public Obj GetSDFObj() => throw Todo.Issue(8);
        public void Dispose() { }
    }

    public class Image : IDisposable
    {
        public static Image Create(SDFDoc doc, byte[] imageData) => throw Todo.Issue(5);
        public int GetImageWidth() => throw Todo.Issue(5);
        public int GetImageHeight() => throw Todo.Issue(5);
        public void Dispose() { }
    }

    public class ColorSpace : IDisposable
    {
        internal readonly Obj obj;   // a name (DeviceRGB, DeviceGray, DeviceCMYK) or an ICCBased array

        internal ColorSpace(Obj colorSpace) => obj = colorSpace;

        public static ColorSpace CreateDeviceRGB() => throw Todo.Issue(8);
        public static ColorSpace CreateICCFromBuffer(SDFDoc doc, byte[] buffer) => throw Todo.Issue(8);
        public void Convert2RGB(ColorPt inColor, ColorPt outColor) => throw Todo.Issue(4);
        public void Dispose() { }
    }
}
