/*
 * Holds a signer's certificate in two forms, the .NET X509Certificate2 and a BouncyCastle parse of
 * its raw bytes, and leaves the signature size to derived classes. GetOidFromDigest turns a
 * BouncyCastle digest's algorithm name into the ASN.1 object identifier that labels that digest.
 * It throws for any name it does not list.
 */
using System;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.Nist;
using Org.BouncyCastle.Asn1.Pkcs;
using Org.BouncyCastle.Asn1.TeleTrust;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.X509;

namespace Ralnoria.Pal.Precomputed
{
    /// <summary>
    /// Base for the asymmetric signers.
    /// </summary>
    public abstract class AsymmetricSigner 
    {
        /// <summary>
        /// Returns the certificate.
        /// </summary>
        /// <returns></returns>
        public Org.BouncyCastle.X509.X509Certificate Certificate { get; set; }

        /// <summary>
        /// Gets or sets the original certificate. (Not the processed version).
        /// </summary>
        public X509Certificate2 MsCertificate { get; set; }

        /// <summary>
        /// gets the signature size.
        /// </summary>
        /// <returns></returns>
        public abstract int GetSignatureSize();

        /// <summary>
        /// Initializes the AsymmetricSigner object.
        /// </summary>
        protected AsymmetricSigner()
        {
        }

        /// <summary>
        /// Initializes the AsymmetricSigner object with the given certificate.
        /// </summary>
        /// <param name="certificate">The certificate.</param>
        protected AsymmetricSigner(X509Certificate2 certificate)
        {
            // The BouncyCastle copy is parsed from the raw DER bytes of the .NET certificate, so
            // both properties describe the same certificate. The private key, if any, stays only
            // with MsCertificate, because the raw certificate data carries no key.
            var parser = new X509CertificateParser();
            this.Certificate = parser.ReadCertificate(certificate.GetRawCertData());
            this.MsCertificate = certificate;
        }

        /// <summary>
        /// Gets the OID from digest.
        /// </summary>
        /// <param name="digest">The digest.</param>
        /// <returns></returns>
        /// <exception cref="System.ArgumentException">Unknown Digest algorithm + digest.AlgorithmName</exception>
        protected DerObjectIdentifier GetOidFromDigest(IDigest digest)
        {
            // Matches the name the digest reports exactly, including case. For example, a SHA-256
            // digest reports "SHA-256" and yields NistObjectIdentifiers.IdSha256.
            switch (digest.AlgorithmName)
            {
                // The RIPEMD variants map to TeleTrusT identifiers.
                case "RIPEMD128":
                {
                    return TeleTrusTObjectIdentifiers.RipeMD128;
                }

                case "RIPEMD160":
                {
                    return TeleTrusTObjectIdentifiers.RipeMD160;
                }

                case "RIPEMD256":
                {
                    return TeleTrusTObjectIdentifiers.RipeMD256;
                }

                // SHA-1 uses the X.509 identifier, while the SHA-2 family below uses the NIST
                // ones.
                case "SHA-1":
                {
                    return X509ObjectIdentifiers.IdSha1;
                }

                case "SHA-224":
                {
                    return NistObjectIdentifiers.IdSha224;
                }

                case "SHA-256":
                {
                    return NistObjectIdentifiers.IdSha256;
                }

                case "SHA-384":
                {
                    return NistObjectIdentifiers.IdSha384;
                }

                case "SHA-512":
                {
                    return NistObjectIdentifiers.IdSha512;
                }

                // MD2, MD4 and MD5 take their identifiers from the PKCS set.
                case "MD2":
                {
                    return PkcsObjectIdentifiers.MD2;
                }

                case "MD4":
                {
                    return PkcsObjectIdentifiers.MD4;
                }

                case "MD5":
                {
                    return PkcsObjectIdentifiers.MD5;
                }

                default:
                {
                    // Any other name, including a spelling variant such as "SHA256", ends here
                    // with an ArgumentException that names the algorithm.
                    throw new ArgumentException("Unknown Digest algorithm " + digest.AlgorithmName);
                }
            }
        }
    }
}
