/*
 * Builds CMS signed data for PDF signatures with BouncyCastle, and adds RFC 3161 signature
 * timestamps to existing CMS signatures. Signing converts a .NET RSA or DSA key into a
 * BouncyCastle key pair and builds the signed attributes through GetSignedAttributes: Adobe
 * revocation information, signing time and SigningCertificateV2. It can also attach CRLs and OCSP
 * responses as an unsigned attribute, and places the signing certificate and its chain in the
 * certificate store. Timestamping decodes the CMS bytes and hashes the signature value of each
 * chosen signer. It asks the configured requester for a token, appends that token as an unsigned
 * attribute and re-encodes the whole structure as DER. All helpers are static and share no state.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.Cms;
using Org.BouncyCastle.Asn1.Ess;
using Org.BouncyCastle.Asn1.Pkcs;
using Org.BouncyCastle.Asn1.Tsp;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.X509.Store;
using Org.BouncyCastle.Cms;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Math;
using Org.BouncyCastle.X509;
using X509Certificate = Org.BouncyCastle.X509.X509Certificate;
using AttributeTable = Org.BouncyCastle.Asn1.Cms.AttributeTable;

namespace Ralnoria.Pal.Precomputed {
    /// <summary>
    /// Class used to generate a PKCS7 signature
    /// </summary>
    public abstract class IPkcs7Signer {
        /// <summary>
        /// The OID for the Adobe Revocation Information attribute
        /// </summary>
        public const string ADOBE_REVOCATION_INFORMATION = "1.2.840.113583.1.1.8";

        /// <summary>
        /// The signature algorithm
        /// </summary>
        protected string SignatureAlgorithm;

        /// <summary>
        /// OID for the SigningCertificateV2 field
        /// </summary>
        public static readonly DerObjectIdentifier SigningCertificateV2 = PkcsObjectIdentifiers.IdAASigningCertificateV2;

        /// <summary>
        /// Timestamps a PKCS7 signature by adding a signature timestamp to all internal signer informations
        /// </summary>
        /// <param name="signedCms">The PKCS7-termed signed CMS object</param>
        /// <param name="timestampConfiguration">The signature timestamp configuration (see member description)</param>
        /// <returns>A DER-encoded byte array of the signature</returns>
        public static byte[] TimestampAllPkcs7Signatures(byte[] signedCms, SignatureTimestampConfiguration timestampConfiguration) {
            if (signedCms == null)
                throw new ArgumentNullException("signedCms");

            if (timestampConfiguration?.TimestampRequester == null)
                throw new ArgumentNullException("timestampConfiguration");

            CmsSignedData data;

            try {
                data = new CmsSignedData(signedCms);
            } catch (Exception e) {
                throw new ArgumentException("Couldn't decode CMS");
            }

            // Every signer is replaced by its timestamped copy, so one failed timestamp request
            // aborts the whole call and no partial result is returned.
            ArrayList signers = new ArrayList();

            foreach (SignerInformation signer in data.GetSignerInfos().GetSigners()) {
                try {
                    SignerInformation ksignerInformation = TimestampSingleSignerInformation(signer, timestampConfiguration);
                    signers.Add(ksignerInformation);
                } catch (Exception e) {
                    throw;
                }
            }

            // ReplaceSigners returns a new CmsSignedData that carries the updated signer store and
            // keeps the rest of the decoded structure.
            data = CmsSignedData.ReplaceSigners(data, new SignerInformationStore(signers));

            // The result is re-encoded as DER rather than returned in whatever encoding the
            // generator produced.
            byte[] result = EncodeSignedCms(data);
            return result;
        }

        /// <summary>
        /// Timestamps the last signature from a list of PKCS7 signers (i.e. the signature that was just added)
        /// </summary>
        /// <param name="signedCms">An encoded PKCS7 document</param>
        /// <param name="timestampConfiguration">The signature timestamp configuration (see member description)</param>
        /// <returns>An DER-encoded byte array of the signature</returns>
        public static byte[] TimestampLastPkcs7Signatures(byte[] signedCms, SignatureTimestampConfiguration timestampConfiguration) {
            if (signedCms == null)
                throw new ArgumentNullException("signedCms");

            if (timestampConfiguration?.TimestampRequester == null)
                throw new ArgumentNullException("timestampConfiguration");

            CmsSignedData data;

            try {
                data = new CmsSignedData(signedCms);
            } catch (Exception e) {
                throw new ArgumentException("Couldn't decode CMS");
            }

            ArrayList signers = new ArrayList();
            ICollection signerCollection = data.GetSignerInfos().GetSigners();

            int i = 0;

            // Signers are visited in the store's enumeration order, and only the signer at
            // position Count is timestamped. With three signers, i reaches 3 only on the third
            // one, so the first two are copied unchanged.
            foreach (SignerInformation signer in signerCollection) {
                ++i;

                if (i == signerCollection.Count) {
                    signers.Add(TimestampSingleSignerInformation(signer, timestampConfiguration));
                    continue;
                }

                signers.Add(signer);
            }

            // An empty signer store yields an empty signer list, and no timestamp request is made.
            data = CmsSignedData.ReplaceSigners(data, new SignerInformationStore(signers));

            byte[] result = EncodeSignedCms(data);
            return result;
        }

        /// <summary>
        /// Timestamps a signerinformation object with a signature timestamp
        /// </summary>
        /// <param name="signer"></param>
        /// <param name="timestampConfiguration"></param>
        /// <returns></returns>
        protected static SignerInformation TimestampSingleSignerInformation(SignerInformation signer, SignatureTimestampConfiguration timestampConfiguration) {
            // The check is repeated because this protected method can be called directly, not only
            // through the two public entry points.
            if (timestampConfiguration?.TimestampRequester == null)
                throw new ArgumentNullException("timestampConfiguration");

            // MapSignatureAlgorithms yields an OID string that is used here to look up the digest
            // and is also passed to the timestamp requester, so the hash and the request name the
            // same algorithm. An unsupported enum value throws before any request is sent.
            IDigest digest = DigestUtilities.GetDigest(new DerObjectIdentifier(MapSignatureAlgorithms(timestampConfiguration.HashAlgorithm)));

            if (digest == null)
                throw new ArgumentException("Couldn't find hash algorithm");

            // hash the signature value
            byte[] data = signer.GetSignature();
            // Only the bytes of the signature value are fed to the digest, not the signed content
            // or the signed attributes.
            digest.BlockUpdate(data, 0, data.Length);
            byte[] hash = DigestUtilities.DoFinal(digest);

            AttributeTable prevUnsignedAttributeTable = signer.UnsignedAttributes;

            // get RFC 3161 timestamp
            ExternalTimestampResponse externalTimestampResponse = (ExternalTimestampResponse) timestampConfiguration.TimestampRequester.GetTimeStamp(hash, MapSignatureAlgorithms(timestampConfiguration.HashAlgorithm));

            // The requester's result is cast to ExternalTimestampResponse, so any other return
            // type throws InvalidCastException. Its bytes must decode as a TimeStampResp, whose
            // TimeStampToken becomes the attribute value.
            TimeStampResp timeResponse = TimeStampResp.GetInstance(new Asn1InputStream(externalTimestampResponse.Asn1TimeStampResponse).ReadObject());

            // add signature-timestamp attribute
            Org.BouncyCastle.Asn1.Cms.Attribute sigTimeStampAttribute = new Org.BouncyCastle.Asn1.Cms.Attribute(new DerObjectIdentifier("1.2.840.113549.1.9.16.2.14"), new DerSet(timeResponse.TimeStampToken));

            // Existing unsigned attributes, such as revocation data or earlier timestamps, are
            // kept, and the new timestamp is appended after them. Timestamping twice therefore
            // adds a second attribute of the same type instead of replacing the first.
            Asn1EncodableVector updatedAttributes = null;

            if (prevUnsignedAttributeTable != null) {
                updatedAttributes = prevUnsignedAttributeTable.ToAsn1EncodableVector();

                if (updatedAttributes != null) {
                    updatedAttributes.Add(sigTimeStampAttribute);
                }
            }

            // create a new attribute list holding only the timestamp
            if (updatedAttributes == null) {
                updatedAttributes = new Asn1EncodableVector(sigTimeStampAttribute);
            }

            AttributeTable newUnsignedAttributeTable = new AttributeTable(updatedAttributes);

            // Unsigned attributes lie outside the signed bytes, so the returned copy keeps the
            // original signature value valid. The input signer is left as it was, and a new object
            // is returned.
            SignerInformation newSigner = SignerInformation.ReplaceUnsignedAttributes(signer, newUnsignedAttributeTable);

            return newSigner;
        }

        /// <summary>
        /// Signs a PKCS7
        /// </summary>
        /// <param name="cert">The signing certificate</param>
        /// <param name="ake">An AKE object containing the private key</param>
        /// <param name="data">The data to sign (a huge byte array)</param>
        /// <param name="signedAttributes">Additional signed attributes to include</param>
        /// <param name="configuration">The configuration of the PKCS7 signature</param>
        /// <returns></returns>
        protected static CmsSignedData Sign(X509Certificate cert, AsymmetricCipherKeyPair ake, CmsProcessable data, DefaultSignedAttributeTableGenerator signedAttributes, Pkcs7Configuration configuration) {

            // Revocation data goes into an unsigned attribute only for non-Adobe signatures. Even
            // then it is used only when signedAttributes is non-null.
            SimpleAttributeTableGenerator keyCertCrlGenerator = null;
            if (!configuration.AdobeSignature && (configuration.CrlData != null || configuration.OcspResponses != null)) {
                // add the crls/ocsp responses as unsigned attributes
                keyCertCrlGenerator = new SimpleAttributeTableGenerator(GetUnsignedAttributeTable(configuration.OcspResponses, configuration.CrlData));
            }

            CmsSignedHashGenerator signedDataGenerator = new CmsSignedHashGenerator {
                RemoveSigningTime = configuration.AdobeSignature
            };
            string digestAlgoritm = MapSignatureAlgorithms(configuration.HashAlgorithm);

            // The overload without a signed attribute generator also takes no unsigned generator,
            // so any CRL or OCSP data in the configuration is left out on that path.
            if (signedAttributes != null) {
                signedDataGenerator.AddSigner(ake.Private, cert, digestAlgoritm, signedAttributes, keyCertCrlGenerator);
            } else {
                signedDataGenerator.AddSigner(ake.Private, cert, digestAlgoritm);
            }

            // The store holds the signing certificate first, followed by the converted
            // RootCertificateChain entries, so the chain travels inside the CMS.
            signedDataGenerator.AddCertificates(GetX509Store("Collection", cert, configuration.RootCertificateChain));

            CmsSignedData signedData = signedDataGenerator.Generate(data, !configuration.Detached);
            return signedData;
        }

        /// <summary>
        /// Gets an X509 Store (instantiates as device-independent in-memory collection) for the provided certificates
        /// </summary>
        /// <param name="storeName">The store name</param>
        /// <param name="cert">The initial certificate</param>
        /// <param name="extraCerts">Additional certificates (for the cert path)</param>
        /// <returns></returns>
        /// <exception cref="CmsException"></exception>
        static IX509Store GetX509Store(string storeName, X509Certificate cert, List<X509Certificate2> extraCerts) {
            // The signing certificate is always the first entry. A null extraCerts yields a
            // one-certificate store, and duplicate certificates are not filtered out.
            IList certs = new ArrayList() { cert
            };

            if (extraCerts != null) {
                foreach (X509Certificate2 c in extraCerts) {
                    X509Certificate c2 = DotNetUtilities.FromX509Certificate(c);
                    certs.Add(c2);
                }
            }

            IX509Store xs;

            try {
                // For the value Sign passes, the store type becomes "Certificate/Collection". A
                // rejected type or collection surfaces as a CmsException that wraps the
                // ArgumentException.
                xs = X509StoreFactory.Create("Certificate/" + storeName, new X509CollectionStoreParameters(certs));
            } catch (ArgumentException e) {
                throw new CmsException("collection creation failed", e);
            }

            return xs;
        }

        /// <summary>
        /// Encodes a SignedCMS object to a DER-encoded byte[] array
        /// </summary>
        /// <param name="signedData">The signed CMS object to encode</param>
        /// <returns>An encoded byte[] array</returns>
        protected static byte[] EncodeSignedCms(CmsSignedData signedData) {
            // GetEncoded may produce BER, for example with indefinite lengths. Parsing the bytes
            // and calling GetDerEncoded turns this into DER. The cast assumes the top-level object
            // is a SEQUENCE, which a CMS ContentInfo is.
            byte[] signedCmse = signedData.GetEncoded();

            Asn1Sequence asn1Object = (Asn1Sequence) Asn1Object.FromByteArray(signedCmse);

            byte[] result = asn1Object.GetDerEncoded();
            return result;
        }

        /// <summary>
        /// Helper method for adding OCSP responses and CRLs
        /// </summary>
        /// <param name="signedAttributes">Reference to the list we will be adding the attribute to</param>
        /// <param name="data">The data to add</param>
        /// <param name="tag">
        ///     The tag.
        ///     0 = CRLs
        ///     1 = OCSP responses
        /// </param>
        private static void _addRevocationInformation(IList signedAttributes, List<byte[]> data, int tag) {

            // Each entry must hold one complete ASN.1 object. Parsing throws on malformed bytes,
            // which aborts building the whole attribute table.
            List<Asn1Encodable> attributes = new List<Asn1Encodable>();

            foreach (var d in data) {
                attributes.Add(Asn1Object.FromByteArray(d));
            }

            DerSequence attr = new DerSequence(attributes.ToArray());
            // The int overload gives an explicit context tag, so the result is [tag] { SEQUENCE of
            // the parsed items }. For example, two CRLs with tag 0 become [0] { SEQUENCE { crl1,
            // crl2 } }.
            DerTaggedObject derTaggedAttribute = new DerTaggedObject(tag, attr);

            signedAttributes.Add(derTaggedAttribute);
        }

        /// <summary>
        /// Retrieves an attribute table containing signed signature parameters
        /// </summary>
        /// <param name="ocspResponses">
        ///     A list OCSP responses to include. Must be properly encoded as a BasicOCSP DER encoded structure.
        /// </param>
        /// <param name="crlData">A list of DER encoded CRLs to include.</param>
        /// <param name="localTime">
        ///     The signing time (should be accurate). If <c>null</c>, the signing time will not be attached to
        ///     the signed data.
        /// </param>
        /// <param name="signingCertificate">The certificate, that will be used in an ESSCertIDv2 object.</param>
        /// <returns></returns>
        public static AttributeTable GetSignedAttributeTable(List<byte[]> ocspResponses, List<byte[]> crlData, DateTime? localTime, X509Certificate2 signingCertificate) {
            // The list collects only the tagged CRL and OCSP elements, which become the inner
            // SEQUENCE of a single revocation attribute.
            IList signedAttributes = new ArrayList();

            // The revocation information attribute must always be the first attribute if we want to get a signature recognized as
            // Adobe Document Timestamp.
            // Otherwise, it will be elected as a DSS timestamp after validation in Adobe Acrobat Reader.
            if (crlData != null && crlData.Count > 0) {
                _addRevocationInformation(signedAttributes, crlData, 0);
            }

            if (ocspResponses != null && ocspResponses.Count > 0) {
                _addRevocationInformation(signedAttributes, ocspResponses, 1);
            }

            Asn1EncodableVector attributes;

            // One CRL and two OCSP responses give SET { SEQUENCE { [0] SEQUENCE { crl }, [1]
            // SEQUENCE { ocsp1, ocsp2 } } } under the Adobe OID. With no revocation data, the
            // attribute is left out entirely rather than written empty.
            if (signedAttributes.Count > 0) {
                Asn1EncodableVector v = Asn1EncodableVector.FromEnumerable(signedAttributes);
                Org.BouncyCastle.Asn1.Cms.Attribute revocationAttribute = new Org.BouncyCastle.Asn1.Cms.Attribute(new DerObjectIdentifier(ADOBE_REVOCATION_INFORMATION), new DerSet(new DerSequence(v)));

                attributes = new Asn1EncodableVector(revocationAttribute);
            } else {
                attributes = new Asn1EncodableVector();
            }

            // add signing time
            if (localTime.HasValue) {

                // The CMS Time type encodes the value as UTCTime or GeneralizedTime depending on
                // its year.
                Org.BouncyCastle.Asn1.Cms.Time tst = new Org.BouncyCastle.Asn1.Cms.Time(localTime.Value);
                Org.BouncyCastle.Asn1.Cms.Attribute signingDate = new Org.BouncyCastle.Asn1.Cms.Attribute(CmsAttributes.SigningTime, new DerSet(tst));

                attributes.Add(signingDate);
            }

            // add the signing certificate attribute (ESSCertIDv2)
            if (signingCertificate != null) {
                // The BouncyCastle copy supplies the issuer and serial number, while the hash is
                // taken over the DER bytes in the .NET certificate's RawData.
                X509Certificate cert = DotNetUtilities.FromX509Certificate(signingCertificate);

                SHA256 sha256 = new SHA256Managed();
                byte[] certh = sha256.ComputeHash(signingCertificate.RawData);

                IssuerSerial isu = new IssuerSerial(new GeneralNames(new GeneralName(cert.IssuerDN)), new DerInteger(cert.SerialNumber));
                // This algorithm identifier names SHA-256 to match the hash computed above, so
                // changing one without the other makes the ESSCertIDv2 inconsistent.
                EssCertIDv2 ce = new EssCertIDv2(new AlgorithmIdentifier("2.16.840.1.101.3.4.2.1"), certh, isu);
                Org.BouncyCastle.Asn1.Ess.SigningCertificateV2 sc = new Org.BouncyCastle.Asn1.Ess.SigningCertificateV2(new EssCertIDv2[] { ce });

                Org.BouncyCastle.Asn1.Cms.Attribute signAttribute = new Org.BouncyCastle.Asn1.Cms.Attribute(SigningCertificateV2, new DerSet(sc));

                attributes.Add(signAttribute);
            }

            // Attributes appear in the order revocation information, signing time, signing
            // certificate. Attributes whose inputs are null are simply absent.
            AttributeTable attr = new AttributeTable(attributes);
            return attr;
        }

        /// <summary>
        /// Retrieves an attribute table containing unsigned signature parameters
        /// </summary>
        /// <param name="ocspResponses">
        ///     A list OCSP responses to include. Must be properly encoded as a BasicOCSP DER encoded structure.
        /// </param>
        /// <param name="crlData">A list of DER encoded CRLs to include.</param>
        /// <returns></returns>
        public static AttributeTable GetUnsignedAttributeTable(List<byte[]> ocspResponses, List<byte[]> crlData) {
            // The table is built the same way as the signed table, but under the ETS
            // revocation-values OID and with no signing time or certificate attribute. Null or empty
            // inputs give an empty table.
            IList signedAttributes = new ArrayList();

            if (crlData != null && crlData.Count > 0) {
                _addRevocationInformation(signedAttributes, crlData, 0);
            }

            if (ocspResponses != null && ocspResponses.Count > 0) {
                _addRevocationInformation(signedAttributes, ocspResponses, 1);
            }

            Asn1EncodableVector attributes;

            if (signedAttributes.Count > 0) {
                Asn1EncodableVector v = Asn1EncodableVector.FromEnumerable(signedAttributes);
                Org.BouncyCastle.Asn1.Cms.Attribute revocationAttribute = new Org.BouncyCastle.Asn1.Cms.Attribute(PkcsObjectIdentifiers.IdAAEtsRevocationValues, new DerSet(new DerSequence(v)));

                attributes = new Asn1EncodableVector(revocationAttribute);
            } else {
                attributes = new Asn1EncodableVector();
            }

            AttributeTable attr = new AttributeTable(attributes);
            return attr;
        }

        /// <summary>
        /// Gets the Attribute Table (wrapped) for adding the signed attributes.
        /// </summary>
        /// <param name="ocspResponses">A list of DER encoded OCSP responses.</param>
        /// <param name="crlData">A list of DER encoded CRLs.</param>
        /// <param name="localTime">The local time of the signing.</param>
        /// <param name="signingCertificate"></param>
        /// <returns></returns>
        protected DefaultSignedAttributeTableGenerator GetSignedAttributes(List<byte[]> ocspResponses, List<byte[]> crlData, DateTime? localTime, X509Certificate2 signingCertificate) {
            // A fresh generator is created on every call, so no attribute state is shared between
            // signatures.
            return new DefaultSignedAttributeTableGenerator(GetSignedAttributeTable(ocspResponses, crlData, localTime, signingCertificate));
        }

        /// <summary>
        /// Gets a BC RSA/DSA parameter from a private key
        /// </summary>
        /// <param name="privateKey">The .NET RSA/DSA private key</param>
        /// <returns>A BC RSA/DSA key pair wrapper object</returns>
        protected static AsymmetricCipherKeyPair GetPrivateKey(AsymmetricAlgorithm privateKey) {
            // Only the CryptoServiceProvider types are recognised, and other RSA or DSA
            // implementations fall through to the ArgumentException. ExportParameters(true)
            // requires a key whose private part may be exported.
            if (privateKey is DSACryptoServiceProvider) {
                return _getDSAPrivateKey(((DSACryptoServiceProvider) privateKey).ExportParameters(true));
            }

            var rsa = privateKey as RSACryptoServiceProvider;

            if (rsa != null) {
                return _getRSAPrivateKey(rsa.ExportParameters(true));
            }

            throw new ArgumentException("Unsupported Key Type", "privateKey");
        }

        /// <summary>
        /// Maps a signature algorithm string to the algorithm that we will use
        /// </summary>
        protected static string MapSignatureAlgorithms(Digest.DigestAlgorithms s) {
            // The method returns dotted OID strings, which serve both as digest names for
            // BouncyCastle and as the hash named in timestamp requests. Any enum value not listed
            // throws.
            switch (s) {
                case Digest.DigestAlgorithms.Md2:
                    return "1.2.840.113549.2.2";

                case Digest.DigestAlgorithms.Md4:
                    return "1.2.840.113549.2.4";

                case Digest.DigestAlgorithms.Md5:
                    return CmsSignedGenerator.DigestMD5;

                case Digest.DigestAlgorithms.RipeMd160:
                    return CmsSignedGenerator.DigestRipeMD160;

                case Digest.DigestAlgorithms.Sha1:
                    return CmsSignedGenerator.DigestSha1;

                case Digest.DigestAlgorithms.Sha224:
                    return CmsSignedGenerator.DigestSha224;

                case Digest.DigestAlgorithms.Sha256:
                    return CmsSignedGenerator.DigestSha256;

                case Digest.DigestAlgorithms.Sha384:
                    return CmsSignedGenerator.DigestSha384;

                case Digest.DigestAlgorithms.Sha512:
                    return CmsSignedGenerator.DigestSha512;

                default:
                    throw new ArgumentOutOfRangeException("Unsupported Hash Algorithm");
            }
        }

        /// <summary>
        /// Converts a .NET DSA private key to a BC DSA private key
        /// </summary>
        /// <param name="privKeyParameters"></param>
        /// <returns></returns>
        static AsymmetricCipherKeyPair _getDSAPrivateKey(DSAParameters privKeyParameters) {
            // Seed and Counter become DSA validation parameters only when a seed is present.
            // Otherwise the parameters carry no validation data.
            var validation = privKeyParameters.Seed != null ? new DsaValidationParameters(privKeyParameters.Seed, privKeyParameters.Counter) : null;
            // BigInteger(1, bytes) reads each big-endian .NET byte array as a positive magnitude,
            // so a leading byte of 0x80 or more is not taken as a sign.
            var parameterSpec = new DsaParameters(new BigInteger(1, privKeyParameters.P), new BigInteger(1, privKeyParameters.Q), new BigInteger(1, privKeyParameters.G), validation);

            var pubK = new DsaPublicKeyParameters(new BigInteger(1, privKeyParameters.Y), parameterSpec);
            var privK = new DsaPrivateKeyParameters(new BigInteger(1, privKeyParameters.X), parameterSpec);
            var pair = new AsymmetricCipherKeyPair(pubK, privK);

            return pair;
        }

        /// <summary>
        /// Converts a .NET RSA private key to a BC RSA private key
        /// </summary>
        /// <param name="privKeyParameters"></param>
        /// <returns></returns>
        static AsymmetricCipherKeyPair _getRSAPrivateKey(RSAParameters privKeyParameters) {

            var modulus = new BigInteger(1, privKeyParameters.Modulus);
            var pubExp = new BigInteger(1, privKeyParameters.Exponent);

            // false marks this as the public half. The private half uses the CRT form, so P, Q,
            // DP, DQ and InverseQ must all be present in the exported parameters.
            var pubk = new RsaKeyParameters(false, modulus, pubExp);
            var privk = new RsaPrivateCrtKeyParameters(modulus, pubExp, new BigInteger(1, privKeyParameters.D), new BigInteger(1, privKeyParameters.P), new BigInteger(1, privKeyParameters.Q), new BigInteger(1, privKeyParameters.DP), new BigInteger(1, privKeyParameters.DQ), new BigInteger(1, privKeyParameters.InverseQ));

            var pair = new AsymmetricCipherKeyPair(pubk, privk);

            return pair;
        }
    }
}
