// Stand-in for the PDF SDK (written from the library's callers): file specifications, name trees and data filters.
using System;
using pdftron.SDF;

namespace pdftron.PDF
{
    public class FileSpec : IDisposable
    {
        internal readonly Obj obj;

        public FileSpec(Obj fileSpecDict) => obj = fileSpecDict;

        public static FileSpec Create(SDFDoc doc, string path, bool embed)
        {
            var fs = doc.CreateIndirectDict();
            var name = System.IO.Path.GetFileName(path);
            fs.PutName("Type", "Filespec");
            fs.PutText("F", name);
            fs.PutText("UF", name);
            if (embed)
            {
                var data = System.IO.File.ReadAllBytes(path);
                var ef = doc.CreateIndirectStream(data);
                ef.PutName("Type", "EmbeddedFile");
                ef.PutDict("Params").PutNumber("Size", data.Length);
                fs.PutDict("EF").Put("F", ef);
            }
            return new FileSpec(fs);
        }

        public Obj GetSDFObj() => obj;
        public bool SetDesc(string desc) { obj.PutText("Desc", desc); return true; }
        public string GetFilePath() => (obj.FindObj("UF") ?? obj.FindObj("F"))?.GetAsPDFText() ?? string.Empty;

        public Filters.Filter GetFileData()
        {
            var ef = obj.FindObj("EF");
            var s = ef?.FindObj("F") ?? ef?.FindObj("UF");
            return s == null ? null : new Filters.Filter(s.GetDecodedData());
        }

        /// <summary>
        /// Dispose does nothing in this stub, as in every class of this file; PDFNet's Dispose
        /// frees the native object behind the wrapper.
        /// </summary>
        public void Dispose() { }
    }

    public class NameTree : IDisposable
    {
        private readonly Obj root;

        private NameTree(Obj tree) => root = tree;

        public static NameTree Find(SDFDoc doc, string name) => new NameTree(doc.Root()?.FindObj("Names")?.FindObj(name));
        public bool IsValid() => root != null && root.IsDict();

        // Iterates the key/value pairs of every leaf, in key order.
        public DictIterator GetIterator()
        {
            var pairs = new ObjSet().CreateDict();
            void Walk(Obj node)
            {
                var names = node?.FindObj("Names");
                for (var i = 0; names != null && i + 1 < names.Size(); i += 2) pairs.dict[names.GetAt(i).GetAsPDFText()] = names.GetAt(i + 1);
                var kids = node?.FindObj("Kids");
                for (var i = 0; kids != null && i < kids.Size(); i++) Walk(kids.GetAt(i));
            }
            Walk(root);
            return pairs.GetDictIterator();
        }

        public void Dispose() { }
    }
}

namespace pdftron.Filters
{
    public class Filter : IDisposable
    {
        internal readonly byte[] data;

        internal Filter(byte[] bytes) => data = bytes;
        public void Dispose() { }
    }

    public class FilterReader : IDisposable
    {
        private readonly Filter filter;
        private int position;

        public FilterReader(Filter filter) => this.filter = filter;

        public int Read(byte[] buf)
        {
            var n = Math.Min(buf.Length, filter.data.Length - position);
            Array.Copy(filter.data, position, buf, 0, n);
            position += n;
            return n;
        }

        public void Dispose() { }
    }
}
