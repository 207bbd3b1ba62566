/*
 * A completable form field that also carries a display label.
 */
namespace Ralnoria.Pal
{
    public class PdfFormAttachment : PdfFormCompletable
    {
        public string Label { get; set; }
    }
}
