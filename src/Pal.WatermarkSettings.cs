/*
 * Carries watermark options, with constructor defaults of centered, fully opaque, 70% of page
 * size, in the foreground, and visible on both print and screen.
 */
namespace Ralnoria.Pal
{
    public class WatermarkSettings
    {
        public WatermarkSettings()
        {
            Positioning = PdfWatermarkPosition.Center;
            XInPoints = 0;
            YInPoints = 0;
            Opacity = 1.0f;
            SizeRelativeToPageSize = .7f;
            IsBackground = false;
            IsVisibleOnPrint = true;
            IsVisibleOnScreen = true;
        }
        public PdfWatermarkPosition Positioning { get; set; }
        /// <summary>
        /// Read only when Positioning is Absolute, measured in points from the lower-left corner.
        /// </summary>
        public double XInPoints { get; set; }
        public double YInPoints { get; set; }
        public float Opacity { get; set; }
        public float SizeRelativeToPageSize { get; set; }
        public bool IsBackground { get; set; }
        public bool IsVisibleOnPrint { get; set; }
        public bool IsVisibleOnScreen { get; set; }
    }
}
