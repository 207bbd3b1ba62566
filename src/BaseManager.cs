/*
 * Wraps one PDFDoc, either loaded from bytes with its security handler initialised or taken as an
 * already open document, and turns it back into bytes or a file. Save and SaveToFile both close
 * the document, so nothing may use it afterwards. Dispose saves and closes only when none of them
 * nor Close ran.
 */
using pdftron.PDF;
using pdftron.SDF;
using System;
using System.IO;

namespace Ralnoria.Pal
{
    /// <summary>
    /// A base class to be used by other PDF managers that require access to the document
    /// </summary>
    public class BaseManager: IDisposable
    {
        protected byte[] content;
        protected PDFDoc document;
        private MemoryStream ms = null;
        private bool didClose = false;

        public BaseManager(byte[] fileContent)
        {
            this.content = fileContent;

            init();
        }

        public BaseManager(PDFDoc document)
        {
            this.document = document;
        }

        public PDFDoc PdfDocument
        {
            get{ return document; }
        }
        /// <summary>
        /// Clean up PDFTron and save the changes
        /// </summary>
        public byte[] Save()
        {
            ms = new MemoryStream();
            ms.Position = 0;

            // A document whose cross-reference table was repaired on load gets a full
            // compatibility save; any other document has its changes appended incrementally.
            document.Save(ms, document.HasRepairedXRef() ? SDFDoc.SaveOptions.e_compatibility : SDFDoc.SaveOptions.e_incremental);
            document.Close();
            didClose = true;

            return ms.ToArray();
        }

        /// <summary>
        /// Clean up PDFTron and save the changes directly to shared file
        /// </summary>
        public void SaveToFile(string path)
        {
            ms = new MemoryStream();
            ms.Position = 0;

            // Always incremental, with no repaired-table check, and the bytes overwrite any file
            // already at path.
            document.Save(ms, SDFDoc.SaveOptions.e_incremental);
            document.Close();
            didClose = true;

            File.WriteAllBytes(path, ms.ToArray());

        }

        private void init()
        {
            // Only the byte constructor calls this; a document passed in directly is used as
            // given.
            document = new PDFDoc(content, content.Length);
            document.InitSecurityHandler();
        }

        public void Dispose()
        {
            if(!didClose)
            {
                ms = new MemoryStream();
                ms.Position = 0;

                document.Save(ms, SDFDoc.SaveOptions.e_incremental);
                document.Close();

                GC.Collect();
            }
        }

        public void Close() 
        {
            document.Close();
            document.Dispose();
            didClose = true;

            GC.Collect();
        }

    }
}
