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
        public int GetIndex() => throw new NotSupportedException("issue 3: the PDF document core");
        public Rotate GetRotation() => throw new NotSupportedException("issue 3: the PDF document core");
        public Rect GetMediaBox() => throw new NotSupportedException("issue 3: the PDF document core");
        public Rect GetCropBox() => throw new NotSupportedException("issue 3: the PDF document core");
        public double GetPageWidth() => throw new NotSupportedException("issue 3: the PDF document core");
        public double GetPageHeight() => throw new NotSupportedException("issue 3: the PDF document core");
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
