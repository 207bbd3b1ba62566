/*
 * Double-precision rectangle: a corner point and a size, as drawn elements report their area.
 */
namespace Ralnoria.Pal.Precomputed;

[Serializable]
public struct RectangleD
{
    public RectangleD(double x, double y, double width, double height)
    {
        X = x;
        Y = y;
        Width = width;
        Height = height;
    }

    public RectangleD(PointD location, SizeD size) : this(location.X, location.Y, size.Width, size.Height)
    {
    }

    public double X { get; set; }
    public double Y { get; set; }
    public double Width { get; set; }
    public double Height { get; set; }
}
