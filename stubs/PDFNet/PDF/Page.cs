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
        public bool IsValid() => obj != null;
        public int GetIndex() => doc.Pages().IndexOf(obj) + 1;

        public Rotate GetRotation()
        {
            var r = FindInherited("Rotate");
            var degrees = r != null && r.IsNumber() ? (int)r.GetNumber() : 0;
            return (Rotate)((degrees % 360 + 360) % 360 / 90);
        }

        public Rect GetMediaBox() => ToRect(FindInherited("MediaBox")) ?? new Rect(0, 0, 612, 792);
        public Rect GetCropBox() => ToRect(FindInherited("CropBox")) ?? GetMediaBox();

        // The crop box's size as the page is shown: width and height swap for a quarter turn.
        public double GetPageWidth() => GetRotation() is Rotate.e_90 or Rotate.e_270 ? GetCropBox().Height() : GetCropBox().Width();
        public double GetPageHeight() => GetRotation() is Rotate.e_90 or Rotate.e_270 ? GetCropBox().Width() : GetCropBox().Height();

        // A page attribute, from the page or the nearest /Pages node above it (Resources, MediaBox, CropBox, Rotate).
        internal Obj FindInherited(string key)
        {
            var depth = 0;
            for (var o = obj; o != null && depth++ < 64; o = o.FindObj("Parent"))
                if (o.FindObj(key) is Obj v) return v;
            return null;
        }

        // A rectangle array [x1 y1 x2 y2] as a normalised Rect, or null when it is not one.
        internal static Rect ToRect(Obj a)
        {
            if (a == null || !a.IsArray() || a.Size() < 4) return null;
            var r = new Rect(a.GetAt(0)?.GetNumber() ?? 0, a.GetAt(1)?.GetNumber() ?? 0, a.GetAt(2)?.GetNumber() ?? 0, a.GetAt(3)?.GetNumber() ?? 0);
            r.Normalize();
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
