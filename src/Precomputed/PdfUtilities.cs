/*
 * Converts positions between page space and the coordinates PDFTron uses for placed components,
 * handling page rotation and crop box offsets, and builds an ICC-based RGB color space from an
 * embedded resource. GetRotationPoint first maps a point through the page rotation, then shifts it
 * by the crop box origin through the point overload of SetPositionAccordingToCropBox.
 * ResetPositionAccordingToCropBox reverses the rectangle shift. All methods are static and keep no
 * state, and each one reads the page's rotation or crop box again on every call.
 */
using System;
using pdftron;
using pdftron.Common;
using pdftron.PDF;

namespace Ralnoria.Pal.Precomputed {

    /// <summary>
    /// Useful functions for PDF manipulation
    /// </summary>
    public static class PdfUtilities {

        /// <summary>
        /// Gets the RGB colorspace for the current document
        /// </summary>
        /// <param name="pdfDoc">The PDF document</param>
        /// <returns></returns>
        public static ColorSpace GetRgbColorSpace(PDFDoc pdfDoc) {
            // Each call reads the embedded profile bytes and creates a color space in the given
            // document.
            ColorSpace cs = ColorSpace.CreateICCFromBuffer((pdftron.SDF.SDFDoc) pdfDoc, Ralnoria.Pal.Resources.Resources.ResourceBytes);
            return cs;
        }

        /// <summary>
        /// Gets the coordinates of a point (pdftron.Common.Point) according to the page's cropbox and takes the document rotation
        /// into account.
        /// </summary>
        /// <param name="page">The Page object</param>
        /// <param name="point">The original point</param>
        /// <returns>A re-calculated point</returns>
        /// <exception cref="ArgumentOutOfRangeException"></exception>
        public static pdftron.PDF.Point GetRotationPoint(Page page, PointD point) {
            double pageWidth = page.GetPageWidth();
            double pageHeight = page.GetPageHeight();

            pdftron.PDF.Point rotatedPoint;

            // For a 600 by 800 page rotated 90 degrees, the point (100, 50) becomes (800 - 50,
            // 100) = (750, 100) before the crop box shift. Rotation values other than the four
            // listed ones throw.
            switch (page.GetRotation()) {
                case Page.Rotate.e_270:
                    rotatedPoint = new pdftron.PDF.Point(point.Y, pageWidth - point.X);
                    break;
                case Page.Rotate.e_180:
                    rotatedPoint = new pdftron.PDF.Point(pageWidth - point.X, pageHeight - point.Y);
                    break;
                case Page.Rotate.e_90:
                    rotatedPoint = new pdftron.PDF.Point(pageHeight - point.Y, point.X);
                    break;
                case Page.Rotate.e_0:
                    rotatedPoint = new pdftron.PDF.Point(point.X, point.Y);
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }

            // The crop box offset is added after the rotation mapping, so it is never itself
            // rotated.
            SetPositionAccordingToCropBox(page, ref rotatedPoint);

            return rotatedPoint;
        }

        /// <summary>
        /// Sets the position of a rectangle according to the cropbox. In the PDF library, the rectangle is set to (0, 0 - ...)
        /// instead of in the Cropbox coordinates. This function here resets the coordinates for the visual components we
        /// generate appropriately
        /// </summary>
        /// <param name="page"></param>
        /// <param name="originalRect"></param>
        public static void SetPositionAccordingToCropBox(Page page, ref Rect originalRect) {
            // Both corners move by the crop box's lower-left corner. With a crop box starting at
            // (20, 30), the rect (0, 0, 100, 50) becomes (20, 30, 120, 80). Only x1 and y1 of the
            // crop box are read, so the rect's size is unchanged.
            Rect cropbox = page.GetCropBox();

            originalRect.x1 += cropbox.x1;
            originalRect.x2 += cropbox.x1;
            originalRect.y1 += cropbox.y1;
            originalRect.y2 += cropbox.y1;
        }

        /// <summary>
        /// Undoes the <see cref="SetPositionAccordingToCropBox(pdftron.PDF.Page,ref pdftron.PDF.Rect)"/> method
        /// </summary>
        /// <param name="page">The page object</param>
        /// <param name="originalRect">The rectangle to convert</param>
        public static void ResetPositionAccordingToCropBox(Page page, ref Rect originalRect) {
            // The same offset is subtracted, so Set followed by Reset returns the original
            // rectangle as long as the crop box does not change between the calls.
            Rect cropbox = page.GetCropBox();

            originalRect.x1 -= cropbox.x1;
            originalRect.x2 -= cropbox.x1;
            originalRect.y1 -= cropbox.y1;
            originalRect.y2 -= cropbox.y1;
        }

        /// <summary>
        /// Sets the position of a point according to the cropbox. In the PDF library, the rectangle is set to (0, 0 - ...)
        /// instead of in the Cropbox coordinates. This function here resets the coordinates for the visual components we
        /// generate appropriately
        /// </summary>
        /// <param name="page"></param>
        /// <param name="originalRect"></param>
        public static void SetPositionAccordingToCropBox(Page page, ref pdftron.PDF.Point originalRect) {
            // Only the crop box's lower-left corner is added, matching the rectangle overload.
            Rect cropbox = page.GetCropBox();

            originalRect.x += cropbox.x1;
            originalRect.y += cropbox.y1;
        }

        /// <summary>
        /// Updates the rotation of a matrix according to the PDF's rotation
        /// </summary>
        /// <param name="page">The page</param>
        /// <param name="matrix">The input matrix</param>
        public static void UpdateRotationMatrix(Page page, ref Matrix2D matrix) {
            // The matrix is multiplied by a rotation of minus the page angle in radians, for
            // example about -π/2 for 90 degrees. e_0 and any unlisted value leave the matrix
            // unchanged without throwing.
            switch (page.GetRotation()) {
                case Page.Rotate.e_270:
                    matrix *= Matrix2D.RotationMatrix(-4.71238898025);
                    break;
                case Page.Rotate.e_180:
                    matrix *= Matrix2D.RotationMatrix(-3.1415926535);
                    break;
                case Page.Rotate.e_90:
                    matrix *= Matrix2D.RotationMatrix(-1.57079632675);
                    break;
                case Page.Rotate.e_0:
                    break;
            }
        }
    }
}
