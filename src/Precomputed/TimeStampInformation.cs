namespace Ralnoria.Pal.Precomputed
{
    public class TimeStampInformation
    {
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private byte[] asn1TimestampToken;
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private bool containsOcspData;
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private string? hashAlgOid;
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private System.Xml.XmlNode? providerCertOcspResponse;
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private string? providerName;
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private string? timestampServer;
        public TimeStampInformation()
        {
        }
        public TimeStampInformation(byte[] asn1TimestampToken, string? provider, string? serverAddress)
        {
            Asn1TimestampToken = asn1TimestampToken;
            ProviderName = provider;
            TimestampServer = serverAddress;
        }
        public byte[] Asn1TimestampToken
        {
            get
            {
                return asn1TimestampToken;
            }
            set
            {
                asn1TimestampToken = value;
            }
        }
        public bool ContainsOcspData
        {
            get
            {
                return containsOcspData;
            }
            set
            {
                containsOcspData = value;
            }
        }
        public string? HashAlgOid
        {
            get
            {
                return hashAlgOid;
            }
            set
            {
                hashAlgOid = value;
            }
        }
        public System.Xml.XmlNode? ProviderCertOcspResponse
        {
            get
            {
                return providerCertOcspResponse;
            }
            set
            {
                providerCertOcspResponse = value;
            }
        }
        public string? ProviderName
        {
            get
            {
                return providerName;
            }
            set
            {
                providerName = value;
            }
        }
        public string? TimestampServer
        {
            get
            {
                return timestampServer;
            }
            set
            {
                timestampServer = value;
            }
        }
    }
}
