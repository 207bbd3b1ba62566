/*
 * Places a new signature field: a page rectangle, a page index and a field id.
 */
using pdftron.PDF;

namespace Ralnoria.Pal
{
    public class NewSignaturePosition
    {
        public Rect SignaturePosition { get; set; }
        public int PageIndex { get; set; }
        public string NewSignatureFieldId { get; set; }
    }
}
