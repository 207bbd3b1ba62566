// Stand-in for the PDF SDK (written from the library's callers): annotations and widgets.
using System;
using pdftron.SDF;

namespace pdftron.PDF
{
    public partial class Annot : IDisposable
    {
        public enum Type { e_Text, e_Link, e_FreeText, e_Line, e_Square, e_Circle, e_Polygon, e_Polyline, e_Highlight, e_Underline, e_Squiggly, e_StrikeOut, e_Stamp, e_Caret, e_Ink, e_Popup, e_FileAttachment, e_Sound, e_Movie, e_Widget, e_Screen, e_PrinterMark, e_TrapNet, e_Watermark, e_3D, e_Redact, e_Projection, e_RichMedia, e_Unknown }
        public enum Flag { e_invisible, e_hidden, e_print, e_no_zoom, e_no_rotate, e_no_view, e_read_only, e_locked, e_toggle_no_view, e_locked_contents }

        public class BorderStyle : IDisposable
        {
            public enum Style { e_solid, e_dashed, e_beveled, e_inset, e_underline }
            internal readonly Style style;
            internal readonly double width;
            public BorderStyle(Style s, double borderWidth) { style = s; width = borderWidth; }
            public void Dispose() { }
        }

        internal readonly Obj obj;

        public Annot(Obj annotDict) => obj = annotDict;

        public Obj GetSDFObj() => obj;
        public bool IsValid() => throw Todo.Issue(4);
        public new Type GetType() => throw Todo.Issue(4);
        public Rect GetRect() => throw Todo.Issue(4);
        public bool GetFlag(Flag flag) => throw Todo.Issue(4);
        public void SetFlag(Flag flag, bool value) => throw Todo.Issue(4);
        public void SetBorderStyle(BorderStyle bs) => throw Todo.Issue(4);
        public void SetContents(string contents) => throw Todo.Issue(4);
        public void SetPage(Page page) => throw Todo.Issue(4);
        public void SetAppearance(Obj appearanceStream) => throw Todo.Issue(5);
        public void RefreshAppearance() => throw Todo.Issue(4);
        public void Flatten(Page page) => throw Todo.Issue(4);
        public void Dispose() { }
    }

    public partial class Page
    {
        public int GetNumAnnots() => throw Todo.Issue(4);
        public Annot GetAnnot(int index) => throw Todo.Issue(4);
        public void AnnotPushBack(Annot annot) => throw Todo.Issue(4);
        public void AnnotRemove(Annot annot) => throw Todo.Issue(4);
    }
}

namespace pdftron.PDF.Annots
{
    public class Widget : Annot
    {
        public Widget(Obj widgetDict) : base(widgetDict) { }
        public static Widget Create(SDFDoc doc, Rect pos, Field field) => throw Todo.Issue(4);
        public Field GetField() => throw Todo.Issue(4);
        public void SetRotation(int angle) => throw Todo.Issue(4);
    }

    public class TextWidget : Widget
    {
        internal TextWidget(Obj o) : base(o) { }
        public static TextWidget Create(SDFDoc doc, Rect pos, string fieldName) => throw Todo.Issue(4);
        public void SetText(string text) => throw Todo.Issue(4);
    }

    public class CheckBoxWidget : Widget
    {
        internal CheckBoxWidget(Obj o) : base(o) { }
        public static CheckBoxWidget Create(SDFDoc doc, Rect pos, string fieldName) => throw Todo.Issue(4);
        public void SetChecked(bool value) => throw Todo.Issue(4);
    }

    public class ComboBoxWidget : Widget
    {
        internal ComboBoxWidget(Obj o) : base(o) { }
        public static ComboBoxWidget Create(SDFDoc doc, Rect pos, Field field) => throw Todo.Issue(4);
        public void AddOptions(string[] opts) => throw Todo.Issue(4);
        public void SetSelectedOption(string value) => throw Todo.Issue(4);
    }

    public class ListBoxWidget : Widget
    {
        internal ListBoxWidget(Obj o) : base(o) { }
        public static ListBoxWidget Create(SDFDoc doc, Rect pos, Field field) => throw Todo.Issue(4);
        public void AddOptions(string[] opts) => throw Todo.Issue(4);
        public void SetSelectedOptions(string[] values) => throw Todo.Issue(4);
    }

    public class FreeText : Annot
    {
        internal FreeText(Obj o) : base(o) { }
        public static FreeText Create(SDFDoc doc, Rect pos) => throw Todo.Issue(4);
        public void SetFontSize(double fontSize) => throw Todo.Issue(4);
        public void SetTextColor(ColorPt color, int colComp) => throw Todo.Issue(4);
    }

    public class FileAttachment : Annot
    {
        internal FileAttachment(Obj o) : base(o) { }
        public static FileAttachment Create(SDFDoc doc, Rect pos, string path, string iconName) => throw Todo.Issue(4);
    }
}
