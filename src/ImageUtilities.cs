/*
 * Encodes a bitmap as PNG bytes for the PDF image factory.
 */
using System.Drawing;
using System.Drawing.Imaging;

namespace Ralnoria.Context
{
    internal class ImageUtilities
    {
        public byte[] ToByteArray(Bitmap bitmap)
        {
            using var ms = new MemoryStream();
            bitmap.Save(ms, ImageFormat.Png);
            return ms.ToArray();
        }
    }
}
