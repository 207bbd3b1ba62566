// Stand-in for the PDF SDK (written from the library's callers): the object table of a PDF file, its loading and saving.
using System;
using System.Collections.Generic;
using System.IO;

namespace pdftron.SDF
{
    public partial class SDFDoc : IDisposable
    {
        public enum SaveOptions { e_incremental = 1, e_remove_unused = 2, e_compatibility = 32, e_linearized = 64 }

        internal readonly Dictionary<int, Obj> objects = new Dictionary<int, Obj>();
        internal Obj trailer;
        internal byte[] original;
        internal bool repaired;

        internal SDFDoc() { }

        // Parses a file (issue 3).
        internal SDFDoc(byte[] data) => throw new NotSupportedException("issue 3: the PDF document core");

        internal Obj GetObj(int num) => throw new NotSupportedException("issue 3: the PDF document core");

        internal Obj AddIndirect(Obj o) => throw new NotSupportedException("issue 3: the PDF document core");

        public Obj GetTrailer() => trailer;

        public Obj CreateIndirectDict() => AddIndirect(new Obj(Obj.ObjType.e_dict));

        // Saves the document (issue 3).
        internal byte[] Save(SaveOptions flags) => throw new NotSupportedException("issue 3: the PDF document core");

        public void Dispose() { }
    }
}
