/*
 * Tests the Ralnoria.Pal.Precomputed crypto helpers against input made independently with
 * BouncyCastle and .NET: timestamp responses, certificates and chains, the user certificate store,
 * CRL and OCSP status, RSA signing by hash, digests, and CMS signatures finalized with a signature
 * made outside the library. The static Ca, Leaf and Tsa certificates are shared by the tests. The
 * private helpers at the end build timestamp responses, CRLs, OCSP responses and raw PKCS#1 v1.5
 * signatures for them. The signing tests keep one order: prepare returns the hash to sign, the
 * test signs it itself, finalize builds the CMS, and BouncyCastle then verifies the result.
 */
using System.Collections;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.Cmp;
using Org.BouncyCastle.Asn1.Esf;
using Org.BouncyCastle.Asn1.Pkcs;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Cms;
using Org.BouncyCastle.Crypto.Encodings;
using Org.BouncyCastle.Crypto.Engines;
using Org.BouncyCastle.Crypto.Signers;
using Org.BouncyCastle.Ocsp;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.X509.Store;
using Ralnoria.Pal.Precomputed;
using Xunit;
using static Ralnoria.Pal.Tests.TestCertificates;
using BcStatus = Org.BouncyCastle.Ocsp.CertificateStatus;
using Bc = Org.BouncyCastle.Math.BigInteger;
using Checker = Ralnoria.Pal.Precomputed.CertificateRevocationChecker;
using CmsAttributes = Org.BouncyCastle.Asn1.Cms.CmsAttributes;
using Status = Ralnoria.Pal.Precomputed.CertificateStatus;
using Tsp = Org.BouncyCastle.Tsp;

namespace Ralnoria.Pal.Tests;

public class CryptoTests
{
    /// <summary>
    /// Static initializers run in declaration order, so Ca must stay above Leaf and Tsa, which are
    /// made from it; moved below them, it would still be null when they are created.
    /// </summary>
    private static readonly X509Certificate2 Ca = CreateCa();
    private static readonly X509Certificate2 Leaf = CreateLeaf(Ca);
    private static readonly X509Certificate2 Tsa = CreateLeaf(Ca, "CN=Test TSA", eku: TimeStamping);
    private const Digest.DigestAlgorithms Sha256 = Digest.DigestAlgorithms.Sha256;

    [Fact]
    public void TimeStampValidator_ReadsResponseAndToken()
    {
        // Stamp takes the 32-byte SHA-256 of the text as its imprint. The extracted token must be
        // byte-identical to BouncyCastle's own parse of the response, and both OID getters must
        // report SHA-256, whether they read the response or the token alone.
        var response = Stamp(SHA256.HashData(Encoding.ASCII.GetBytes("document"))).GetEncoded();
        var validator = new TimeStampValidator();
        var token = validator.GetTimestampTokenFromTimestampResponse(response);
        Assert.Equal(new Tsp.TimeStampResponse(response).TimeStampToken.GetEncoded(), token);
        Assert.Equal(Digest.Sha256, validator.GetHashAlgorithmOid(response));
        Assert.Equal(Digest.Sha256, validator.GetHashAlgorithmOidFromToken(token));
    }

    // A bound hash goes on to the certificate lookup under a hidden store name, which fails by design.
    [Fact]
    public void TimeStampValidator_ChecksTheHashBinding()
    {
        var hash = SHA256.HashData(new byte[] { 1 });
        var response = Stamp(hash);
        var (encoded, token) = (response.GetEncoded(), response.TimeStampToken.GetEncoded());
        var other = SHA256.HashData(new byte[] { 2 });
        var validator = new TimeStampValidator();
        // The stamp was made over the hash of byte 1, so checking it against the hash of byte 2
        // returns a DocumentBindingFailed result instead of throwing, and that result still
        // carries the token's generation time.
        var fromResponse = validator.VerifyTimeStamp(other, encoded);
        Assert.Equal((TimestampErrors.DocumentBindingFailed, response.TimeStampToken.TimeStampInfo.GenTime), (fromResponse.ErrorCode, fromResponse.ValidatedTimeInUtc));
        // The token-only path fails the same way, leaves the time trust Unknown and still reads
        // SHA-256 from the token info.
        var fromToken = validator.VerifyTimeStampToken(other, token);
        Assert.Equal((TimestampErrors.DocumentBindingFailed, TimestampStatus.Unknown, Digest.Sha256),
            (fromToken.ErrorCode, fromToken.TimeTrustStatus, fromToken.TimestampInformation.HashAlgOid));
        Assert.Throws<NoSuchStoreException>(() => validator.VerifyTimeStamp(hash, encoded));
        Assert.Throws<NoSuchStoreException>(() => validator.VerifyTimeStampToken(hash, token));
    }

    [Fact]
    public void TimeStampValidator_RejectsMissingBadOrTokenlessData()
    {
        var validator = new TimeStampValidator();
        var garbage = new byte[] { 1, 2, 3 };
        // A well-formed response with status Rejection and no token: it parses, yet extracting a
        // token throws ArgumentNullException, while the three garbage bytes give ArgumentException
        // from both OID getters.
        var rejected = TsaResponder().GenerateFailResponse(PkiStatus.Rejection, PkiFailureInfo.BadAlg, "no").GetEncoded();
        Assert.Throws<ArgumentNullException>(() => validator.GetHashAlgorithmOid(null));
        Assert.Throws<ArgumentException>(() => validator.GetHashAlgorithmOid(garbage));
        Assert.Throws<ArgumentException>(() => validator.GetHashAlgorithmOidFromToken(garbage));
        Assert.Throws<ArgumentNullException>(() => validator.GetTimestampTokenFromTimestampResponse(rejected));
    }

    [Fact]
    public void CertificateHelper_BuildsChainWithTheIssuerWhoseKeyVerifies()
    {
        // A second CA made from Ca.Subject is listed first, so a match by name alone would pick
        // it. The chain must come out leaf first, then the issuer whose key verifies the leaf,
        // with the impostor left out.
        var impostor = CreateCa(Ca.Subject);
        var chain = CertificateHelper.BuildCertificateChain(new List<X509Certificate2> { impostor, Ca, Leaf });
        Assert.Equal(new[] { Leaf.Thumbprint, Ca.Thumbprint }, chain.Select(c => c.Thumbprint));
        Assert.True(new CertificateHelper(Ca).IsSelfSigned());
        Assert.False(new CertificateHelper(Leaf).IsSelfSigned());
        // Given only Ca itself as candidates, FindRootCertificate on the self-signed Ca returns
        // null rather than Ca.
        Assert.Null(new CertificateHelper(Ca).FindRootCertificate(new[] { Ca }));
    }

    [Fact]
    public void CertificateHelper_ParsesDerBase64AndPem()
    {
        var helper = new CertificateHelper(Leaf);
        var pem = helper.ExportToPem();
        Assert.StartsWith("-----BEGIN CERTIFICATE-----", pem);
        // The same leaf must parse from raw DER, from its base64 text and from PEM, each giving
        // the leaf's thumbprint.
        foreach (var bytes in new[] { Leaf.RawData, Encoding.ASCII.GetBytes(Convert.ToBase64String(Leaf.RawData)), Encoding.ASCII.GetBytes(pem) })
            Assert.True(helper.HasThumbprint(CertificateHelper.ParseCertificate(bytes).Thumbprint));
        // HasThumbprint must ignore a leading U+200E mark, dashes between byte pairs, lower case
        // and a trailing space. A thumbprint ABCD... is given as the mark, then ab-cd-..., then a
        // space.
        Assert.True(helper.HasThumbprint("\u200e" + string.Join("-", Leaf.Thumbprint.Chunk(2).Select(c => new string(c))).ToLower() + " "));
        // ThrowsAny accepts any CryptographicException subtype, so the exact exception for
        // unparsable bytes is not pinned.
        Assert.ThrowsAny<CryptographicException>(() => CertificateHelper.ParseCertificate(new byte[] { 1, 2, 3 }));
        // A PKCS#12 export, sent as base64 text, must parse with its private key when the password
        // is given.
        var pfx = Encoding.ASCII.GetBytes(Convert.ToBase64String(Leaf.Export(X509ContentType.Pkcs12, Password)));
        Assert.True(CertificateHelper.ParseCertificate(pfx, Password, X509KeyStorageFlags.Exportable).HasPrivateKey);
    }

    /// <summary>
    /// The rows show that a surname alone matches, and so does an initial with the surname in other
    /// case, while one changed letter in the surname does not.
    /// </summary>
    [Theory]
    [InlineData("Smith", "John Smith", true)]
    [InlineData("j SMITH", "John Smith", true)]
    [InlineData("John Smyth", "John Smith", false)]
    public void CertificateUtilities_MatchesRecipientName(string recipient, string certificate, bool expected) =>
        Assert.Equal(expected, new CertificateUtilities().IsRecipientNameMatchingCertificate(recipient, certificate));

    [Fact]
    public void CertificateUtilities_FindsIssuerAndKeyInTheStore()
    {
        var utilities = new CertificateUtilities();
        // The Guid makes the subject unique, so certificates already in the user's store cannot be
        // taken for this issuer.
        var issuer = CreateCa("CN=Store CA " + Guid.NewGuid());
        var leaf = CreateLeaf(issuer);
        // The store gets a second CA made from the same subject, the issuer without its key
        // (RawData only), and the leaf with its key; PersistKeySet keeps that key available once
        // the certificate is in the store.
        var stored = new X509Certificate2Collection { new X509Certificate2(CreateCa(issuer.Subject).RawData), new X509Certificate2(issuer.RawData),
            new X509Certificate2(leaf.Export(X509ContentType.Pkcs12), (string)null, X509KeyStorageFlags.Exportable | X509KeyStorageFlags.PersistKeySet) };
        // This writes to the real CurrentUser My store. The finally block removes the three
        // certificates even when an assertion fails.
        using var store = new X509Store(StoreName.My, StoreLocation.CurrentUser);
        store.Open(OpenFlags.ReadWrite);
        store.AddRange(stored);
        try
        {
            // Assert.Single shows that the chain holds only the issuer whose key signed the leaf:
            // neither the same-named second CA nor the leaf itself.
            Assert.Equal(issuer.Thumbprint, Assert.Single(utilities.GetCertificateChainFromWindowsCertificateStore(leaf)).Thumbprint);
            Assert.Equal(leaf.Thumbprint, utilities.FindCertificateByThumbprint(leaf.Thumbprint, "My").Thumbprint);
            // The returned bytes open with Password and hold a private key, so the leaf comes back
            // as a password-protected export.
            Assert.True(new X509Certificate2(utilities.GetCertificateWithPrivateKey(leaf.Thumbprint, "My", Password), Password).HasPrivateKey);
            // The issuer was stored from RawData without a key, so asking for its private key
            // throws.
            Assert.Throws<ArgumentException>(() => utilities.GetCertificateWithPrivateKey(issuer.Thumbprint, "My", Password));
            Assert.Throws<ArgumentException>(() => utilities.FindCertificateByThumbprint(" ", "My"));
        }
        finally { store.RemoveRange(stored); }
    }

    [Fact]
    public void RevocationChecker_ReadsDistributionPoints()
    {
        // A leaf made with CRL and OCSP URLs must give each one back as a one-element list. Leaf,
        // made without them, gives empty lists, not null, since Assert.Empty fails on null.
        var withUrls = new CertificateHelper(CreateLeaf(Ca, crlUrl: "http://127.0.0.1/ca.crl", ocspUrl: "http://127.0.0.1/ocsp"));
        Assert.Equal(new[] { "http://127.0.0.1/ca.crl" }, Checker.GetCrlDistributionPoints(withUrls));
        Assert.Equal(new[] { "http://127.0.0.1/ocsp" }, Checker.GetOcspDistributionPoints(withUrls));
        Assert.Empty(Checker.GetCrlDistributionPoints(new CertificateHelper(Leaf)));
        Assert.Empty(Checker.GetOcspDistributionPoints(new CertificateHelper(Leaf)));
    }

    [Fact]
    public void RevocationChecker_ReadsCrlStatus()
    {
        // The CRL signed by Ca lists Leaf as revoked, and its next update is seven days ahead.
        var crl = Checker.ParseCrl(Crl(Ca, Leaf));
        var (leaf, other, root) = (new CertificateHelper(Leaf), new CertificateHelper(CreateLeaf(Ca, "CN=Other")), new CertificateHelper(Ca));
        var impostor = new CertificateHelper(CreateCa(Ca.Subject));
        // Leaf is listed, so its status is Revoked, and validUntil is taken from the CRL's
        // NextUpdate, which Crl sets seven days ahead.
        Assert.Equal(Status.Revoked, Checker.GetCertificateStatus(leaf, root, crl, true, out var validUntil));
        Assert.Equal(crl.NextUpdate.Value, validUntil);
        // A second leaf of Ca is not listed, so its status is Good; with the fourth argument
        // false, no issuer is needed.
        Assert.Equal(Status.Good, Checker.GetCertificateStatus(other, null, crl, false, out _));
        // With that argument true, an issuer whose name matches but whose key did not sign the CRL
        // throws InvalidKeyException, and a null issuer throws ArgumentException.
        Assert.Throws<InvalidKeyException>(() => Checker.GetCertificateStatus(other, impostor, crl, true, out _));
        Assert.Throws<ArgumentException>(() => Checker.GetCertificateStatus(other, null, crl, true, out _));
        // Being listed does not matter here: both leaves accept the CRL with the real root, and
        // the impostor root makes it foreign.
        Assert.Equal((true, true, false), (leaf.IsCrlForThisCertificate(crl, root), other.IsCrlForThisCertificate(crl, root), other.IsCrlForThisCertificate(crl, impostor)));
    }

    [Fact]
    public void RevocationChecker_ReadsOcspStatusAndSigners()
    {
        // Each BouncyCastle status maps to the library's status of the same meaning, for responses
        // on Leaf signed directly by Ca.
        foreach (var (status, expected) in new (BcStatus, Status)[] { (BcStatus.Good, Status.Good), (new RevokedStatus(DateTime.UtcNow, 1), Status.Revoked), (new UnknownStatus(), Status.Unknown) })
            Assert.Equal(expected, Checker.GetCertificateStatus(Checker.ParseOcsp(Ocsp(Leaf, status, Ca)), out _));
        var good = Checker.ParseOcsp(Ocsp(Leaf, BcStatus.Good, Ca));
        using var rsa = RSA.Create(2048);
        // sameSerial copies Leaf's serial number but comes from another CA, so a match on serial
        // alone would accept the response for it.
        var sameSerial = new CertificateRequest("CN=Other Issuer's Signer", rsa, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1)
            .Create(CreateCa("CN=Other CA"), DateTimeOffset.UtcNow, DateTimeOffset.UtcNow.AddDays(1), Leaf.SerialNumberBytes.ToArray());
        // Only Leaf matches the response made for Leaf under Ca; Tsa, another certificate made
        // from Ca, and sameSerial do not.
        Assert.Equal((true, false, false), (new CertificateHelper(Leaf).IsOcspResponseForThisCertificate(good), new CertificateHelper(Tsa).IsOcspResponseForThisCertificate(good),
            new CertificateHelper(sameSerial).IsOcspResponseForThisCertificate(good)));
        // A TryLater response has no body, and that status throws ApplicationException.
        Assert.Throws<ApplicationException>(() => Checker.GetCertificateStatus(new OCSPRespGenerator().Generate(OCSPRespGenerator.TryLater, null), out _));
        // A response holding two single responses, both for Leaf, is refused with
        // ApplicationException.
        Assert.Throws<ApplicationException>(() => Checker.GetCertificateStatus(Checker.ParseOcsp(Ocsp(Leaf, BcStatus.Good, Ca, 2)), out _));

        var responder = CreateLeaf(Ca, "CN=Test OCSP");
        // The response is signed by a responder certificate made from Ca and carries the responder
        // and Ca; the signing chain comes back responder first, then Ca.
        var chain = Checker.GetOcspSigningCertificateChain(Checker.ParseOcsp(Ocsp(Leaf, BcStatus.Good, responder, 1, responder, Ca)));
        Assert.Equal(new[] { responder.Thumbprint, Ca.Thumbprint }, chain.Select(c => c.Thumbprint));
        // Here Tsa's key signs but only the responder and Ca are carried, so no carried
        // certificate matches the signer and the chain lookup throws.
        Assert.Throws<ApplicationException>(() => Checker.GetOcspSigningCertificateChain(Checker.ParseOcsp(Ocsp(Leaf, BcStatus.Good, Tsa, 1, responder, Ca))));
    }

    [Fact]
    public void RsaSigner_SignsAndVerifiesByHash()
    {
        var hash = SHA256.HashData(Encoding.ASCII.GetBytes("data"));
        var signer = new RsaSigner(Leaf);
        var signature = signer.SignDataByHash(hash, Sha256);
        // .NET's own PKCS#1 SHA-256 VerifyHash accepts the signature. After one bit of the hash is
        // flipped, the library's check must fail.
        Assert.True(Leaf.GetRSAPublicKey().VerifyHash(hash, signature, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1));
        Assert.True(signer.VerifyDataByHash(hash, signature, Sha256));
        hash[0] ^= 1;
        Assert.False(signer.VerifyDataByHash(hash, signature, Sha256));
    }

    // Each digest's own OID goes in the signature: BouncyCastle's signer checks it over the data.
    [Theory]
    [InlineData(Digest.DigestAlgorithms.Md2)]
    [InlineData(Digest.DigestAlgorithms.RipeMd160)]
    [InlineData(Digest.DigestAlgorithms.Sha384)]
    public void RsaSigner_SignsHashUnderItsDigestOid(Digest.DigestAlgorithms algorithm)
    {
        var data = Encoding.ASCII.GetBytes("abc");
        using var key = new RSACryptoServiceProvider();
        // The private key is copied into an RSACryptoServiceProvider and passed explicitly, so the
        // overload with a key argument is the one exercised.
        key.ImportParameters(Leaf.GetRSAPrivateKey().ExportParameters(true));
        var signature = new RsaSigner(Leaf).SignDataByHash(new Digest(algorithm).ComputeHash(data), algorithm, key);
        // The BouncyCastle digest is looked up by the enum member's name, for example Sha384, and
        // hashes the raw data itself, independent of the library's Digest.
        var verifier = new RsaDigestSigner(DigestUtilities.GetDigest(algorithm.ToString()));
        verifier.Init(false, ToBc(Leaf).GetPublicKey());
        verifier.BlockUpdate(data, 0, data.Length);
        Assert.True(verifier.VerifySignature(signature));
    }

    // A DigestInfo without NULL parameters is accepted, but only for the whole same hash.
    [Fact]
    public void RsaSigner_VerifiesDigestInfoWithoutNullParameters()
    {
        var hash = SHA256.HashData(new byte[] { 7 });
        // With withNull false, the AlgorithmIdentifier has no parameters, so the signed DigestInfo
        // lacks the 05 00 NULL and is two bytes shorter than the usual form.
        var signature = RawSign(Leaf, hash, withNull: false);
        var signer = new RsaSigner(Leaf);
        Assert.True(signer.VerifyDataByHash(hash, signature, Sha256));
        hash[^1] ^= 1;
        Assert.False(signer.VerifyDataByHash(hash, signature, Sha256));
    }

    [Theory]
    [InlineData(Digest.Md2, "da853b0d3f88d99b30283a69e6ded6bb")]
    [InlineData(Digest.Sha256, "ba7816bf8f01cfea414140de5dae2223b00361a396177a9cb410ff61f20015ad")]
    public void Digest_HashesWholeOrInPieces(string oid, string expected)
    {
        var data = Encoding.ASCII.GetBytes("abc");
        var digest = new Digest(oid);
        // One call over "abc" must give the expected digest. The same instance then takes the
        // bytes as 1 and then 2 and must give it again, so ComputeHash leaves no state behind.
        Assert.Equal(expected, Convert.ToHexStringLower(digest.ComputeHash(data)));
        digest.BlockUpdate(data, 0, 1);
        digest.BlockUpdate(data, 1, 2);
        Assert.Equal(expected, Convert.ToHexStringLower(digest.DoFinal()));
        // The size in bytes is half the hex length: 32 hex digits give 16 for MD2, and 64 give 32
        // for SHA-256.
        Assert.Equal(expected.Length / 2, digest.GetHashSize());
        // The OID must survive a trip to its name and back.
        Assert.Equal(oid, Digest.MapNameToOid(Digest.MapOidToName(oid)));
    }

    [Fact]
    public void AlgorithmNamesAndIdentifiersMap()
    {
        Assert.Equal("RSA", SignatureAlgorithmIdentifier.MapOidToSignatureAlgorithmName(SignatureAlgorithmIdentifier.Rsa));
        // The digest taken from the ECDSA-with-RIPEMD-160 algorithm, joined again with ECDSA, must
        // give back that combined OID.
        var ripeMd = SignatureAlgorithmIdentifier.GetDigest(SignatureAlgorithmIdentifier.SignatureAlgorithm.EcdsaWithRipeMd160);
        Assert.Equal(SignatureAlgorithmIdentifier.EcdsaRipeMd160, SignatureAlgorithmIdentifier.MapSignatureAndHashToOid(ripeMd, SignatureAlgorithmIdentifier.Ecdsa));
        Assert.Equal((Digest.Sha256, Digest.Sha1), (Digest.MapNameToOid("SHA-256"), Digest.MapNameToOid("SHA-1")));
    }

    [Theory]
    [InlineData(Digest.DigestAlgorithms.Sha256)]
    [InlineData(Digest.DigestAlgorithms.Md2)]
    public void Pkcs7ExternalSigner_FinalizesWithOutsideSignature(Digest.DigestAlgorithms algorithm)
    {
        var data = Encoding.ASCII.GetBytes("content to sign");
        var signer = new Pkcs7ExternalSigner();
        // PrepareDocument returns the digest of the signed attributes. Verify below checks the
        // signature over them, and RawSign signs this digest under the same algorithm, MD2
        // included.
        var hash = signer.PrepareDocument(data, new Pkcs7Configuration
        {
            HashAlgorithm = algorithm, SigningCertificate = Leaf, RootCertificateChain = new() { Ca }, Detached = true, LocalTime = DateTime.UtcNow
        });
        // The signature is detached, so the content is supplied again when the CMS is read.
        var cms = new CmsSignedData(new CmsProcessableByteArray(data), signer.FinalizeDocument(RawSign(Leaf, hash, algorithm.ToString())));
        var info = cms.GetSignerInfos().GetSigners().Cast<SignerInformation>().Single();
        Assert.True(info.Verify(ToBc(Leaf)));
        Assert.Equal(ToBc(Leaf).SerialNumber, info.SignerID.SerialNumber);
        // There are two certificates: Leaf and Ca from RootCertificateChain.
        Assert.Equal(2, cms.GetCertificates("Collection").GetMatches(null).Count);
        // The signing-certificate-v2 attribute holds SHA-256 of Leaf's DER even in the MD2 row, so
        // that hash does not follow the signing digest.
        var certificateId = Org.BouncyCastle.Asn1.Ess.SigningCertificateV2.GetInstance(info.SignedAttributes[PkcsObjectIdentifiers.IdAASigningCertificateV2].AttrValues[0]).GetCerts()[0];
        Assert.Equal(SHA256.HashData(Leaf.RawData), certificateId.GetCertHash());
    }

    // Outside the Adobe form, CRLs and OCSP responses are RFC 5126 revocation values, unsigned.
    [Fact]
    public void Pkcs7ExternalSigner_AddsRevocationValuesUnsigned()
    {
        var data = Encoding.ASCII.GetBytes("content");
        // The OCSP value is the inner basic response taken out of the full OCSP reply, and the
        // test compares against that encoding.
        var (crl, ocsp) = (Crl(Ca, Leaf), ((BasicOcspResp)new OcspResp(Ocsp(Leaf, BcStatus.Good, Ca)).GetResponseObject()).GetEncoded());
        var signer = new Pkcs7ExternalSigner();
        var hash = signer.PrepareDocument(data, new Pkcs7Configuration { HashAlgorithm = Sha256, SigningCertificate = Leaf, Detached = true, CrlData = new() { crl }, OcspResponses = new() { ocsp } });
        var info = new CmsSignedData(new CmsProcessableByteArray(data), signer.FinalizeDocument(RawSign(Leaf, hash))).GetSignerInfos().GetSigners().Cast<SignerInformation>().Single();
        var values = RevocationValues.GetInstance(info.UnsignedAttributes[PkcsObjectIdentifiers.IdAAEtsRevocationValues].AttrValues[0]);
        // There must be exactly one CRL and one OCSP value, each byte for byte as given.
        Assert.Equal(crl, Assert.Single(values.GetCrlVals()).GetEncoded());
        Assert.Equal(ocsp, Assert.Single(values.GetOcspVals()).GetEncoded());
    }

    [Fact]
    public void Pkcs7ExternalSigner_RefusesUnpreparedOrForeignSignature()
    {
        // Finalizing a signer that was never prepared throws InvalidOperationException.
        Assert.Throws<InvalidOperationException>(() => new Pkcs7ExternalSigner().FinalizeDocument(new byte[256]));
        var signer = new Pkcs7ExternalSigner();
        var hash = signer.PrepareDocument(new byte[] { 1 }, new Pkcs7Configuration { HashAlgorithm = Sha256, SigningCertificate = Leaf });
        // A signature made with Tsa's key over the right hash is refused with ArgumentException,
        // since the signing certificate is Leaf.
        Assert.Throws<ArgumentException>(() => signer.FinalizeDocument(RawSign(Tsa, hash)));
    }

    // The PDF path: the document hash is the content, signing time is left out, CRLs go in the signed
    // attributes; the prepared CMS is finalized later by a signer restored from it.
    [Fact]
    public void AdobePkcs7ExternalSigner_SignsADocumentHash()
    {
        var document = Encoding.ASCII.GetBytes("byte ranges of a PDF");
        var (crl, preparing) = (Crl(Ca, Leaf), new AdobePkcs7ExternalSigner());
        var toSign = preparing.PrepareDocumentUseHash(SHA256.HashData(document), new Pkcs7Configuration
        {
            HashAlgorithm = Sha256, SigningCertificate = Leaf, AdobeSignature = true, Detached = true, CrlData = new() { crl }
        });
        // The finalizing signer is rebuilt from the prepared CMS, the hash, Leaf's certificate
        // alone (RawData, no key) and Ca, so finalizing needs no private key.
        var signer = new AdobePkcs7ExternalSigner(preparing.GetPreparedCms(), Sha256, toSign, new X509Certificate2(Leaf.RawData), new() { Ca });
        var cms = new CmsSignedData(new CmsProcessableByteArray(document), signer.FinalizeDocument(RawSign(Leaf, toSign)));
        var info = cms.GetSignerInfos().GetSigners().Cast<SignerInformation>().Single();
        Assert.True(info.Verify(ToBc(Leaf)));
        Assert.Equal(crl, Revocation(info, 0));
        Assert.Null(info.SignedAttributes[CmsAttributes.SigningTime]);
    }

    [Fact]
    public void Pkcs7_AddsSignatureToExistingCmsAndTimestampsTheLast()
    {
        var data = Encoding.ASCII.GetBytes("content");
        // First a single-signer CMS by Leaf is made, finalized with its prepared hash signed
        // outside the library.
        var first = Pkcs7ExternalSigner.PrepareSignature(data, new Pkcs7Configuration { HashAlgorithm = Sha256, SigningCertificate = Leaf });
        var original = Pkcs7ExternalSigner.FinalizeSignature(first, RawSign(Leaf, first.Hash), null, null);
        var second = CreateLeaf(Ca, "CN=Second Signer");
        // A second signer is prepared against the existing CMS, then finalized into it with Ca
        // passed as its chain.
        var added = Pkcs7ExternalSigner.PrepareAddSignatureToExistingCmsObject(original, new Pkcs7Configuration { HashAlgorithm = Sha256, SigningCertificate = second });
        var merged = Pkcs7ExternalSigner.FinalizeAddSignatureToExistingCmsObject(added, original, RawSign(second, added.Hash), new() { Ca }, null);
        // TestTsa stamps whatever bytes the library passes as the imprint, so the check at the end
        // shows what the library hashed.
        var stamped = new CmsSignedData(IPkcs7Signer.TimestampLastPkcs7Signatures(merged,
            new SignatureTimestampConfiguration { TimestampRequester = new TestTsa(), HashAlgorithm = Sha256 }));
        var certificates = stamped.GetCertificates("Collection");
        var signers = stamped.GetSignerInfos().GetSigners().Cast<SignerInformation>().ToList();
        Assert.Equal(2, signers.Count);
        // Both signers must verify, each against the certificate found in the CMS by its SignerID,
        // so the merged CMS carries both certificates.
        Assert.All(signers, s => Assert.True(s.Verify(certificates.GetMatches(s.SignerID).Cast<Org.BouncyCastle.X509.X509Certificate>().Single())));
        var timestamps = signers.Select(s => s.UnsignedAttributes?[PkcsObjectIdentifiers.IdAASignatureTimeStampToken]).ToList();
        // Exactly one signer carries a timestamp token.
        var token = new Tsp.TimeStampToken(new CmsSignedData(Assert.Single(timestamps, t => t != null).AttrValues[0].GetEncoded()));
        // The token's imprint equals SHA-256 of that signer's signature value, so the stamp covers
        // the signature bytes.
        Assert.Equal(SHA256.HashData(signers[timestamps.FindIndex(t => t != null)].GetSignature()), token.TimeStampInfo.GetMessageImprintDigest());
    }

    // The second round learns from the certificate that the outside signature is ECDSA.
    [Fact]
    public void Pkcs7_FinalizesAnEcdsaSignatureInASecondRound()
    {
        using var key = ECDsa.Create(ECCurve.NamedCurves.nistP256);
        // A self-signed P-256 certificate, valid from yesterday to tomorrow, whose key signs
        // outside the library.
        var ec = new CertificateRequest("CN=EC Signer", key, HashAlgorithmName.SHA256).CreateSelfSigned(DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddDays(1));
        var data = Encoding.ASCII.GetBytes("content");
        var prepared = Pkcs7ExternalSigner.PrepareSignature(data, new Pkcs7Configuration { HashAlgorithm = Sha256, SigningCertificate = ec, Detached = true });
        // .NET's SignHash returns r and s joined (64 bytes on P-256), not DER, yet BouncyCastle
        // verifies the result, so finalizing stores the signature in a form BouncyCastle reads.
        var cms = new CmsSignedData(new CmsProcessableByteArray(data), Pkcs7ExternalSigner.FinalizeSignature(prepared, key.SignHash(prepared.Hash), null, null));
        Assert.True(cms.GetSignerInfos().GetSigners().Cast<SignerInformation>().Single().Verify(ToBc(ec)));
    }

    private sealed class TestTsa : BaseTimestampRequester
    {
        /// <summary>
        /// The base gets a local URI and two nulls; the override below answers without sending any
        /// request.
        /// </summary>
        public TestTsa() : base(new Uri("http://127.0.0.1/"), null, null) { }

        /// <summary>
        /// The received bytes become the imprint of a fresh BouncyCastle stamp.
        /// </summary>
        public override Precomputed.TimeStampResponse GetTimeStamp(byte[] data, string hashAlgorithmOid) =>
            new ExternalTimestampResponse { Asn1TimeStampResponse = Stamp(data).GetEncoded() };
    }

    private static Tsp.TimeStampResponseGenerator TsaResponder()
    {
        // Tokens are signed with Tsa's key over SHA-256 under the given policy OID.
        var generator = new Tsp.TimeStampTokenGenerator(BcPrivateKey(Tsa), ToBc(Tsa), Tsp.TspAlgorithms.Sha256, "1.2.3.4");
        // Tsa's certificate goes into each token, so a reader can find the signer.
        generator.SetCertificates(X509StoreFactory.Create("Certificate/Collection", new X509CollectionStoreParameters(new ArrayList { ToBc(Tsa) })));
        // TspAlgorithms.Allowed is the set of digests the responder accepts in requests.
        return new Tsp.TimeStampResponseGenerator(generator, Tsp.TspAlgorithms.Allowed);
    }

    /// <summary>
    /// Each call asks for a SHA-256 stamp of hash with nonce 1 and serial 2, stamped at the current
    /// UTC time.
    /// </summary>
    private static Tsp.TimeStampResponse Stamp(byte[] hash) =>
        TsaResponder().Generate(new Tsp.TimeStampRequestGenerator().Generate(Tsp.TspAlgorithms.Sha256, hash, Bc.One), Bc.Two, DateTime.UtcNow);

    private static byte[] Crl(X509Certificate2 issuer, params X509Certificate2[] revoked)
    {
        // .NET's CRL builder makes each given certificate a revoked entry. The CRL has number 1
        // and a next update seven days ahead, and is signed with issuer's RSA key, so issuer needs
        // its private key.
        var builder = new CertificateRevocationListBuilder();
        foreach (var certificate in revoked) builder.AddEntry(certificate);
        return builder.Build(issuer, System.Numerics.BigInteger.One, DateTimeOffset.UtcNow.AddDays(7), HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
    }

    // An OCSP response on subject, signed by signer, with count single responses.
    private static byte[] Ocsp(X509Certificate2 subject, BcStatus status, X509Certificate2 signer, int count = 1, params X509Certificate2[] certificates)
    {
        // The certificate ID always names Ca as issuer and uses SHA-1, whoever signs, so a
        // response signed by another key still describes subject under Ca.
        var id = new CertificateID(CertificateID.HashSha1, ToBc(Ca), ToBc(subject).SerialNumber);
        // The responder ID is taken from the signer's public key.
        var generator = new BasicOcspRespGenerator(ToBc(signer).GetPublicKey());
        // count identical single responses are added, all for the same ID.
        for (var i = 0; i < count; i++) generator.AddResponse(id, status, DateTime.UtcNow, DateTime.UtcNow.AddDays(1), null);
        // Only the certificates passed in are carried; by default, none.
        var basic = generator.Generate("SHA256WITHRSA", BcPrivateKey(signer), certificates.Select(ToBc).ToArray(), DateTime.UtcNow);
        return new OCSPRespGenerator().Generate(OCSPRespGenerator.Successful, basic).GetEncoded();
    }

    // PKCS#1 v1.5 signature of a precomputed hash, made outside the library.
    private static byte[] RawSign(X509Certificate2 certificate, byte[] hash, string digest = "SHA256", bool withNull = true)
    {
        // The DigestInfo is the digest OID, its parameters (NULL unless withNull is false) and the
        // hash, DER encoded.
        var oid = DigestUtilities.GetObjectIdentifier(digest);
        var info = new DigestInfo(withNull ? new AlgorithmIdentifier(oid, DerNull.Instance) : new AlgorithmIdentifier(oid), hash).GetDerEncoded();
        // Pkcs1Encoding over the raw RSA engine adds PKCS#1 v1.5 type 1 padding before the
        // private-key operation, giving a standard RSA signature of the hash.
        var rsa = new Pkcs1Encoding(new RsaEngine());
        rsa.Init(true, BcPrivateKey(certificate));
        return rsa.ProcessBlock(info, 0, info.Length);
    }
}
