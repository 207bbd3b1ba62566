/*
 * Per-signature switches: every flag starts false and Timestamping starts null until the caller
 * sets them.
 */
namespace Ralnoria.Pal
{

    public class SignatureDynamicOptions
    {
        public SignatureDynamicOptions()
        {

        }

        public TimestampingInformation Timestamping { get; set; }
        public bool EnableLTV { get; set; }
        public bool PdfACompliantSignature { get; set; }
        public bool PadesPart4CompliantSignature { get; set; }
        public bool ContinueOnTimestampError { get; set; }
    }
}
