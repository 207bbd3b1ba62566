// Stand-in for the PDF SDK (written from the library's callers): reading page text and removing it.
using System;

namespace pdftron.PDF
{
    public class ElementReader : IDisposable
    {
        public void Begin(Page page) => throw Todo.Issue(4);
        public Element Next() => throw Todo.Issue(4);
        public void FormBegin() => throw Todo.Issue(4);
        public bool End() => throw Todo.Issue(4);
        public void Dispose() { }
    }

    public class TextExtractor : IDisposable
    {
        public class Word
        {
            public bool IsValid() => throw Todo.Issue(7);
            public string GetString() => throw Todo.Issue(7);
            public Rect GetBBox() => throw Todo.Issue(7);
            public Word GetNextWord() => throw Todo.Issue(7);
        }

        public class Line
        {
            public bool IsValid() => throw Todo.Issue(7);
            public Word GetFirstWord() => throw Todo.Issue(7);
            public Line GetNextLine() => throw Todo.Issue(7);
        }

        public void Begin(Page page) => throw Todo.Issue(7);
        public Line GetFirstLine() => throw Todo.Issue(7);
        public void Dispose() { }
    }

    public class ContentReplacer : IDisposable
    {
        public void AddText(Rect textRegion, string replacementText) => throw Todo.Issue(7);
        public void Process(Page page) => throw Todo.Issue(7);
        public void Dispose() { }
    }
}
