/*
 * Builds CMS SignedData on top of BouncyCastle's CmsSignedDataGenerator, keeping its own list of
 * SignerEntry objects. Each AddSigner overload works out the signer identifier and the encryption
 * OID, then queues a SignerEntry. Generate combines SignerInformation objects already held in the
 * base class's signer list with one SignerInfo from each queued entry, passing RemoveSigningTime
 * to each. It then adds any certificates and CRLs held by the base class and, if asked, the
 * encapsulated content. Certificates, CRLs and signers must therefore all be added before Generate
 * is called.
 */
#region

using System.Collections;
using System.IO;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.Cms;
using Org.BouncyCastle.Cms;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Operators;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.Security.Certificates;
using Org.BouncyCastle.X509;

#endregion

namespace Ralnoria.Pal.Precomputed;

public partial class CmsSignedHashGenerator : CmsSignedDataGenerator {
    /// <summary>
    /// Shared instance used to turn OIDs into algorithm names and to derive encryption OIDs.
    /// </summary>
    private static readonly CmsSignedHelper Helper = CmsSignedHelper.Instance;

    /// <summary>
    /// Entries added through these overloads live only in this list and are read only by this
    /// class's Generate.
    /// </summary>
    private readonly IList _signerInfs = new ArrayList();

    public CmsSignedHashGenerator()
    {
    }

    /// <summary>
    /// Passed on to every SignerEntry.ToSignerInfo call during Generate.
    /// </summary>
    public bool RemoveSigningTime { get; set; }

    public void AddSigner(
        AsymmetricKeyParameter privateKey,
        X509Certificate cert,
        string digestOID)
    {
        // The encryption OID is derived from the private key's type and the digest OID, then the
        // four-argument overload is used.
        AddSigner(privateKey, cert, Helper.GetEncOid(privateKey, digestOID), digestOID);
    }

    public void AddSigner(
        AsymmetricKeyParameter privateKey,
        X509Certificate cert,
        string encryptionOID,
        string digestOID)
    {
        // Uses the default signed attribute generator, no unsigned attributes and no base signed
        // table.
        AddSigner(
            privateKey,
            GetSignerIdentifier(cert),
            encryptionOID,
            digestOID,
            new DefaultSignedAttributeTableGenerator(),
            null,
            null);
    }

    public void AddSigner(
        AsymmetricKeyParameter privateKey,
        X509Certificate cert,
        string digestOID,
        CmsAttributeTableGenerator signedAttrGen,
        CmsAttributeTableGenerator unsignedAttrGen)
    {
        // Like the four-argument form, but with caller-supplied attribute generators.
        AddSigner(privateKey, cert, Helper.GetEncOid(privateKey, digestOID), digestOID, signedAttrGen, unsignedAttrGen);
    }

    public void AddSigner(
        AsymmetricKeyParameter privateKey,
        X509Certificate cert,
        string encryptionOID,
        string digestOID,
        CmsAttributeTableGenerator signedAttrGen,
        CmsAttributeTableGenerator unsignedAttrGen)
    {
        AddSigner(
            privateKey,
            GetSignerIdentifier(cert),
            encryptionOID,
            digestOID,
            signedAttrGen,
            unsignedAttrGen,
            null);
    }

    private void AddSigner(
        AsymmetricKeyParameter key,
        SignerIdentifier signerIdentifier,
        string encryptionOID,
        string digestOID,
        CmsAttributeTableGenerator signedAttrGen,
        CmsAttributeTableGenerator unsignedAttrGen,
        AttributeTable baseSignedTable)
    {
        // Entries are kept in the order they were added, and their SignerInfos follow the
        // pre-existing signers in that order.
        _signerInfs.Add(new SignerEntry(this, key, signerIdentifier, digestOID, encryptionOID, signedAttrGen,
            unsignedAttrGen, baseSignedTable));
    }

    /// <summary>
    ///     generate a signed object that for a CMS Signed Data object using the given content type.
    /// </summary>
    public CmsSignedData Generate(
        string signedContentType,
        CmsProcessable content,
        bool encapsulate)
    {
        var digestAlgs = new Asn1EncodableVector();
        var signerInfos = new Asn1EncodableVector();

        // The digest state from an earlier call is cleared, so repeated Generate calls on one
        // instance start fresh.
        _digests.Clear(); // clear the current preserved digest state

        // add the precomputed direct signer information
        foreach (SignerInformation signer in _signers) {
            // Pre-existing signers come first; their digest algorithm identifier is normalised by
            // FixAlgID before it is added.
            digestAlgs.Add(Helper.FixAlgID(signer.DigestAlgorithmID));
            signerInfos.Add(signer.ToSignerInfo());
        }

        // add the generated SignerInfo objects
        var sigOid = signedContentType == null ? null : new DerObjectIdentifier(signedContentType);

        // add the SignerInfo objects
        foreach (SignerEntry signer in _signerInfs)
            try {
                digestAlgs.Add(signer.GetDigestAlgorithmID());
                // A null signedContentType gives a null content type OID here and in the
                // ContentInfo below.
                signerInfos.Add(signer.ToSignerInfo(sigOid, content, rand, RemoveSigningTime));
            }
            catch (IOException e) {
                // Only these four exception types are converted to CmsException; any other
                // exception from an entry propagates unchanged.
                throw new CmsException("encoding error.", e);
            }
            catch (InvalidKeyException e) {
                throw new CmsException("key inappropriate for signature.", e);
            }
            catch (SignatureException e) {
                throw new CmsException("error creating signature.", e);
            }
            catch (CertificateEncodingException e) {
                throw new CmsException("error creating sid.", e);
            }

        Asn1Set certs = null;
        // The optional certificate and CRL sets are left out entirely when nothing was added.
        if (_certs.Count != 0) certs = CmsUtilities.CreateBerSetFromList(_certs);

        Asn1Set crls = null;
        if (_crls.Count != 0) crls = CmsUtilities.CreateBerSetFromList(_crls);

        Asn1OctetString octs = null;
        // With encapsulate true but null content, an empty octet string is embedded. With
        // encapsulate false, the content is left out and the signature is detached.
        if (encapsulate) {
            var bOut = new MemoryStream();

            if (content != null)
                try {
                    content.Write(bOut);
                }
                catch (IOException e) {
                    throw new CmsException("encapsulation error.", e);
                }

            octs = new BerOctetString(bOut.ToArray());
        }

        var contentInfo = new ContentInfo(sigOid, octs);
        var sd = new SignedData(new DerSet(digestAlgs), contentInfo, certs, crls,
            new DerSet(signerInfos));
        // The SignedData is wrapped in an outer ContentInfo tagged with the signed-data OID.
        var signedData = new ContentInfo(CmsObjectIdentifiers.SignedData, sd);

        // The original content is kept alongside the encoded structure.
        return new CmsSignedData(content, signedData);
    }

    /// <summary>
    /// Uses the base class's Data content type for plain data.
    /// </summary>
    public CmsSignedData Generate(CmsProcessable content, bool encapsulate) => Generate(Data, content, encapsulate);

    private sealed partial class SignerEntry {
        /// <summary>
        /// Kept for the attribute generators; null for entries added through the public overloads.
        /// </summary>
        private readonly AttributeTable baseSignedTable;
        private readonly ISignatureFactory contentSigner;
        private readonly string digestOID;
        private readonly string encOID;
        /// <summary>
        /// The generator that created this entry.
        /// </summary>
        private readonly CmsSignedGenerator outer;
        private readonly SignerIdentifier signerIdentifier;
        private readonly CmsAttributeTableGenerator signedGen;
        private readonly CmsAttributeTableGenerator unsignedGen;

        internal SignerEntry(
            CmsSignedGenerator outer,
            AsymmetricKeyParameter key,
            SignerIdentifier signerIdentifier,
            string digestOID,
            string encOID,
            CmsAttributeTableGenerator signedGen,
            CmsAttributeTableGenerator unsignedGen,
            AttributeTable baseSignedTable)
        {
            // Builds a name such as "SHA256withRSA" from the digest name "SHA256" and the
            // encryption name "RSA".
            var digestName = Helper.GetDigestAlgName(digestOID);
            var signatureName = digestName + "with" + Helper.GetEncryptionAlgName(encOID);

            this.outer = outer;
            // The signature factory is created once per entry and holds the private key until
            // signing.
            contentSigner = new Asn1SignatureFactory(signatureName, key);
            this.signerIdentifier = signerIdentifier;
            this.digestOID = digestOID;
            this.encOID = encOID;
            this.signedGen = signedGen;
            this.unsignedGen = unsignedGen;
            this.baseSignedTable = baseSignedTable;
        }
    }
}
