/*
 * Wraps a precomputed signing state so an external PKCS#7 signature can be completed later. The
 * full constructor rebuilds the CMS structure from stored bytes and marks the signer prepared.
 * PrepareDocumentUseHash feeds an already computed hash into the base class's PrepareDocument.
 */
using System.Collections.Generic;
using System.Security.Cryptography.X509Certificates;
using Org.BouncyCastle.Cms;
using Org.BouncyCastle.X509;
using pdftron.SDF;

namespace Ralnoria.Pal.Precomputed
{
    /// <summary>
    /// Represents an external PKCS#7 signer that uses Adobe.PPKLite for the operations.
    /// For information on the Adobe.PPKLite encodings, see the following URL:
    /// http://www.adobe.com/devnet-docs/acrobatetk/tools/DigSigCryptoGuide/ppklite.html#id&#61;G2
    /// </summary>
    public class AdobePkcs7ExternalSigner : Pkcs7ExternalSigner 
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="AdobePkcs7ExternalSigner"/> class.
        /// </summary>
        public AdobePkcs7ExternalSigner()
        {
        }

        /// <summary>
        /// Restores a signer from saved data. encoded is parsed as CMS signed data, the digest enum
        /// is mapped through IPkcs7Signer.MapSignatureAlgorithms, and Prepared is set to true up
        /// front.
        /// </summary>
        public AdobePkcs7ExternalSigner(byte[] encoded, Digest.DigestAlgorithms signatureAlgorithm, byte[] hashToSign, X509Certificate2 signingCertificate, List<X509Certificate2> rootCertificates)
        {
            this.Prepared = true;
            this.DummyCms = new CmsSignedData(encoded);
            this.SignatureAlgorithm = IPkcs7Signer.MapSignatureAlgorithms(signatureAlgorithm);
            Configuration = new Pkcs7Configuration()
            {
                RootCertificateChain = rootCertificates,
                SigningCertificate = signingCertificate
            };

            HashToSign = hashToSign;
        }

        /// <summary>
        /// Lets the document prepare and returns the hashing bytes to be signed.
        /// </summary>
        /// <param name="hash">The hash.</param>
        /// <param name="configuration">The configuration.</param>
        /// <returns></returns>
        public byte[] PrepareDocumentUseHash(byte[] hash, Pkcs7Configuration configuration)
        {
            // The hash bytes are wrapped in a ByteContentProcessable so PrepareDocument receives
            // them as its content. Its result is returned unchanged.
            return this.PrepareDocument(new ByteContentProcessable(hash), configuration);
        }
    }
}
