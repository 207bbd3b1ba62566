/*
 * Joins an externally computed signature value to the hash-based result it was made for, so both
 * can be passed on together for finalization.
 */
using System.Diagnostics;

namespace Ralnoria.Pal.Precomputed
{
    public class SignatureFinalizationConfigurationHash : DynamicSignatureProcessedResultHash
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private byte[] _SignatureField;

        /// <summary>
        /// After the base constructor runs, copies Hash, PreparedCms, HashAlgorithm,
        /// SigningCertificate, CertificateChain and PreparedDocument from the source, so these six
        /// carry the source's values whatever the base constructor did. A null source throws on the
        /// first of these reads.
        /// </summary>
        public SignatureFinalizationConfigurationHash(DynamicSignatureProcessedResultHash signatureComputeResultHash)
            : base(signatureComputeResultHash)
        {
            this.Hash = signatureComputeResultHash.Hash;
            this.PreparedCms = signatureComputeResultHash.PreparedCms;
            this.HashAlgorithm = signatureComputeResultHash.HashAlgorithm;
            this.SigningCertificate = signatureComputeResultHash.SigningCertificate;
            this.CertificateChain = signatureComputeResultHash.CertificateChain;
            this.PreparedDocument = signatureComputeResultHash.PreparedDocument;
        }

        /// <summary>
        /// Null until assigned; it is not filled from the source result.
        /// </summary>
        public byte[] Signature
        {
            get { return this._SignatureField; }
            set { this._SignatureField = value; }
        }
    }
}
