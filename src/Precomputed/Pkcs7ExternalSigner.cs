/*
 * Produces a CMS signed-data container whose signature value comes from an outside signer.
 * PrepareDocument signs the content locally through IPkcs7Signer.Sign to get a complete dummy
 * container, and FinalizePreparing digests its DER-encoded signed attributes into the hash that is
 * handed out for signing. DummyCms, HashToSign, IsEcdsaSig, Configuration and the Prepared flag
 * carry that state to the second round. FinalizeDocument checks the returned signature against
 * HashToSign with the signing certificate, then swaps it into the signer, sets the signer
 * identifier, and attaches the certificate chain and an optional timestamp. The static
 * Prepare/Finalize pairs let both rounds run on different instances through a
 * CmsPreparationResult, and the add-signature pair merges the new signer into an existing
 * container.
 */
using System.Collections;
using System.Runtime.InteropServices;
using System.Security.Cryptography.X509Certificates;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.Cms;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Cms;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Operators;
using Org.BouncyCastle.Math;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.X509;
using Org.BouncyCastle.X509.Store;

namespace Ralnoria.Pal.Precomputed;

/// <summary>
///     This class allows to sign a file via an external signature. Stage 1: Prepare the file by calling PrepareDocument
///     -> the hash will be returned
///     Stage 2: Create an Pkcs7ExternalSigner instance using the hash.
///     Stage 3: Call FinalizeDocument with the external signature on the previous created Pkcs7ExternalSigner instance
///     -> final document
/// </summary>
public class Pkcs7ExternalSigner : IPkcs7Signer
{
    /// <summary>
    /// Container from the prepare round; its signer holds the signed attributes that were hashed
    /// and a placeholder signature value that FinalizeDocument replaces.
    /// </summary>
    protected CmsSignedData DummyCms;
    /// <summary>
    /// Digest of the encoded signed attributes; FinalizeDocument verifies the external signature
    /// against exactly these bytes.
    /// </summary>
    protected byte[] HashToSign;
    /// <summary>
    /// Set in the second branch of PrepareDocument; switches verification to EcCertificateSigner
    /// and re-encodes the signature value as a DER SEQUENCE.
    /// </summary>
    protected bool IsEcdsaSig;

    /// <summary>
    /// Guard for FinalizeDocument, set by FinalizePreparing or by FinalizeSignature when state is
    /// restored from a preparation result.
    /// </summary>
    protected bool Prepared;
    protected Pkcs7Configuration Configuration;

    /// <summary>
    ///     Final stage: Call this method to finalize the document. This step does not check if the document has been
    ///     changed in the mean time.
    /// </summary>
    /// <param name="signature">received from the external hasher</param>
    /// <returns>signed cms signed data object in encoded form</returns>
    public byte[] FinalizeDocument(byte[] signature)
    {
        // Finalizes without adding a timestamp attribute.
        return FinalizeDocument(signature, null);
    }

    /// <summary>
    ///     Final stage: Call this method to finalize the document. This step does not check if the document has been
    ///     changed in the mean time.
    /// </summary>
    /// <param name="signature">received from the external hasher</param>
    /// <param name="timestampConfiguration">optional timestamp data that will be added as a timestamp signature attribute</param>
    /// <returns>signed cms signed data object in encoded form</returns>
    public byte[] FinalizeDocument(byte[] signature, SignatureTimestampConfiguration timestampConfiguration)
    {
        // Both the flag and the container are checked because FinalizeSignature restores them
        // separately from a preparation result.
        if (!Prepared || DummyCms == null) throw new InvalidOperationException($"Please call {nameof(PrepareDocument)} first");
        if (signature == null) throw new ArgumentNullException(nameof(signature));

        bool verificationSucceeded;

        // SignatureAlgorithm must already be set by PrepareDocument(byte[]) or FinalizeSignature;
        // the mapped digest is only used by the RSA check.
        var digestAlg = Digest.MapOidToDigestAlgorithm(SignatureAlgorithm);
        if (IsEcdsaSig)
        {
            // The ECDSA signature bytes are wrapped in SplitKeyPair, whose GetSigR and GetSigS
            // parts are also used for the encoding below.
            var sigVal = new SplitKeyPair(signature);
            var signerECDSAHelper = new EcCertificateSigner(Configuration.SigningCertificate);
            verificationSucceeded = signerECDSAHelper.VerifyECDSASignature(HashToSign, sigVal);
        }
        else
        {
            var signerRsaHelper = new RsaSigner(Configuration.SigningCertificate);
            verificationSucceeded = signerRsaHelper.VerifyDataByHash(HashToSign, signature, digestAlg);
        }

        // Verification runs before anything is written, so a signature over another hash or made
        // with another key never ends up in the container.
        if (!verificationSucceeded)
            throw new ArgumentException("Unable to verify signature against the hash with the provided signing certificate");

        // CMS stores an ECDSA value as a DER SEQUENCE of two INTEGERs; BigInteger(1, bytes) reads
        // each part as unsigned, so a leading 1 bit does not make it negative.
        if (IsEcdsaSig)
        {
            var ecdsaSigToConvert = new SplitKeyPair(signature);
            signature = new DerSequence(new Asn1Encodable[]
            {
                new DerInteger(new BigInteger(1, ecdsaSigToConvert.GetSigR())),
                new DerInteger(new BigInteger(1, ecdsaSigToConvert.GetSigS()))
            }).GetDerEncoded();
        }

        var bcCert = DotNetUtilities.FromX509Certificate(Configuration.SigningCertificate);
        Org.BouncyCastle.Cms.SignerInformationStore signerInformationStore = null;
        // Each signer is rebuilt with the external signature; the store is recreated on every
        // pass, so it keeps only the signer from the last pass.
        foreach (SignerInformation signer in DummyCms.GetSignerInfos().GetSigners())
        {
            var sigSignerinfo = signer.ToSignerInfo();
            Asn1OctetString signatureAsn1OctetString = new DerOctetString(signature);

            //set Issuer/serial number
            var tbsCert = TbsCertificateStructure.GetInstance(Asn1Object.FromByteArray(bcCert.GetTbsCertificate()));
            // The signer identifier is set to the issuer and serial of the real signing
            // certificate, since the dummy signer may have been created with the certificate from
            // RsaKeyProvider.
            var issuerSerial = new IssuerAndSerialNumber(tbsCert.Issuer, tbsCert.SerialNumber.Value);
            var encodableIssuer = new SignerIdentifier(issuerSerial);

            //new signerinfo, that contains the signature
            var newSignerInfo = new Org.BouncyCastle.Asn1.Cms.SignerInfo(
                encodableIssuer,
                sigSignerinfo.DigestAlgorithm,
                sigSignerinfo.AuthenticatedAttributes,
                sigSignerinfo.DigestEncryptionAlgorithm,
                signatureAsn1OctetString,
                sigSignerinfo.UnauthenticatedAttributes);

            var dummySignedData = SignedData.GetInstance(DummyCms.ContentInfo.Content);
            var newSigner = new CmsSignedData(DummyCms.SignedContent, new ContentInfo(CmsObjectIdentifiers.SignedData, new SignedData(dummySignedData.DigestAlgorithms,
                dummySignedData.EncapContentInfo, dummySignedData.Certificates, dummySignedData.CRLs, new DerSet(newSignerInfo)))).GetSignerInfos().GetSigners().Cast<SignerInformation>().First();

            // Timestamping runs after the real signature is in place, so whatever it derives from
            // the signer sees the final value.
            if (timestampConfiguration != null) newSigner = IPkcs7Signer.TimestampSingleSignerInformation(newSigner, timestampConfiguration);
            
            var listForSignerInfo = new ArrayList
            {
                newSigner
            };
            signerInformationStore = new Org.BouncyCastle.Cms.SignerInformationStore(listForSignerInfo);
        }

       
        // ReplaceSigners keeps the content and other fields of the dummy container and exchanges
        // only the signer infos.
        var newSignedData = Org.BouncyCastle.Cms.CmsSignedData.ReplaceSigners(DummyCms, signerInformationStore);

        //cert list
        var certList = new ArrayList();
        // The signing certificate comes first, followed by the chain in its given order; the dummy
        // container's certificates are replaced, not kept.
        certList.Add(bcCert);

        if (Configuration.RootCertificateChain != null)
        {
            foreach (var certificate in Configuration.RootCertificateChain)
            {
                var bcRootCert = DotNetUtilities.FromX509Certificate(certificate);
                certList.Add(bcRootCert);
            }
        }

        var newCertList = X509StoreFactory.Create("CERTIFICATE/COLLECTION", new X509CollectionStoreParameters(certList));

        //add both certificates
        newSignedData = Org.BouncyCastle.Cms.CmsSignedData.ReplaceCertificatesAndCrls(newSignedData, newCertList, null, null);

        return IPkcs7Signer.EncodeSignedCms(newSignedData);
    }

    /// <summary>
    ///     Signs the document and stops at the point where a sign operation is needed for computing the signature.
    /// </summary>
    /// <param name="data">cms data</param>
    /// <param name="configuration">signing configuration</param>
    /// <returns>hash of signed attributes that should be signed by the external hasher</returns>
    protected byte[] PrepareDocument(CmsProcessable data, Pkcs7Configuration configuration)
    {
        // Stored for FinalizeDocument, which reads the signing certificate and chain from it.
        Configuration = configuration ?? throw new ArgumentNullException(nameof(configuration));

        // OCSP responses and CRL data go into the signed attributes only when AdobeSignature is
        // set; otherwise both are passed as null.
        var signedAttributes = GetSignedAttributes(configuration.AdobeSignature ? configuration.OcspResponses : null,
            configuration.AdobeSignature ? configuration.CrlData : null,
            configuration.LocalTime,
            configuration.SigningCertificate);

        // The branch is chosen by the public key OID of the signing certificate: the first signs
        // with the RsaKeyProvider key, the second marks the signature as ECDSA.
        var signerPublicKeyType = configuration.SigningCertificate.PublicKey.Oid.Value;
        if (signerPublicKeyType.Equals("1.2.840.113549.1.1.1"))
        {
            // The dummy signature uses the key and certificate from RsaKeyProvider;
            // FinalizeDocument later replaces both the signature value and the signer identifier.
            DummyCms = IPkcs7Signer.Sign(RsaKeyProvider.GetX509Cert(), RsaKeyProvider.GetPrivateKey(), data, signedAttributes, Configuration);
        }
        else if (signerPublicKeyType.Equals("1.2.840.10045.2.1"))
        {
            IsEcdsaSig = true;

            // The real certificate goes into the dummy container with a key pair generated on the
            // spot, because FinalizeDocument replaces the signature value and only the signed
            // attributes and their hash carry over.
            var bcCert = DotNetUtilities.FromX509Certificate(Configuration.SigningCertificate);

            var keyPairGen = GeneratorUtilities.GetKeyPairGenerator("ECDSA");

            keyPairGen.Init(new KeyGenerationParameters(new SecureRandom(), 239));
            DummyCms = IPkcs7Signer.Sign(bcCert, keyPairGen.GenerateKeyPair(), data, signedAttributes, Configuration);
        }

        // FinalizePreparing sets Prepared and HashToSign, so it must run after DummyCms has been
        // built.
        return FinalizePreparing();
    }

    /// <summary>
    ///     Signs the document and stops at the point where a sign operation is needed for computing the signature.
    /// </summary>
    /// <param name="data">cms data</param>
    /// <param name="configuration">signing configuration</param>
    /// <returns>hash of signed attributes that should be signed by the external hasher</returns>
    public byte[] PrepareDocument(byte[] data, Pkcs7Configuration configuration)
    {
        if (data == null) throw new ArgumentNullException(nameof(data));
        // Set here, not in the protected overload; the static PrepareSignature skips it because
        // FinalizeSignature sets it again on the instance that finalizes.
        SignatureAlgorithm = IPkcs7Signer.MapSignatureAlgorithms(configuration.HashAlgorithm);

        return PrepareDocument(new CmsProcessableByteArray(data), configuration);
    }

    protected byte[] FinalizePreparing()
    {
        // If DummyCms has no signers, hash stays null and null is stored as HashToSign.
        byte[] hash = null;
        foreach (SignerInformation signer in DummyCms.GetSignerInfos().GetSigners())
        {
            // When signed attributes are present, a CMS signature covers their DER encoding, so
            // this digest is the value the external signer must sign.
            var encodedSignedAttributes = signer.GetEncodedSignedAttributes();

            //hash the encoded content
            var digest = DigestUtilities.GetDigest(signer.DigestAlgOid);
            digest.BlockUpdate(encodedSignedAttributes, 0, encodedSignedAttributes.Length);
            hash = DigestUtilities.DoFinal(digest);
        }

        Prepared = true;
        HashToSign = hash;
        return hash;
    }

    /// <summary>
    ///     Prepare signature using the provided data.
    ///     Call FinalizeDocument with the signature from the hash to finalize the whole process.
    /// </summary>
    /// <param name="data">data to be signed</param>
    /// <param name="configuration">signature configuration</param>
    /// <returns>preparation result</returns>
    public static CmsPreparationResult PrepareSignature(byte[] data, Pkcs7Configuration configuration)
    {
        // This instance only builds the container; its state travels back through the result, not
        // through the instance.
        var externalSigner = new Pkcs7ExternalSigner();
        var hash = externalSigner.PrepareDocument(new CmsProcessableByteArray(data), configuration);

        return new CmsPreparationResult
        {
            Hash = hash,
            PreparedCms = externalSigner.GetPreparedCms(),
            SigningCertificate = configuration.SigningCertificate,
            HashAlgorithm = configuration.HashAlgorithm
        };
    }

    /// <summary>
    ///     Finalize the signature of the source data provided to prepare signature.
    /// </summary>
    /// <param name="preparationResult">preparation result from prepare signature</param>
    /// <param name="signature">the signed hash</param>
    /// <param name="rootCertificates">the remaining certificate chain</param>
    /// <returns>signed cms data object in encoded form</returns>
    public static byte[] FinalizeSignature(CmsPreparationResult preparationResult, byte[] signature, List<X509Certificate2> rootCertificates,
        SignatureTimestampConfiguration timestampConfiguration)
    {
        // Restores the prepare-round state into a new instance; the configuration gets only the
        // chain and signing certificate, which is all FinalizeDocument reads from it.
        var externalSigner = new Pkcs7ExternalSigner
        {
            DummyCms = new CmsSignedData(preparationResult.PreparedCms),
            Prepared = true,
            HashToSign = preparationResult.Hash,
            IsEcdsaSig = preparationResult.SigningCertificate.PublicKey.Oid.Value == SignatureAlgorithmIdentifier.Ecdsa,
            Configuration = new Pkcs7Configuration
            {
                RootCertificateChain = rootCertificates,
                SigningCertificate = preparationResult.SigningCertificate
            },
            SignatureAlgorithm = IPkcs7Signer.MapSignatureAlgorithms(preparationResult.HashAlgorithm)
        };

        return externalSigner.FinalizeDocument(signature, timestampConfiguration);
    }

    /// <summary>
    ///     Signs the provided CMS object and stops at the point where a sign operation is needed for computing the signature.
    /// </summary>
    /// <param name="cmsObject">existing cms signed data object</param>
    /// <param name="configuration">signing configuration</param>
    /// <returns>preparation result</returns>
    public static CmsPreparationResult PrepareAddSignatureToExistingCmsObject(byte[] cmsObject, Pkcs7Configuration configuration)
    {
        if (cmsObject == null) throw new ArgumentNullException(nameof(cmsObject));
        // The existing signatures are not touched here; only the content they cover is extracted.
        var existingCmsSignedData = new CmsSignedData(cmsObject);

        byte[] signatureExistingSignedData;
        using (var memStream = new MemoryStream())
        {
            // Writing the signed content yields its bytes, so the new signature covers the same
            // content as the existing signers.
            existingCmsSignedData.SignedContent.Write(memStream);
            memStream.Flush();
            signatureExistingSignedData = memStream.ToArray();
        }

        return PrepareSignature(signatureExistingSignedData, configuration);
    }

    public byte[] GetPreparedCms()
    {
        // Encodes the dummy container, including its placeholder signature; needs a prior
        // PrepareDocument so that DummyCms is set.
        return DummyCms.GetEncoded();
    }

    /// <summary>
    ///     Finalize the signature of the source data provided to prepare signature.
    /// </summary>
    /// <param name="preparationResult">preparation result from prepare signature</param>
    /// <param name="originalCms">cms object provided to prepare signature</param>
    /// <param name="signature">the signed hash</param>
    /// <param name="rootCertificates">the remaining certificate chain</param>
    /// <returns>signed cms signed data object in encoded form</returns>
    public static byte[] FinalizeAddSignatureToExistingCmsObject(CmsPreparationResult preparationResult, byte[] originalCms, byte[] signature,
        List<X509Certificate2> rootCertificates, SignatureTimestampConfiguration timestampConfiguration)
    {
        // The new container is complete before merging, so its signer already holds the real
        // signature and the optional timestamp.
        var newCms = FinalizeSignature(preparationResult, signature, rootCertificates, timestampConfiguration);
        return MergeCms(originalCms, newCms);
    }

    /// <summary>
    /// Accumulator passed by ref through MergeSignature; both lists are filled in call order.
    /// </summary>
    [StructLayout(LayoutKind.Auto)]
    private struct SignerCollection
    {
        public ArrayList Signers;
        public IList Certificates;
    }

    private static byte[] MergeCms(byte[] originalCmsSignedData, byte[] newCmsSignedData)
    {
        // originalContainer becomes the base of the result, so its content and
        // CRLs are kept.
        var originalContainer = new CmsSignedData(originalCmsSignedData);
        var newContainer = new CmsSignedData(newCmsSignedData);

        var listStruct = new SignerCollection
        {
            Signers = new ArrayList(),
            Certificates = new ArrayList()
        };

        // The new container is read first, so its signer and certificates come before the existing
        // ones; duplicate certificates across both containers are not removed.
        MergeSignature(newContainer, ref listStruct);
        MergeSignature(originalContainer, ref listStruct);

        var newSignerStore = new SignerInformationStore(listStruct.Signers);
        var signedData = CmsSignedData.ReplaceSigners(originalContainer, newSignerStore);
        // The merged certificate list replaces both containers' certificates, while the CRLs are
        // taken from the original container only.
        var newCertList = X509StoreFactory.Create("CERTIFICATE/COLLECTION",
            new X509CollectionStoreParameters(listStruct.Certificates));

        //add both certificates
        signedData = CmsSignedData.ReplaceCertificatesAndCrls(signedData, newCertList, originalContainer.GetCrls("Collection"), null);

        return signedData.GetEncoded();
    }

    private static void MergeSignature(CmsSignedData cms, ref SignerCollection signers)
    {
        signers.Signers.AddRange(cms.GetSignerInfos().GetSigners());
        // GetMatches(null) returns every certificate in the store.
        var certs = cms.GetCertificates("Collection").GetMatches(null);
        foreach (var cert in certs) signers.Certificates.Add(cert);
    }
}
