/*
 * Fills a signature model from a signature field: the widget's corners and whether it is signed.
 */
using pdftron.PDF;

namespace Ralnoria.Pal
{
    internal class SignatureFieldParser
    {
        public void Parse(PdfFormSignature signature, Field field, Page page)
        {
            using (var widget = new Annot(field.GetSDFObj()))
            using (var rect = widget.GetRect())
            {
                signature.PositionLowerLeft = new PointX(Math.Min(rect.x1, rect.x2), Math.Min(rect.y1, rect.y2));
                signature.PositionUpperRight = new PointX(Math.Max(rect.x1, rect.x2), Math.Max(rect.y1, rect.y2));
            }

            signature.IsCompleted = field.GetValueAsBool();
        }
    }
}
