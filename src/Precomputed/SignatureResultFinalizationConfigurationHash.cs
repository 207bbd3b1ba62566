namespace Ralnoria.Pal.Precomputed
{
    public class SignatureResultFinalizationConfigurationHash : Ralnoria.Pal.Precomputed.DynamicSignatureProcessedResultHash
    {
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private byte[] signature;
        public SignatureResultFinalizationConfigurationHash(Ralnoria.Pal.Precomputed.DynamicSignatureProcessedResultHash signatureComputeResultComputeHash) : base((Ralnoria.Pal.Precomputed.DynamicSignatureSerializationData)signatureComputeResultComputeHash)
        {
            Hash = signatureComputeResultComputeHash.Hash;
            PreparedCms = signatureComputeResultComputeHash.PreparedCms;
            HashAlgorithm = signatureComputeResultComputeHash.HashAlgorithm;
            SigningCertificate = signatureComputeResultComputeHash.SigningCertificate;
            CertificateChain = signatureComputeResultComputeHash.CertificateChain;
            PreparedDocument = signatureComputeResultComputeHash.PreparedDocument;
        }
        public byte[]? Signature
        {
            get
            {
                return signature;
            }
            set
            {
                signature = value;
            }
        }
    }
}
