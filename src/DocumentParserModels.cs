/*
 * Holds the flags passed into DocumentParser.GetFormFields and the result it returns.
 */
using System.Collections.Generic;
using pdftron.Common;
using pdftron.PDF;
using pdftron.SDF;

namespace Ralnoria.Pal
{
    public class DocumentParserResult
    {
        public List<PdfFormField> Fields { get; set; }
        public int NumberOfPages { get; set; }
        
        public int ReadOnlyFieldsCount { get; set; }
        
        public bool CanDocumentBeProcessed { get; set; }
        
        public string ReasonForProcessingDocumentNotAllowed { get; set; }
        
        public bool IsDocumentAlreadySigned { get; set; }

        public List<AdvancedTag> Tags { get; set; }
        /// <summary>
        /// Empty when nothing was rewritten; otherwise, the saved bytes after tag handling.
        /// </summary>
        public byte[] ModifiedDocument { get; set; }
    }



    public class DocumentParsionOptions
    {
        public bool ParseTags { get; set; }
        
        public bool DeleteTagText { get; set; }
        
    }
}
