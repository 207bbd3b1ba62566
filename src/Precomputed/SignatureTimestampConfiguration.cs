namespace Ralnoria.Pal.Precomputed
{
    public class SignatureTimestampConfiguration
    {
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private Ralnoria.Pal.Precomputed.BaseTimestampRequester? timestampRequester;
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private Ralnoria.Pal.Precomputed.Digest.DigestAlgorithms hashAlgorithm;
        public SignatureTimestampConfiguration()
        {
        }
        public Ralnoria.Pal.Precomputed.BaseTimestampRequester? TimestampRequester
        {
            get
            {
                return timestampRequester;
            }
            set
            {
                timestampRequester = value;
            }
        }
        public Ralnoria.Pal.Precomputed.Digest.DigestAlgorithms HashAlgorithm
        {
            get
            {
                return hashAlgorithm;
            }
            set
            {
                hashAlgorithm = value;
            }
        }
    }
}
