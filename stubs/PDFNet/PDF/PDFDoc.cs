// Stand-in for the PDF SDK (written from the library's callers): a PDF document, its pages and save.
using System;
using System.Collections.Generic;
using System.IO;
using pdftron.Common;
using pdftron.SDF;

namespace pdftron.PDF
{
    public partial class PDFDoc : IDisposable
    {
        internal readonly SDFDoc sdf;

        public PDFDoc(byte[] buf, int bufSize) => sdf = new SDFDoc(buf.AsSpan(0, bufSize).ToArray());

        // The stream is the whole file, read from its start whatever its position (callers open one stream twice).
        public PDFDoc(Stream stream)
        {
            if (stream.CanSeek) stream.Position = 0;
            var ms = new MemoryStream();
            stream.CopyTo(ms);
            sdf = new SDFDoc(ms.ToArray());
        }

        public static implicit operator SDFDoc(PDFDoc doc) => doc.sdf;

        public SDFDoc GetSDFDoc() => sdf;

        // The stand-in does not decrypt.
        public bool InitSecurityHandler() => sdf.trailer.FindObj("Encrypt") == null ? true : throw new PDFNetException("encrypted documents are not supported by the stand-in");

        public bool HasRepairedXRef() => sdf.repaired;
        public Obj GetRoot() => sdf.Root();
        public Obj CreateIndirectDict() => sdf.CreateIndirectDict();
        public Obj CreateIndirectStream(byte[] data) => sdf.CreateIndirectStream(data);
        public int GetPageCount() => Pages().Count;

        public Page GetPage(int pageNumber)
        {
            var pages = Pages();
            return pageNumber >= 1 && pageNumber <= pages.Count ? new Page(pages[pageNumber - 1], this) : null;
        }

        public PageIterator GetPageIterator() => new PageIterator(this);

        // The page dictionaries (leaves of the /Pages tree) in document order.
        internal List<Obj> Pages()
        {
            var list = new List<Obj>();
            var seen = new HashSet<Obj>(ReferenceEqualityComparer.Instance);
            void Walk(Obj node)
            {
                if (node == null || !node.IsDict() || !seen.Add(node)) return;
                var kids = node.FindObj("Kids");
                if (node.FindObj("Type")?.GetName() == "Pages" || kids != null && node.FindObj("Type")?.GetName() != "Page")
                    for (var i = 0; kids != null && i < kids.Size(); i++) Walk(kids.GetAt(i));
                else list.Add(node);
            }
            Walk(GetRoot()?.FindObj("Pages"));
            return list;
        }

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
