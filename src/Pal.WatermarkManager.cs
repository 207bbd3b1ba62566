/*
 * Stamps one image onto every page of the PDF held by the base manager, using PDFTron's Stamper.
 * AddImageWatermarkToPdf builds a page set covering all pages and asks CreateStamper to turn a
 * WatermarkSettings into a configured Stamper. It then converts the bitmap to bytes, embeds it as
 * a PDF image and stamps it. The document is changed in place and nothing is returned.
 */
using pdftron.PDF;
using Ralnoria.Context;

namespace Ralnoria.Pal
{
    public class WatermarkManager : BaseManager
    {
        public WatermarkManager(byte[] fileContent) : base(fileContent)
        {
            
        }


        /// <summary>
        /// The page set, stamper and PDF image are each disposed when stamping ends, so the result
        /// lives only in the document held by the base manager.
        /// </summary>
        public void AddImageWatermarkToPdf(WatermarkSettings settings, System.Drawing.Bitmap watermarkImage)
        {
            // Pages are numbered from 1, so 1 through GetPageCount() selects every page, for
            // example 1 to 5 for a five-page file.
            using (PageSet pageSet = new PageSet(1, document.GetPageCount()))
            {
                using (Stamper st = CreateStamper(settings))
                {
                    // The image is created inside the same document it is stamped onto, from the
                    // byte array produced from the bitmap.
                    using (Image image = Image.Create(document, new ImageUtilities().ToByteArray(watermarkImage)))
                    {
                        st.StampImage(document, image, pageSet);
                    }
                }
            }
        }
 
        /// <summary>
        /// Returns a Stamper that is not yet disposed; the caller owns it and must dispose it, as
        /// AddImageWatermarkToPdf does with its using block.
        /// </summary>
        private Stamper CreateStamper(WatermarkSettings ws)
        {
            // Relative scale sizes the stamp as a fraction of each page, with one factor for both
            // directions, so 0.7 scales it to 70% of the page size.
            Stamper st = new Stamper(Stamper.SizeType.e_relative_scale, ws.SizeRelativeToPageSize, ws.SizeRelativeToPageSize);
            switch (ws.Positioning)
            {
                case PdfWatermarkPosition.Center:
                    st.SetAlignment(Stamper.HorizontalAlignment.e_horizontal_center, Stamper.VerticalAlignment.e_vertical_center);
                    break;
                case PdfWatermarkPosition.CenterLeft:
                    st.SetAlignment(Stamper.HorizontalAlignment.e_horizontal_left, Stamper.VerticalAlignment.e_vertical_center);
                    break;
                case PdfWatermarkPosition.CenterRight:
                    st.SetAlignment(Stamper.HorizontalAlignment.e_horizontal_right, Stamper.VerticalAlignment.e_vertical_center);
                    break;
                case PdfWatermarkPosition.LowerLeft:
                    st.SetAlignment(Stamper.HorizontalAlignment.e_horizontal_left, Stamper.VerticalAlignment.e_vertical_bottom);
                    break;
                case PdfWatermarkPosition.LowerCenter:
                    st.SetAlignment(Stamper.HorizontalAlignment.e_horizontal_center, Stamper.VerticalAlignment.e_vertical_bottom);
                    break;
                case PdfWatermarkPosition.LowerRight:
                    st.SetAlignment(Stamper.HorizontalAlignment.e_horizontal_right, Stamper.VerticalAlignment.e_vertical_bottom);
                    break;
                case PdfWatermarkPosition.UpperLeft:
                    st.SetAlignment(Stamper.HorizontalAlignment.e_horizontal_left, Stamper.VerticalAlignment.e_vertical_top);
                    break;
                case PdfWatermarkPosition.UpperCenter:
                    st.SetAlignment(Stamper.HorizontalAlignment.e_horizontal_center, Stamper.VerticalAlignment.e_vertical_top);
                    break;
                case PdfWatermarkPosition.UpperRight:
                    st.SetAlignment(Stamper.HorizontalAlignment.e_horizontal_right, Stamper.VerticalAlignment.e_vertical_top);
                    break;
                // Absolute anchors the stamp at the lower-left corner and then offsets it by X and
                // Y in points, not percentages (false); X=72 and Y=36 put it one inch from the
                // left and half an inch from the bottom.
                case PdfWatermarkPosition.Absolute:
                    st.SetAlignment(Stamper.HorizontalAlignment.e_horizontal_left, Stamper.VerticalAlignment.e_vertical_bottom);
                    st.SetPosition(ws.XInPoints, ws.YInPoints, false);
                    break;
                // Any value outside the named members, such as a cast integer, falls back to
                // centering.
                default:
                    st.SetAlignment(Stamper.HorizontalAlignment.e_horizontal_center, Stamper.VerticalAlignment.e_vertical_center);
                    break;
            }
            // Opacity, layering and visibility are applied the same way whatever position was
            // chosen.
            st.SetOpacity(ws.Opacity);
            st.SetAsBackground(ws.IsBackground);
            st.ShowsOnPrint(ws.IsVisibleOnPrint);
            st.ShowsOnScreen(ws.IsVisibleOnScreen);

            return st;
        }
    }
}
