// Stand-in for the PDF SDK (written from the library's callers): stamping images on pages and rendering pages to image files.
using System;
using System.IO;
using System.Text;
using pdftron.Common;
using pdftron.SDF;
using SkiaSharp;
using UglyToad.PdfPig;
using UglyToad.PdfPig.Rendering.Skia;

namespace pdftron.PDF
{
    public class PageSet : IDisposable
    {
        internal readonly int first, last;
        public PageSet(int rangeStart, int rangeEnd) { first = rangeStart; last = rangeEnd; }
        public void Dispose() { }
    }

    public class Stamper : IDisposable
    {
        public enum SizeType { e_relative_scale = 1 }
        public enum HorizontalAlignment { e_horizontal_left = -1, e_horizontal_center = 0, e_horizontal_right = 1 }
        public enum VerticalAlignment { e_vertical_bottom = -1, e_vertical_center = 0, e_vertical_top = 1 }

        /// <summary>
        /// The constructor stores a and b here without reading its sizeType argument, so they are
        /// always taken as fractions of the page. The SDK's Stamper uses the size type to decide
        /// how a and b are measured.
        /// </summary>
        private readonly double scaleX, scaleY;
        private HorizontalAlignment hAlign = HorizontalAlignment.e_horizontal_center;
        private VerticalAlignment vAlign = VerticalAlignment.e_vertical_center;
        private double dx, dy, opacity = 1;
        private bool percentage, background, onPrint = true, onScreen = true;

        // Relative scale: the stamp fits a (width) and b (height) fractions of the page, keeping its aspect.
        public Stamper(SizeType sizeType, double a, double b) { scaleX = a; scaleY = b; }

        public void SetAlignment(HorizontalAlignment horizontal, VerticalAlignment vertical) { hAlign = horizontal; vAlign = vertical; }
        public void SetPosition(double horizontalDistance, double verticalDistance, bool usePercentage) { dx = horizontalDistance; dy = verticalDistance; percentage = usePercentage; }
        public void SetOpacity(double opacity) => this.opacity = opacity;
        public void SetAsBackground(bool background) => this.background = background;
        public void ShowsOnPrint(bool onPrint) => this.onPrint = onPrint;
        public void ShowsOnScreen(bool onScreen) => this.onScreen = onScreen;

        public void StampImage(PDFDoc doc, Image img, PageSet pages)
        {
            var ocg = doc.CreateIndirectDict();
            ocg.PutName("Type", "OCG");
            ocg.PutString("Name", "Watermark");
            var usage = ocg.PutDict("Usage");
            usage.PutDict("Print").PutName("PrintState", onPrint ? "ON" : "OFF");
            usage.PutDict("View").PutName("ViewState", onScreen ? "ON" : "OFF");
            var root = doc.GetRoot();
            var ocp = root.FindObj("OCProperties") ?? root.PutDict("OCProperties");
            (ocp.FindObj("OCGs") ?? ocp.PutArray("OCGs")).PushBack(ocg);
            var d = ocp.FindObj("D") ?? ocp.PutDict("D");
            if (!onScreen) (d.FindObj("OFF") ?? d.PutArray("OFF")).PushBack(ocg);
            var auto = d.FindObj("AS") ?? d.PutArray("AS");
            foreach (var ev in new[] { "View", "Print" })
            {
                Obj u = null;
                for (int i = 0; i < auto.Size(); i++) if (auto.GetAt(i).FindObj("Event")?.GetName() == ev) u = auto.GetAt(i);
                if (u == null)
                {
                    u = auto.PushBackDict();
                    u.PutName("Event", ev);
                    u.PutArray("Category").PushBackName(ev);
                    u.PutArray("OCGs");
                }
                u.FindObj("OCGs").PushBack(ocg);
            }
            Obj gs = null;
            if (opacity < 1)
            {
                gs = doc.CreateIndirectDict();
                gs.PutName("Type", "ExtGState");
                gs.PutNumber("ca", opacity);
                gs.PutNumber("CA", opacity);
            }

            for (int n = pages.first; n <= pages.last; n++)
            {
                var page = doc.GetPage(n);
                var box = page.GetCropBox();
                var rot = page.GetRotation();
                double vw = page.GetPageWidth(), vh = page.GetPageHeight();
                double s = Math.Min(scaleX * vw / img.GetImageWidth(), scaleY * vh / img.GetImageHeight()), w = img.GetImageWidth() * s, h = img.GetImageHeight() * s;
                double ox = percentage ? dx * vw : dx, oy = percentage ? dy * vh : dy;
                // u, v: the stamp's lower-left corner as the page is shown (rotated), from the shown lower-left corner.
                double u = hAlign == HorizontalAlignment.e_horizontal_left ? ox : hAlign == HorizontalAlignment.e_horizontal_right ? vw - w - ox : (vw - w) / 2 + ox;
                double v = vAlign == VerticalAlignment.e_vertical_bottom ? oy : vAlign == VerticalAlignment.e_vertical_top ? vh - h - oy : (vh - h) / 2 + oy;
                var m = rot switch
                {
                    Page.Rotate.e_90 => new[] { 0, w, -h, 0, box.x2 - v, box.y1 + u },
                    Page.Rotate.e_180 => new[] { -w, 0, 0, -h, box.x2 - u, box.y2 - v },
                    Page.Rotate.e_270 => new[] { 0, -w, h, 0, box.x1 + v, box.y2 - u },
                    _ => new[] { w, 0, 0, h, box.x1 + u, box.y1 + v },
                };
                var res = ElementWriter.PageResources(page);
                var sb = new StringBuilder("/OC /").Append(ElementWriter.AddRes(res, "Properties", ocg, "Oc")).Append(" BDC q ");
                if (gs != null) sb.Append('/').Append(ElementWriter.AddRes(res, "ExtGState", gs, "GS")).Append(" gs ");
                sb.Append(ElementWriter.Nums(m)).Append(" cm /").Append(ElementWriter.AddRes(res, "XObject", img.obj, "Im")).Append(" Do Q EMC\n");
                ElementWriter.AppendContent(page, Encoding.ASCII.GetBytes(sb.ToString()), background);
            }
        }

        public void Dispose() { }
    }

    // Renders a page of the document as it stands through PdfPig's Skia renderer.
    public class PDFDraw : IDisposable
    {
        private double dpi = 72;

        public void SetDPI(double dpi) => this.dpi = dpi;

        public void Export(Page page, string filename, string format, Obj encoderParams)
        {
            var bytes = page.doc.sdf.SaveFull();
            using var pdf = PdfDocument.Open(bytes, new ParsingOptions { ClipPaths = true, FilterProvider = SkiaRenderingFilterProvider.Instance, SkipMissingFonts = true });
            pdf.AddSkiaPageFactory();
            var index = page.GetIndex();
            using var picture = pdf.GetPageAsSKPicture(index);
            var size = pdf.GetPageSize(index);
            // Whole pixels of the page's size at the DPI, the fraction of a pixel dropped.
            using var bmp = new SKBitmap((int)(size.Width * dpi / 72 + 1e-6), (int)(size.Height * dpi / 72 + 1e-6));
            using (var canvas = new SKCanvas(bmp))
            {
                canvas.Clear(SKColors.White);
                canvas.Scale((float)(dpi / 72));
                canvas.DrawPicture(picture);
            }
            var quality = (int)(encoderParams?.FindObj("ImageQuality")?.GetNumber() ?? 80);
            var kind = format.ToLowerInvariant();
            switch (kind)
            {
                case "jpg":
                case "jpeg":
                case "png":
                    using (var data = bmp.Encode(kind == "png" ? SKEncodedImageFormat.Png : SKEncodedImageFormat.Jpeg, quality))
                    using (var fs = File.Create(filename)) data.SaveTo(fs);
                    break;
                case "tiff":
                case "bmp":
                    using (var data = bmp.Encode(SKEncodedImageFormat.Png, 100))
                    using (var b = new System.Drawing.Bitmap(data.AsStream()))
                        b.Save(filename, kind == "bmp" ? System.Drawing.Imaging.ImageFormat.Bmp : System.Drawing.Imaging.ImageFormat.Tiff);
                    break;
                default:
                    throw new PDFNetException("Unsupported image format: " + format);
            }
        }

        public void Dispose() { }
    }
}
