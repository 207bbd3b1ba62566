namespace Ralnoria.Pal.Precomputed
{
    public abstract class TimeStampResponse
    {
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private System.DateTime generatedTime;
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private byte[] hashedMessage;
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private int status;
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private string? statusString;
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private System.Security.Cryptography.X509Certificates.X509Certificate2? timestampSigningCertificate;
        protected TimeStampResponse()
        {
        }
        public System.DateTime GeneratedTime
        {
            get
            {
                return generatedTime;
            }
            set
            {
                generatedTime = value;
            }
        }
        public byte[] HashedMessage
        {
            get
            {
                return hashedMessage;
            }
            set
            {
                hashedMessage = value;
            }
        }
        public int Status
        {
            get
            {
                return status;
            }
            set
            {
                status = value;
            }
        }
        public string? StatusString
        {
            get
            {
                return statusString;
            }
            set
            {
                statusString = value;
            }
        }
        public System.Security.Cryptography.X509Certificates.X509Certificate2? TimestampSigningCertificate
        {
            get
            {
                return timestampSigningCertificate;
            }
            set
            {
                timestampSigningCertificate = value;
            }
        }
    }
}
