namespace Ralnoria.Pal.Precomputed
{
    public class SignatureProcessConfiguration
    {
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private Ralnoria.Pal.SignatureDictionaryExtraInformations signatureInformation;
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private byte[]? signatureImage;
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private string? existingSignatureFieldName;
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private Ralnoria.Pal.Precomputed.SignatureLocation signatureLocation;
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private bool pdfACompliantSignature;
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private bool padesPart4CompliantSignature;
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private Ralnoria.Pal.Precomputed.SignatureTimestampConfiguration? signatureTimestampConfiguration;
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private bool lockDocumentWithSignature;
        public SignatureProcessConfiguration()
        {
        }
        public Ralnoria.Pal.SignatureDictionaryExtraInformations SignatureInformation
        {
            get
            {
                return signatureInformation;
            }
            set
            {
                signatureInformation = value;
            }
        }
        public byte[]? SignatureImage
        {
            get
            {
                return signatureImage;
            }
            set
            {
                signatureImage = value;
            }
        }
        public string? ExistingSignatureFieldName
        {
            get
            {
                return existingSignatureFieldName;
            }
            set
            {
                existingSignatureFieldName = value;
            }
        }
        public Ralnoria.Pal.Precomputed.SignatureLocation SignatureLocation
        {
            get
            {
                return signatureLocation;
            }
            set
            {
                signatureLocation = value;
            }
        }
        public bool PdfACompliantSignature
        {
            get
            {
                return pdfACompliantSignature;
            }
            set
            {
                pdfACompliantSignature = value;
            }
        }
        public bool PadesPart4CompliantSignature
        {
            get
            {
                return padesPart4CompliantSignature;
            }
            set
            {
                padesPart4CompliantSignature = value;
            }
        }
        public Ralnoria.Pal.Precomputed.SignatureTimestampConfiguration? SignatureTimestampConfiguration
        {
            get
            {
                return signatureTimestampConfiguration;
            }
            set
            {
                signatureTimestampConfiguration = value;
            }
        }
        public bool LockDocumentWithSignature
        {
            get
            {
                return lockDocumentWithSignature;
            }
            set
            {
                lockDocumentWithSignature = value;
            }
        }
    }
}
