/*
 * Holds the settings Sign reads when building a PKCS7 signature: the hash algorithm, the detached
 * flag, Adobe compatibility, revocation data and the certificate chain, plus a signing certificate
 * and local time. Every property is a plain get/set over a private field that DebuggerBrowsable
 * hides, so the debugger shows only the properties. Nothing is validated or copied, so any list
 * assigned here is shared with the caller.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Security.Cryptography.X509Certificates;

namespace Ralnoria.Pal.Precomputed {
    /// <summary>
    /// Class that holds PKCS7 signature settings
    /// </summary>
    public class Pkcs7Configuration {

        /// <summary>
        /// Hash algorithm to use
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private Digest.DigestAlgorithms _hashAlgorithm;

        /// <summary>
        /// The signing certificate
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private X509Certificate2 _signingCertificate;

        /// <summary>
        /// Whether the signature should be detached
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private bool _detached;

        /// <summary>
        /// Local time of the signature creation
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private DateTime? _localTime;

        /// <summary>
        /// OCSP responses to use
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private List<byte[]> _ocspResponses;

        /// <summary>
        /// CRL data (raw bytes) to use
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private List<byte[]> _crlData;

        /// <summary>
        /// The root certificate chain
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private List<X509Certificate2> _rootCertificateChain;

        /// <summary>
        /// Whether to create an Adobe-compatible signature
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private bool _adobeSignature;

        /// <summary>
        /// Hash algorithm to use
        /// </summary>
        public Digest.DigestAlgorithms HashAlgorithm {
            // Values that MapSignatureAlgorithms does not list are rejected at signing time with
            // ArgumentOutOfRangeException, not when they are assigned here.
            get => _hashAlgorithm;
            set => _hashAlgorithm = value;
        }

        /// <summary>
        /// The signing certificate
        /// </summary>
        public X509Certificate2 SigningCertificate {
            get => _signingCertificate;
            set => _signingCertificate = value;
        }

        /// <summary>
        /// Whether the signature should be detached
        /// </summary>
        public bool Detached {
            // Defaults to false. Sign passes the negation of this flag to the generator's Generate
            // call.
            get => _detached;
            set => _detached = value;
        }

        /// <summary>
        /// Local time of the signature creation
        /// </summary>
        public DateTime? LocalTime {
            get => _localTime;
            set => _localTime = value;
        }

        /// <summary>
        /// OCSP responses to use
        /// </summary>
        public List<byte[]> OcspResponses {
            // Null or empty means no OCSP element is written. Each entry must parse as one
            // complete ASN.1 object when the attributes are built.
            get => _ocspResponses;
            set => _ocspResponses = value;
        }

        /// <summary>
        /// CRL data (raw bytes) to use
        /// </summary>
        public List<byte[]> CrlData {
            // Null or empty means no CRL element is written. Each entry is parsed as one ASN.1
            // object and placed under tag 0.
            get => _crlData;
            set => _crlData = value;
        }

        /// <summary>
        /// The root certificate chain
        /// </summary>
        public List<X509Certificate2> RootCertificateChain {
            // Null means the certificate store holds only the signing certificate. Entries are
            // converted to BouncyCastle certificates in list order.
            get => _rootCertificateChain;
            set => _rootCertificateChain = value;
        }

        /// <summary>
        /// Whether to create an Adobe-compatible signature
        /// </summary>
        public bool AdobeSignature {
            // When true, Sign never attaches the CRL and OCSP data as unsigned attributes,
            // whatever those lists contain.
            get => _adobeSignature;
            set => _adobeSignature = value;
        }
    }
}
