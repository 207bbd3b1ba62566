// Stand-in for the PDF SDK (written from the library's callers): library start, geometry and colour values.
using System;

namespace pdftron
{
    public class PDFNet
    {
        public static bool Initialized { get; private set; }

        // The stand-in checks no key.
        public static void Initialize(string licenseKey) => Initialized = true;
    }
}

namespace pdftron.Common
{
    public class PDFNetException : Exception
    {
        public PDFNetException(string message) : base(message) { }
        public PDFNetException(string message, Exception inner) : base(message, inner) { }
    }

    public class Matrix2D : IDisposable
    {
        public double m_a, m_b, m_c, m_d, m_h, m_v;

        public Matrix2D() : this(1, 0, 0, 1, 0, 0) { }
        public Matrix2D(double a, double b, double c, double d, double h, double v) { m_a = a; m_b = b; m_c = c; m_d = d; m_h = h; m_v = v; }

        // A positive angle (radians) turns clockwise.
        public static Matrix2D RotationMatrix(double angle) => new Matrix2D(Math.Cos(angle), -Math.Sin(angle), Math.Sin(angle), Math.Cos(angle), 0, 0);

        // Pre-multiplies a translation, as in the PDF operator order: the translation applies first.
        public void Translate(double h, double v) { m_h += m_a * h + m_c * v; m_v += m_b * h + m_d * v; }

        // The bounds of the rectangle (ax, ay)-(bx, by) once the matrix maps its four corners.
        internal (double x1, double y1, double x2, double y2) Bounds(double ax, double ay, double bx, double by)
        {
            var (x1, y1, x2, y2) = (double.PositiveInfinity, double.PositiveInfinity, double.NegativeInfinity, double.NegativeInfinity);
            foreach (var (x, y) in new[] { (ax, ay), (ax, by), (bx, ay), (bx, by) })
            {
                double px = m_a * x + m_c * y + m_h, py = m_b * x + m_d * y + m_v;
                (x1, y1, x2, y2) = (Math.Min(x1, px), Math.Min(y1, py), Math.Max(x2, px), Math.Max(y2, py));
            }
            return (x1, y1, x2, y2);
        }

        // l * r applies r first, then l: matrix *= m turns by m before matrix moves it into place.
        public static Matrix2D operator *(Matrix2D l, Matrix2D r) => new Matrix2D(
            r.m_a * l.m_a + r.m_b * l.m_c, r.m_a * l.m_b + r.m_b * l.m_d,
            r.m_c * l.m_a + r.m_d * l.m_c, r.m_c * l.m_b + r.m_d * l.m_d,
            r.m_h * l.m_a + r.m_v * l.m_c + l.m_h, r.m_h * l.m_b + r.m_v * l.m_d + l.m_v);

        public void Dispose() { }
    }
}

namespace pdftron.PDF
{
    public class Point
    {
        public double x, y;
        public Point() { }
        public Point(double px, double py) { x = px; y = py; }
    }

    public class Rect : IDisposable
    {
        public double x1, y1, x2, y2;
        public Rect() { }
        public Rect(double px1, double py1, double px2, double py2) { x1 = px1; y1 = py1; x2 = px2; y2 = py2; }

        public double Width() => Math.Abs(x2 - x1);
        public double Height() => Math.Abs(y2 - y1);

        public void Normalize()
        {
            if (x1 > x2) (x1, x2) = (x2, x1);
            if (y1 > y2) (y1, y2) = (y2, y1);
        }

        public void Dispose() { }
    }

    public class ColorPt : IDisposable
    {
        private readonly double[] c = new double[4];
        public ColorPt() { }
        public ColorPt(double x, double y, double z) { c[0] = x; c[1] = y; c[2] = z; }
        public ColorPt(double x, double y, double z, double w) : this(x, y, z) { c[3] = w; }

        public double Get(int colorantIndex) => c[colorantIndex];
        internal void Set(int colorantIndex, double colorantValue) => c[colorantIndex] = colorantValue;
        public void Dispose() { }
    }
}
