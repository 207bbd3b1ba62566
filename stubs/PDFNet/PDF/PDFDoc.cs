// Stand-in for the PDF SDK (written from the library's callers): a PDF document, its pages and save.
using System;
using System.IO;
using pdftron.SDF;

namespace pdftron.PDF
{
    public partial class PDFDoc : IDisposable
    {
        internal readonly SDFDoc sdf;

        public PDFDoc(byte[] buf, int bufSize) => sdf = new SDFDoc(buf.AsSpan(0, bufSize).ToArray());

        public PDFDoc(Stream stream)
        {
            var ms = new MemoryStream();
            stream.CopyTo(ms);
            sdf = new SDFDoc(ms.ToArray());
        }

        public static implicit operator SDFDoc(PDFDoc doc) => doc.sdf;

        public SDFDoc GetSDFDoc() => sdf;
        public bool InitSecurityHandler() => throw new NotSupportedException("issue 3: the PDF document core");
        public bool HasRepairedXRef() => sdf.repaired;
        public Obj GetRoot() => throw new NotSupportedException("issue 3: the PDF document core");
        public Obj GetTrailer() => sdf.GetTrailer();
        public Obj CreateIndirectDict() => sdf.CreateIndirectDict();
        public int GetPageCount() => throw new NotSupportedException("issue 3: the PDF document core");
        public Page GetPage(int pageNumber) => throw new NotSupportedException("issue 3: the PDF document core");
        public PageIterator GetPageIterator() => throw new NotSupportedException("issue 3: the PDF document core");

        public byte[] Save(SDFDoc.SaveOptions flags) => sdf.Save(flags);

        public void Save(Stream stream, SDFDoc.SaveOptions flags)
        {
            var bytes = Save(flags);
            stream.Write(bytes, 0, bytes.Length);
        }

        public void Close() { }
        public void Dispose() => Close();
    }
}
