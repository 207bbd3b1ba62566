/*
 * Abstract base for the ways a signer's credentials are supplied, carrying what every kind shares:
 * the digest algorithm, the certificate chain and its revocation data as CRL and OCSP byte arrays.
 * Subclasses add how the signing certificate itself is found. The members are plain get/set pairs
 * with no checks, so the three lists stay null until a caller assigns them.
 */
using System.Diagnostics;
using System.Security.Cryptography.X509Certificates;
using System.Collections.Generic;

namespace Ralnoria.Pal.Precomputed
{
    /// <summary>
    /// Cannot be created directly; one of the derived types picks the certificate source.
    /// </summary>
    public abstract class SignatureCryptographicData
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private Digest.DigestAlgorithms _HashAlgorithmField;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private List<X509Certificate2> _CertificateChainField;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private List<byte[]> _CertificateChainCrlsField;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private List<byte[]> _CertificateChainOcspResponsesField;
        
        public Digest.DigestAlgorithms HashAlgorithm
        {
            get { return _HashAlgorithmField; }
            set { _HashAlgorithmField = value; }
        }

        public List<X509Certificate2> CertificateChain
        {
            get { return _CertificateChainField; }
            set { _CertificateChainField = value; }
        }

        /// <summary>
        /// Each entry is one encoded CRL kept as raw bytes; nothing here parses or checks it.
        /// </summary>
        public List<byte[]> CertificateChainCrls
        {
            get { return _CertificateChainCrlsField; }
            set { _CertificateChainCrlsField = value; }
        }

        /// <summary>
        /// Each entry is one encoded OCSP response kept as raw bytes, as with the CRL list.
        /// </summary>
        public List<byte[]> CertificateChainOcspResponses
        {
            get { return _CertificateChainOcspResponsesField; }
            set { _CertificateChainOcspResponsesField = value; }
        }
    }
}
