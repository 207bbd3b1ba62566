/*
 * Converts form field rectangles between a page's unrotated coordinates and its rotated view, and
 * shifts them by the crop box origin. GetRotationRect maps the corners by the page's quarter-turn
 * rotation and then adds the crop box's x1 and y1. GetUnrotatedRect first subtracts those x1
 * and y1 values and then undoes that same rotation mapping. Width and height are read from the page
 * passed in, so the same rectangle maps differently on pages of other sizes.
 */
using pdftron.PDF;
using System;

namespace Ralnoria.Pal
{
    public class ParsingUtilities
    {
        public Rect GetRotationRect(Page page, Rect originalRect)
        {
            var width = page.GetPageWidth();
            var height = page.GetPageHeight();
            Rect resultFormRect;

            switch (page.GetRotation())
            {
                // Example, width 600: (100, 200, 150, 260) becomes (200, 450, 260, 500). Each case
                // pairs the terms so that x1 stays at or below x2 and y1 stays at or below y2.
                case Page.Rotate.e_270:
                    resultFormRect = new Rect(
                        originalRect.y1,
                        width - originalRect.x2,
                        originalRect.y2,
                        width - originalRect.x1);
                    break;
                // Example, width 600 and height 800: (100, 200, 150, 260) becomes (450, 540, 500,
                // 600); this mapping is its own inverse.
                case Page.Rotate.e_180:
                    resultFormRect = new Rect(
                        width - originalRect.x2,
                        height - originalRect.y2,
                        width - originalRect.x1,
                        height - originalRect.y1);
                    break;
                // Example, height 800: (100, 200, 150, 260) becomes (540, 100, 600, 150), with the
                // y values turned into x values measured back from the height.
                case Page.Rotate.e_90:
                    resultFormRect = new Rect(
                        height - originalRect.y2,
                        originalRect.x1,
                        height - originalRect.y1,
                        originalRect.x2);
                    break;
                case Page.Rotate.e_0:
                    resultFormRect = new Rect(
                        originalRect.x1,
                        originalRect.y1,
                        originalRect.x2,
                        originalRect.y2);
                    break;
                default:
                    // Any rotation other than the four quarter turns is rejected rather than left
                    // unmapped.
                    throw new ArgumentOutOfRangeException();
            }
            
            // adjust placement of field according to cropbox, which moves x0, y0 for the PDF coordinate system
            AdjustCoordinatesAccordingToCropBox(page, ref resultFormRect);
            return resultFormRect;
        }

        /// <summary>
        /// Moves the rectangle by the crop box's lower-left corner only. A crop box starting at
        /// (20, 30) moves every x by 20 and every y by 30, and the crop box size neither clips nor
        /// scales it.
        /// </summary>
        private void AdjustCoordinatesAccordingToCropBox(Page page, ref Rect originalRect)
        {
            Rect cropBox = page.GetCropBox();
            originalRect.x1 += cropBox.x1;
            originalRect.x2 += cropBox.x1;
            originalRect.y1 += cropBox.y1;
            originalRect.y2 += cropBox.y1;
        }

        public Rect GetUnrotatedRect(Page page, Rect originalRect)
        {
            var width = page.GetPageWidth();
            var height = page.GetPageHeight();
            Rect resultFormRect;

            // the cropbox shift comes off first, on a copy, as GetRotationRect adds it last
            originalRect = new Rect(originalRect.x1, originalRect.y1, originalRect.x2, originalRect.y2);
            ResetPositionAccordingToCropBox(page, ref originalRect);
            switch (page.GetRotation())
            {
                case Page.Rotate.e_270:
                    // This case reverses the e_270 mapping above: feeding (200, 450, 260, 500)
                    // with width 600 returns (100, 200, 150, 260) after the crop shift.
                    resultFormRect = new Rect(
                        width - originalRect.y2,
                        originalRect.x1,
                        width - originalRect.y1,
                        originalRect.x2);
                    break;
                case Page.Rotate.e_180:
                    resultFormRect = new Rect(
                        width - originalRect.x2,
                        height - originalRect.y2,
                        width - originalRect.x1,
                        height - originalRect.y1);
                    break;
                case Page.Rotate.e_90:
                    resultFormRect = new Rect(
                        originalRect.y1,
                        height - originalRect.x2,
                        originalRect.y2,
                        height - originalRect.x1);
                    break;
                case Page.Rotate.e_0:
                    // With no rotation the rectangle takes no coordinate mapping and only gets the
                    // crop shift.
                    resultFormRect = originalRect;
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }

            return resultFormRect;
        }

        /// <summary>
        /// Public and static, so callers can use it without an instance. With a crop box starting
        /// at (20, 30), the rectangle (120, 230, 170, 290) becomes (100, 200, 150, 260).
        /// </summary>
        public static void ResetPositionAccordingToCropBox(Page page, ref Rect originalRect)
        {
            Rect cropBox = page.GetCropBox();
            originalRect.x1 -= cropBox.x1;
            originalRect.x2 -= cropBox.x1;
            originalRect.y1 -= cropBox.y1;
            originalRect.y2 -= cropBox.y1;
        }
    }
}
