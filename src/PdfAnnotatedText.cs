/*
 * A form field carrying annotation text with an integer type code and font size.
 */
namespace Ralnoria.Pal
{
    public class PdfAnnotatedText : PdfFormField
    {
        public string Text { get; set; }
        public int AnnotatedType { get; set; }

        public int FontSize { get; set; }
    }
}
