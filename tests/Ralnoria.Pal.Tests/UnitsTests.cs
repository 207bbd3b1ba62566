/*
 * Checks unit conversions between points, inches, millimetres and pixels, the arithmetic and
 * equality of the size and point types, and how rotated pages map rectangles, points and matrices
 * between view and page space. The rotation cases share a four-page document built from raw PDF
 * objects, one page per right-angle rotation. The last test checks that the license helper leaves
 * the library initialized.
 */
using System.Drawing;
using pdftron.Common;
using pdftron.PDF;
using Ralnoria.Pal.Precomputed;
using Xunit;

namespace Ralnoria.Pal.Tests;

public class UnitsTests
{
    /// <summary>
    /// PDF units are points at 72 per inch, so 2 inches give 144 and 25.4 mm, one inch, gives 72,
    /// compared to 9 decimals.
    /// </summary>
    [Theory]
    [InlineData(72, MetricUnits.Points, 72)]
    [InlineData(2, MetricUnits.Inches, 144)]
    [InlineData(25.4, MetricUnits.Millimeters, 72)]
    public void Conversions_ToPdfUnits(double value, MetricUnits unit, double expected) =>
        Assert.Equal(expected, new Conversions().ToPdfUnits(value, unit), 9);

    [Fact]
    public void Conversions_PointsAndPixels()
    {
        var conversions = new Conversions();
        Assert.Equal(96, conversions.GetDpi(96, 72));
        // Points scale by dpi / 72: 144 × 100 / 72 = 200 and 72 × 100 / 72 = 100.
        Assert.Equal(new SizeX(200, 100), conversions.PointsToPixels(new SizeX(144, 72), 100));
        Assert.Equal(new PointX(100, 50), conversions.PointsToPixels(new PointX(72, 36), 100));
        // At 144 dpi every coordinate doubles, and the next line halves them back.
        Assert.Equal(new RectangleF(20, 40, 60, 80), conversions.PointsToPixels(new RectangleF(10, 20, 30, 40), 144f));
        Assert.Equal(new RectangleF(10, 20, 30, 40), conversions.PixelsToPoints(new RectangleF(20, 40, 60, 80), 144f));
        Assert.Equal(25.4, conversions.InchToMm(conversions.PdfUnitToInch(72)), 9);
        // Pixels are rejected by ToPdfUnits with ArgumentException.
        Assert.Throws<ArgumentException>(() => conversions.ToPdfUnits(1, MetricUnits.Pixels));
    }

    [Fact]
    public void SizesAndPoints_AddSubtractCompareAndConvert()
    {
        Assert.Equal(new SizeX(4, 6), new SizeX(3, 4) + new SizeX(1, 2));
        Assert.Equal(new SizeD(-2, -3), new SizeD(1, 1) - new SizeD(3, 4));
        Assert.Equal(new PointX(1, 2), (PointX)new SizeX(1, 2));
        Assert.Equal(new PointD(1, 2), new SizeD(1, 2).ToPointD());
        Assert.Equal(new PointD(4.5, 6), new PointD(1.5, 2) + new Size(3, 4));
        Assert.Equal(new PointD(3, -2), new PointD(5, 5) - new SizeF(2, 7));
        // Equal components do not make a size equal to a point.
        Assert.False(new SizeX(1, 2).Equals(new PointX(1, 2)));
        Assert.True(new SizeD(1, 2) != new SizeD(2, 1));
    }

    // A rectangle in the rotated view of a 600 x 800 crop box at (20, 30) maps to page space.
    [Theory]
    [InlineData(0, 120, 230, 170, 290)]
    [InlineData(90, 360, 130, 420, 180)]
    [InlineData(180, 470, 570, 520, 630)]
    [InlineData(270, 220, 680, 280, 730)]
    public void RotationMaps_MapViewToPage(int rotation, double x1, double y1, double x2, double y2)
    {
        using var document = RotatedPages();
        // Angles 0, 90, 180 and 270 select pages 1 to 4, in the order RotatedPages builds them.
        var page = document.GetPage(rotation / 90 + 1);
        var utilities = new ParsingUtilities();
        var rect = utilities.GetRotationRect(page, new Rect(100, 200, 150, 260));
        // At 0 degrees the rectangle only shifts by the crop origin: 100 + 20 = 120 and 200 + 30 =
        // 230.
        Assert.Equal((x1, y1, x2, y2), (rect.x1, rect.y1, rect.x2, rect.y2));
        var back = utilities.GetUnrotatedRect(page, rect);
        // Mapping back restores the input, and rect.x1 is checked again to show the reverse call
        // left rect as mapped.
        Assert.Equal((100d, 200d, 150d, 260d, x1), (back.x1, back.y1, back.x2, back.y2, rect.x1));
        // The mapped point is one corner of the mapped rectangle, which corner depending on the
        // angle.
        var corner = PdfUtilities.GetRotationPoint(page, new PointD(100, 200));
        Assert.Contains(corner.x, new[] { x1, x2 });
        Assert.Contains(corner.y, new[] { y1, y2 });
        // The turn reads upright on the turned page and keeps the matrix's place.
        var matrix = new Matrix2D(1, 0, 0, 1, 5, 7);
        PdfUtilities.UpdateRotationMatrix(page, ref matrix);
        // For 90 degrees a = cos 90 = 0 and b = sin 90 = 1, while the translation 5, 7 stays.
        Assert.Equal(Math.Cos(rotation * Math.PI / 180), matrix.m_a, 6);
        Assert.Equal(Math.Sin(rotation * Math.PI / 180), matrix.m_b, 6);
        Assert.Equal((5d, 7d), (matrix.m_h, matrix.m_v));
    }

    [Fact]
    public void LicenseInitialization_StartsTheLibrary()
    {
        LicenseInitialization.Initialize();
        Assert.True(pdftron.PDFNet.Initialized);
    }

    // Four pages rotated 0, 90, 180 and 270 degrees, inheriting a crop box from their parent.
    private static PDFDoc RotatedPages()
    {
        // Object numbers follow array order, as the references assume: catalog 1, page tree 2,
        // pages 3 to 6. Only the parent holds MediaBox and CropBox.
        var bytes = TestPdfs.FromObjects(new[] { "<</Type/Catalog/Pages 2 0 R>>", "<</Type/Pages/Kids[3 0 R 4 0 R 5 0 R 6 0 R]/Count 4/MediaBox[0 0 700 900]/CropBox[20 30 620 830]>>" }
            .Concat(new[] { 0, 90, 180, 270 }.Select(r => $"<</Type/Page/Parent 2 0 R/Rotate {r}>>")).ToArray());
        return new PDFDoc(bytes, bytes.Length);
    }
}
