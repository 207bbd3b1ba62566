/*
 * Abstract base for elements placed on a PDF page. It holds a requested size, a position, a colour
 * that defaults to black and a maximum line width. Subclasses implement drawing, size calculation
 * and writing of calculated elements, each against a page with a shared PDFNet ElementWriter and
 * ElementBuilder. CalculatedSize is public for callers to set and read.
 */
using pdftron.PDF;
using Ralnoria.Pal.Precomputed;
using System.Drawing;
using pdftron.SDF;

namespace Ralnoria.Pal
{
    /// <summary>
    /// Base class for any element created on a page
    /// </summary>
    public abstract class BaseElement
    {
        /// <summary>
        /// Constructor where the size and position as floating point values
        /// </summary>
        /// <param name="width">the requested width</param>
        /// <param name="height">the requested height</param>
        /// <param name="x">the x position on the page</param>
        /// <param name="y">the y position on the page</param>
        protected BaseElement(double width, double height, double x, double y)
            :this(new SizeD(width, height), new PointD(x, y))
        {
        }

        /// <summary>
        /// Constructor where the size and position as custom point values 
        /// </summary>
        /// <param name="size">the requested size</param>
        /// <param name="position">the requested position</param>
        protected BaseElement(SizeD size, PointD position)
        {
            Size = size;
            // MaxLineWidth starts equal to the requested width; a size of 200 by 50 gives 200.
            MaxLineWidth = Size.Width;
            Position = position;
            Color = Color.Black;
        }

        /// <summary>
        /// Sets only the line width limit. Size and Position keep their defaults, and Color is
        /// black from its initialiser.
        /// </summary>
        protected BaseElement(double maxLineWidth)
        {
            MaxLineWidth = maxLineWidth;
        }

        protected SizeD Size { get; set; }

        public SizeD CalculatedSize { get; set; }

        public PointD Position { get; set; }

        public Color Color { get; set; } = Color.Black;

        public double MaxLineWidth { get; set; }

        public abstract RectangleD DrawToPage(PDFDoc doc, Page page, ElementWriter elementWriter, ElementBuilder elementBuilder);

        public abstract RectangleD CalculateElementSize(PDFDoc doc, Page page, ElementWriter elementWriter, ElementBuilder elementBuilder);

        public abstract void WriteCalculatedElements(PDFDoc doc, Page page, ElementWriter elementWriter, ElementBuilder elementBuilder);
    }
}
