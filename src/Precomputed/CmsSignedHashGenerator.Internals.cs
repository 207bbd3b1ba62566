/*
 * The generator's own certificate, CRL, signer and digest lists, and the helpers and SignerEntry
 * half that Generate uses, written on BouncyCastle's public API. Content given as a
 * ByteContentProcessable is taken as the message digest itself.
 */
using System.Collections;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.Cms;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Cms;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.X509;
using Org.BouncyCastle.X509.Store;

namespace Ralnoria.Pal.Precomputed;

public partial class CmsSignedHashGenerator
{
    /// <summary>
    /// Certificates are kept as their ASN.1 structures, so CreateBerSetFromList can cast them to
    /// Asn1Encodable when it builds the CMS certificate set.
    /// </summary>
    private readonly IList _certs = new ArrayList();
    private readonly IList _crls = new ArrayList();
    private readonly IList _signers = new ArrayList();
    private readonly IDictionary _digests = new Hashtable();

    /// <summary>
    /// Declared with new, so it hides the base method: only calls made through a
    /// CmsSignedHashGenerator-typed reference fill _certs. Every certificate the store returns for
    /// a null selector is added, duplicates included.
    /// </summary>
    public new void AddCertificates(IX509Store certStore)
    {
        foreach (X509Certificate certificate in certStore.GetMatches(null))
            _certs.Add(certificate.CertificateStructure);
    }

    /// <summary>
    /// Names the signer by issuer name and serial number, not by subject key identifier.
    /// </summary>
    private static SignerIdentifier GetSignerIdentifier(X509Certificate cert) =>
        new SignerIdentifier(new IssuerAndSerialNumber(cert.IssuerDN, cert.SerialNumber));

    private static class CmsUtilities
    {
        /// <summary>
        /// Wraps the list in a BER set; an element that is not Asn1Encodable fails the cast.
        /// </summary>
        internal static Asn1Set CreateBerSetFromList(IList elements) => new BerSet(Asn1EncodableVector.FromEnumerable(elements.Cast<Asn1Encodable>()));
    }

    private sealed class CmsSignedHelper
    {
        internal static readonly CmsSignedHelper Instance = new CmsSignedHelper();

        /// <summary>
        /// Example: an EC key with SHA-256 (2.16.840.1.101.3.4.2.1) gives "SHA256withECDSA", whose
        /// OID is 1.2.840.10045.4.3.2. RSA keys get EncryptionRsa whatever the digest, and other
        /// key types throw.
        /// </summary>
        internal string GetEncOid(AsymmetricKeyParameter key, string digestOID)
        {
            if (key is RsaKeyParameters) return EncryptionRsa;
            if (key is ECPrivateKeyParameters) return SignerUtilities.GetObjectIdentifier(GetDigestAlgName(digestOID) + "withECDSA").Id;
            throw new ArgumentException("Unknown algorithm in CmsSignedGenerator.GetEncOid");
        }

        /// <summary>
        /// BouncyCastle names like "SHA-256" lose their hyphen and become "SHA256"; an OID it
        /// doesn't know is returned unchanged.
        /// </summary>
        internal string GetDigestAlgName(string digestOID) =>
            DigestUtilities.GetAlgorithmName(new DerObjectIdentifier(digestOID))?.Replace("-", string.Empty) ?? digestOID;

        /// <summary>
        /// Every OID under the X9.62 arc 1.2.840.10045 counts as ECDSA.
        /// </summary>
        internal string GetEncryptionAlgName(string encOID) =>
            encOID == EncryptionRsa ? "RSA" : encOID.StartsWith("1.2.840.10045.") ? "ECDSA" : encOID;

        /// <summary>
        /// Fills in DER NULL parameters when the identifier has none, and leaves set parameters as
        /// they are.
        /// </summary>
        internal AlgorithmIdentifier FixAlgID(AlgorithmIdentifier algId) =>
            algId.Parameters == null ? new AlgorithmIdentifier(algId.Algorithm, DerNull.Instance) : algId;
    }

    private sealed partial class SignerEntry
    {
        internal AlgorithmIdentifier GetDigestAlgorithmID() => new AlgorithmIdentifier(new DerObjectIdentifier(digestOID), DerNull.Instance);

        internal SignerInfo ToSignerInfo(DerObjectIdentifier contentType, CmsProcessable content, SecureRandom random, bool removeSigningTime)
        {
            var generator = (CmsSignedHashGenerator)outer;
            var digAlgId = GetDigestAlgorithmID();
            byte[] hash;
            // Bytes from ByteContentProcessable are taken as the finished digest, so they must be
            // the output of the digestOID algorithm. Any other content is read whole into memory
            // and hashed here, and null content hashes as empty input.
            if (content is ByteContentProcessable)
            {
                hash = (byte[])content.GetContent();
            }
            else
            {
                using var contentBytes = new MemoryStream();
                content?.Write(contentBytes);
                hash = DigestUtilities.CalculateDigest(digestOID, contentBytes.ToArray());
            }

            // Every byte written to the calculator's stream is signed. The signature is collected
            // only after the using block has closed the stream.
            var calculator = contentSigner.CreateCalculator();
            Asn1Set signedAttr = null;
            using (var sigStream = calculator.Stream)
            {
                // With signed attributes, the signature covers their DER set, which carries the
                // message digest from hash. Without them, it covers the content bytes themselves.
                if (signedGen != null)
                {
                    var signed = signedGen.GetAttributes(generator.GetBaseParameters(contentType, digAlgId, hash));
                    // Drops the signing-time attribute that the table generator added, when asked.
                    if (removeSigningTime) signed = signed.Remove(CmsAttributes.SigningTime);
                    signedAttr = generator.GetAttributeSet(signed);
                    var encoded = signedAttr.GetEncoded(Asn1Encodable.Der);
                    sigStream.Write(encoded, 0, encoded.Length);
                }
                else
                {
                    content?.Write(sigStream);
                }
            }
            var sigBytes = ((IBlockResult)calculator.GetResult()).Collect();

            Asn1Set unsignedAttr = null;
            if (unsignedGen != null)
            {
                // The unsigned attribute generator also gets the signature value, as a copy, so
                // sigBytes stays as computed.
                var parameters = generator.GetBaseParameters(contentType, digAlgId, hash);
                parameters[CmsAttributeTableParameter.Signature] = sigBytes.Clone();
                unsignedAttr = generator.GetAttributeSet(unsignedGen.GetAttributes(parameters));
            }

            var encOid = new DerObjectIdentifier(encOID);
            // ECDSA algorithm identifiers are written with no parameters, all others with DER
            // NULL.
            var encAlgId = encOID.StartsWith("1.2.840.10045.") ? new AlgorithmIdentifier(encOid) : new AlgorithmIdentifier(encOid, DerNull.Instance);
            return new SignerInfo(signerIdentifier, digAlgId, signedAttr, encAlgId, new DerOctetString(sigBytes), unsignedAttr);
        }
    }
}
