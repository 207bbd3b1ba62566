using System;
using System.Drawing;

namespace Ralnoria.Pal
{
    public class Conversions
    {
        public Conversions()
        {
        }

        public double GetDpi(double pixel, double points)
        {
            double result = (pixel * 72) / points;

            return result;
        }

        public double PixelsToPoints(double pixel, double dpi)
        {
            double result = (pixel * 72) / dpi;

            return result;
        }

        public double PointsToPixels(double pdfUnits, double dpi)
        {
            double result = (pdfUnits * dpi) / 72;

            return result;
        }

        public SizeX PointsToPixels(SizeX size, double dpi)
        {
            SizeX result = new SizeX(this.PointsToPixels(size.Width, dpi), this.PointsToPixels(size.Height, dpi));

            return result;
        }

        public PointX PointsToPixels(PointX point, double dpi)
        {
            PointX result = new PointX(this.PointsToPixels(point.X, dpi), this.PointsToPixels(point.Y, dpi));

            return result;
        }

        public float PixelsToPoints(float pixel, float dpi)
        {
            float result = (pixel * 72) / dpi;

            return result;
        }

        public float PointsToPixels(float pdfUnits, float dpi)
        {
            float result = (pdfUnits * dpi) / 72;

            return result;
        }

        public SizeF PointsToPixels(SizeF sizeF, float dpi)
        {
            SizeF result = new SizeF(this.PointsToPixels(sizeF.Width, dpi), this.PointsToPixels(sizeF.Height, dpi));

            return result;
        }

        public PointF PointsToPixels(PointF pointF, float dpi)
        {
            PointF result = new PointF(this.PointsToPixels(pointF.X, dpi), this.PointsToPixels(pointF.Y, dpi));

            return result;
        }

        public RectangleF PointsToPixels(RectangleF rectangleF, float dpi)
        {
            RectangleF result = new RectangleF(
                this.PointsToPixels(rectangleF.X, dpi),
                this.PointsToPixels(rectangleF.Y, dpi),
                this.PointsToPixels(rectangleF.Width, dpi),
                this.PointsToPixels(rectangleF.Height, dpi));

            return result;
        }

        public RectangleF PixelsToPoints(RectangleF rectangleF, float dpi)
        {
            RectangleF result = new RectangleF(
                this.PixelsToPoints(rectangleF.X, dpi),
                this.PixelsToPoints(rectangleF.Y, dpi),
                this.PixelsToPoints(rectangleF.Width, dpi),
                this.PixelsToPoints(rectangleF.Height, dpi));

            return result;
        }

        /// <summary>
        /// 1 inch = 72 points, conversion using int or double converted to double
        /// </summary>
        /// <param name="inch">the inch to be converted</param>
        /// <returns>PdfUnits</returns>
        public double InchToPdfUnit(double inch)
        {
            double pdfUnit = inch * 72;

            return pdfUnit;
        }

        /// <summary>
        /// 1 inch = 72 points, conversion using int or double converted to double
        /// </summary>
        /// <param name="pdfUnit">the pdfUit to be converted</param>
        /// <returns>InchUnit</returns>
        public double PdfUnitToInch(double pdfUnit)
        {
            double inchUnit = pdfUnit / 72;

            return inchUnit;
        }

        /// <summary>
        /// 1 inch = 25.4 millimeters
        /// </summary>
        /// <param name="inch">the inch to be converted</param>
        /// <returns>Millimeters</returns>
        public double InchToMm(double inch)
        {
            double mm = inch * 25.4;

            return mm;
        }

        /// <summary>
        /// 1 inch = 25.4 millimeters
        /// </summary>
        /// <param name="mm">the mm to be converted</param>
        /// <returns>Inch</returns>
        public double MmToInch(double mm)
        {
            double inch = mm / 25.4;

            return inch;
        }

        /// <summary>
        /// Converts a value from the source unit to PDF units. The MetricUnit can be
        /// any of the choices,  Millimeters, Inches, PdfUnits or Points.
        /// </summary>
        /// <param name="sourceValue">the value to be converted</param>
        /// <param name="sourceUnit">the unit of the source value</param>
        /// <returns>The value in PDF units</returns>
        /// <exception cref="System.ArgumentException">If the MetricUnit is not recognized</exception>
        public double ToPdfUnits(double sourceValue, MetricUnits sourceUnit)
        {
            switch (sourceUnit)
            {
                case MetricUnits.PdfUnits:
                case MetricUnits.Points:
                    return sourceValue;
                case MetricUnits.Inches:
                    return this.InchToPdfUnit(sourceValue);
                case MetricUnits.Millimeters:
                    return this.InchToPdfUnit(this.MmToInch(sourceValue));
                default:
                    throw new System.ArgumentException("The given MetricUnits are not supported.");
            }
        }
    }
}
