/*
 * Draws an element as a solid, RGB-filled rectangle on a PDF page at its set position and size.
 * The sizing pass reports that same rectangle unchanged, and writing the calculated elements just
 * draws it, so both passes work on one box.
 */
using pdftron.PDF;
using Ralnoria.Pal.Precomputed;

namespace Ralnoria.Pal
{
    public class LineElement : BaseElement
    {
        #region Constructors

        public LineElement(double width, double height, double x, double y) : base(width, height, x, y)
        {
        }

        public LineElement(SizeD size, PointD position) : base(size, position)
        {
        }

        #endregion Constructors
     
        public override RectangleD DrawToPage(PDFDoc doc, Page page, ElementWriter elementWriter, ElementBuilder elementBuilder)
        {
            elementWriter.Begin(page);
            // Position is the rectangle's corner in page units, and the width and height come
            // straight from Size with no layout or measuring.
            var element = elementBuilder.CreateRect(Position.X, Position.Y, Size.Width, Size.Height);
            element.SetPathFill(true);
            var colorSpace = pdftron.PDF.ColorSpace.CreateDeviceRGB();
            var gState = element.GetGState();
            gState.SetFillColorSpace(colorSpace);
            // Color channels run 0 to 255 and PDF RGB runs 0 to 1, so 255 becomes 1.0 and 128
            // becomes about 0.502.
            var colorPt = new pdftron.PDF.ColorPt(Color.R / 255d, Color.G / 255d, Color.B / 255d);
            gState.SetFillColor(colorPt);
            elementWriter.WriteElement(element);
            elementWriter.End();

            return new RectangleD(Position.X, Position.Y, Size.Width, Size.Height);
        }
        
        public override void WriteCalculatedElements(PDFDoc doc, Page page, ElementWriter elementWriter, ElementBuilder elementBuilder)
        {
            DrawToPage(doc, page, elementWriter, elementBuilder);
        }

        public override RectangleD CalculateElementSize(PDFDoc doc, Page page, ElementWriter elementWriter, ElementBuilder elementBuilder)
        {
            // A line has no content to measure, so its calculated size is just its set size.
            CalculatedSize = new SizeD(Size.Width, Size.Height);
                
            return new RectangleD(Position.X, Position.Y, Size.Width, Size.Height);
        }
    }
}
