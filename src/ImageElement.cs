/*
 * Draws one bitmap onto a PDF page at a fixed position and size. The constructor rejects a null
 * bitmap and a crop factor of zero or less. The element keeps the bitmap until its finalizer
 * disposes it, so the caller must keep the bitmap alive while the element may still draw.
 */
using System;
using System.Drawing;
using pdftron.PDF;
using pdftron.SDF;
using Ralnoria.Context;
using Ralnoria.Pal.Precomputed;

namespace Ralnoria.Pal;

public class ImageElement : BaseElement
{
    private readonly Bitmap m_bitmap;
    private          int    m_leading = 2;

    public ImageElement(Bitmap bitmap, double width, double height, double x, double y, double cropFactor) : base(
        new SizeD(width, height), new PointD(x, y))
    {
        if (bitmap == null)
        {
            throw new ArgumentNullException("Image to be added is null");
        }

        m_bitmap = bitmap;

        if (cropFactor <= 0)
        {
            throw new ArgumentException("Value of crop factor cannot be zero or negative!");
        }

        CropFactor = cropFactor;
    }

    public int    Leading    { get => m_leading;                  set => m_leading = value; }
    public double CropFactor { get; private set; }

    ~ImageElement()
    {
        m_bitmap?.Dispose();
    }

    public override RectangleD DrawToPage(PDFDoc doc, Page page, ElementWriter elementWriter,
        ElementBuilder elementBuilder)
    {
        // Position marks the top-left corner while PDF y grows upward, so the image's lower edge
        // is Position.Y - Size.Height. At (50, 700) with a height of 40, the image spans y 660 to
        // 700. The returned rectangle keeps the top-left form.
        elementWriter.Begin(page);
        using (var image =
               pdftron.PDF.Image.Create(doc.GetSDFDoc(), new ImageUtilities().ToByteArray(m_bitmap)))
        {
            var imgElement = elementBuilder.CreateImage(image,
                Position.X,
                Position.Y - Size.Height,
                Size.Width,
                Size.Height
            );
            
            elementWriter.WritePlacedElement(imgElement);
            elementWriter.End();
            
            return new RectangleD(Position.X, Position.Y, Size.Width, Size.Height);
        }
    }

    public override void WriteCalculatedElements(PDFDoc doc, Page page, ElementWriter elementWriter,
        ElementBuilder elementBuilder)
    {
        DrawToPage(doc, page, elementWriter, elementBuilder);
    }

    /// <summary>
    /// No layout work is needed here; the calculated size is simply the given size.
    /// </summary>
    public override RectangleD CalculateElementSize(PDFDoc doc, Page page, ElementWriter elementWriter,
        ElementBuilder elementBuilder)
    {
        CalculatedSize = new SizeD(Size.Width, Size.Height);
        return new RectangleD(Position.X, Position.Y, Size.Width, Size.Height);
    }
}
