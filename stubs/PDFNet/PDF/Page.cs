// Stand-in for the PDF SDK (written from the library's callers): a page and the page iterator.
using System;
using pdftron.SDF;

namespace pdftron.PDF
{
    public partial class Page : IDisposable
    {
        public enum Rotate { e_0, e_90, e_180, e_270 }

        internal readonly Obj obj;
        internal readonly PDFDoc doc;

        internal Page(Obj pageObj, PDFDoc document) { obj = pageObj; doc = document; }

        public Obj GetSDFObj() => obj;
        public int GetIndex() => doc.Pages().IndexOf(obj) + 1;

        public Rotate GetRotation()
        {
            var r = obj.FindInherited("Rotate");
            var degrees = r != null && r.IsNumber() ? (int)r.GetNumber() : 0;
            return (Rotate)((degrees % 360 + 360) % 360 / 90);
        }

        public Rect GetMediaBox() => ToRect(obj.FindInherited("MediaBox")) ?? new Rect(0, 0, 612, 792);
        public Rect GetCropBox() => ToRect(obj.FindInherited("CropBox")) ?? GetMediaBox();

        // The crop box's size as the page is shown: width and height swap for a quarter turn.
        public double GetPageWidth() => GetRotation() is Rotate.e_90 or Rotate.e_270 ? GetCropBox().Height() : GetCropBox().Width();
        public double GetPageHeight() => GetRotation() is Rotate.e_90 or Rotate.e_270 ? GetCropBox().Width() : GetCropBox().Height();

        // A rectangle array [x1 y1 x2 y2] as a Rect (normalised unless asked not to), or null when it is not one.
        internal static Rect ToRect(Obj a, bool normalize = true)
        {
            if (a == null || !a.IsArray() || a.Size() < 4) return null;
            var r = new Rect(a.GetAt(0)?.GetNumber() ?? 0, a.GetAt(1)?.GetNumber() ?? 0, a.GetAt(2)?.GetNumber() ?? 0, a.GetAt(3)?.GetNumber() ?? 0);
            if (normalize) r.Normalize();
            return r;
        }
        public void Dispose() { }
    }

    public class PageIterator : IDisposable
    {
        private readonly PDFDoc doc;
        private int pageNumber = 1;

        internal PageIterator(PDFDoc document) => doc = document;

        public bool HasNext() => pageNumber <= doc.GetPageCount();
        public Page Current() => doc.GetPage(pageNumber);
        public int GetPageNumber() => pageNumber;
        public void Next() => pageNumber++;
        public void Dispose() { }
    }
}
