// Stand-in for the PDF SDK (written from the library's callers): file specifications, name trees and data filters.
using System;
using pdftron.SDF;

namespace pdftron.PDF
{
    public class FileSpec : IDisposable
    {
        internal readonly Obj obj;

        public FileSpec(Obj fileSpecDict) => obj = fileSpecDict;
        public static FileSpec Create(SDFDoc doc, string path, bool embed) => throw Todo.Issue(4);
        public Obj GetSDFObj() => obj;
        public bool SetDesc(string desc) => throw Todo.Issue(4);
        public string GetFilePath() => throw Todo.Issue(4);
        public Filters.Filter GetFileData() => throw Todo.Issue(4);
        public void Dispose() { }
    }

    public class NameTree : IDisposable
    {
        public static NameTree Find(SDFDoc doc, string name) => throw Todo.Issue(4);
        public bool IsValid() => throw Todo.Issue(4);
        public DictIterator GetIterator() => throw Todo.Issue(4);
        public void Dispose() { }
    }
}

namespace pdftron.Filters
{
    public class Filter : IDisposable
    {
        public void Dispose() { }
    }

    public class FilterReader : IDisposable
    {
        public FilterReader(Filter filter) => throw Todo.Issue(4);
        public int Read(byte[] buf) => throw Todo.Issue(4);
        public void Dispose() { }
    }
}
