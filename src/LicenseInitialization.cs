/*
 * Starts the PDFNet library with its license key, ahead of other PDFNet work.
 */
using pdftron;

namespace Ralnoria.Pal
{
    public class LicenseInitialization
    {
        public static void Initialize()
        {
            PDFNet.Initialize("YOUR_PDFNET_LICENSE_KEY");
        }
    }
}
