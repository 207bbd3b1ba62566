// Stand-in for the PDF SDK (written from the library's callers): stamping images on pages and rendering pages to image files.
using System;
using pdftron.SDF;

namespace pdftron.PDF
{
    public class PageSet : IDisposable
    {
        internal readonly int first, last;
        public PageSet(int rangeStart, int rangeEnd) { first = rangeStart; last = rangeEnd; }
        public void Dispose() { }
    }

    public class Stamper : IDisposable
    {
        public enum SizeType { e_relative_scale = 1, e_absolute_size, e_font_size }
        public enum HorizontalAlignment { e_horizontal_left = -1, e_horizontal_center = 0, e_horizontal_right = 1 }
        public enum VerticalAlignment { e_vertical_bottom = -1, e_vertical_center = 0, e_vertical_top = 1 }

        public Stamper(SizeType sizeType, double a, double b) => throw Todo.Issue(8);
        public void SetAlignment(HorizontalAlignment horizontal, VerticalAlignment vertical) => throw Todo.Issue(8);
        public void SetPosition(double horizontalDistance, double verticalDistance, bool usePercentage) => throw Todo.Issue(8);
        public void SetOpacity(double opacity) => throw Todo.Issue(8);
        public void SetAsBackground(bool background) => throw Todo.Issue(8);
        public void ShowsOnPrint(bool onPrint) => throw Todo.Issue(8);
        public void ShowsOnScreen(bool onScreen) => throw Todo.Issue(8);
        public void StampImage(PDFDoc doc, Image img, PageSet pages) => throw Todo.Issue(8);
        public void Dispose() { }
    }

    public class PDFDraw : IDisposable
    {
        public void SetDPI(double dpi) => throw Todo.Issue(8);
        public void Export(Page page, string filename, string format, Obj encoderParams) => throw Todo.Issue(8);
        public void Dispose() { }
    }
}
