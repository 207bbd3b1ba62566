/*
 * Tests for SignatureManager's signing paths: a dynamic signature on a new field, a second locking
 * signature on an existing field with PAdES and PDF/A options, LTV signing that embeds CRL and
 * OCSP answers from a local responder or signs without them when it is down, chain lookup in the
 * user root store, timestamp failures, and two-step remote signing. All of them share one test CA
 * and PKCS#12. Signed output is checked with TestPdfs.AssertSigned, and LastSigner extracts the
 * CMS signer from the last ByteRange to inspect the embedded revocation data.
 */
using System.Drawing;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.RegularExpressions;
using Org.BouncyCastle.Cms;
using Org.BouncyCastle.X509;
using pdftron.PDF;
using Ralnoria.Pal.Precomputed;
using RevocationResponder;
using Xunit;

namespace Ralnoria.Pal.Tests;

public class DynamicSigningTests
{
    /// <summary>
    /// The CA and its PKCS#12 are created once and shared by every test in the class.
    /// </summary>
    private static readonly X509Certificate2 Ca = TestCertificates.CreateCa();
    private static readonly byte[] Pkcs12 = TestCertificates.CreatePkcs12(Ca);

    /// <summary>
    /// Baseline parameters for signing with a visible signature at a new position on page 1; each
    /// test overrides only the fields it exercises.
    /// </summary>
    private static SignatureParameter Parameter(byte[] pdf) => new SignatureParameter
    {
        PdfDocument = pdf,
        Certificate = Pkcs12,
        CertificatePassword = TestCertificates.Password,
        SignatureImage = TestPdfs.Png(Color.Blue, 60, 20),
        DynamicOptions = new SignatureDynamicOptions(),
        NewSignaturePosition = new NewSignaturePosition { PageIndex = 1, SignaturePosition = new Rect(100, 100, 200, 60) }
    };

    [Fact]
    public void DynamicSignatureOnNewFieldIsValidAtItsPixelPosition()
    {
        var pm = Parameter(TestPdfs.Simple());
        pm.DictionaryExtraInformations = new SignatureDictionaryExtraInformations { Reason = "Approved", SigningApplicationName = "RalnoriaApp" };
        var signed = new SignatureManager().Sign(pm);

        TestPdfs.AssertSigned(signed, 1);
        var document = new PDFDoc(signed, signed.Length);
        var field = document.GetField("Signature1");
        var rect = new Annot(field.GetSDFObj()).GetRect();
        var height = document.GetPage(1).GetPageHeight();
        // The position is read as pixels from the top left at 0.72 points per pixel. x1 = 100 *
        // 0.72 = 72, x2 = (100 + 200) * 0.72 = 216, the top is 100 * 0.72 = 72 below the page top,
        // and the bottom is (100 + 60) * 0.72 = 115.2. Rounding to two places absorbs
        // floating-point noise.
        Assert.Equal(new[] { 72, height - 115.2, 216, height - 72 }.Select(v => Math.Round(v, 2)), new[] { rect.x1, rect.y1, rect.x2, rect.y2 }.Select(v => Math.Round(v, 2)));
        var signature = field.GetSDFObj().FindObj("V");
        Assert.Equal("adbe.pkcs7.detached", signature.FindObj("SubFilter").GetName());
        // The SigningApplicationName given in the dictionary extras appears as the Prop_Build App
        // Name.
        Assert.Equal("RalnoriaApp", signature.FindObj("Prop_Build").FindObj("App").FindObj("Name").GetName());
    }

    [Fact]
    public void SecondDynamicSignatureOnExistingFieldKeepsTheFirstValidAndLocks()
    {
        var form = new FormFieldManager(TestPdfs.Simple());
        form.AddSignatureField(new AppendNewSignature { Id = "Approval", PageIndex = 1, SignaturePosition = new Rect(300, 100, 450, 150) });
        // The first signature goes on a default new field, leaving the prepared Approval field
        // empty for the second signature.
        var first = new SignatureManager().Sign(Parameter(form.Save()));
        var pm = Parameter(first);
        pm.SignatureId = "Approval";
        pm.LockDocumentWithSignature = true;
        pm.DynamicOptions.PadesPart4CompliantSignature = true;
        pm.DynamicOptions.PdfACompliantSignature = true;
        var second = new SignatureManager().Sign(pm);

        TestPdfs.AssertSigned(second, 2);
        var root = new PDFDoc(second, second.Length).GetRoot();
        // The PAdES and PDF/A options are expected to add a DSS with one certificate and an ADBE
        // extension level to the catalog.
        Assert.Equal(1, root.FindObj("DSS").FindObj("Certs").Size());
        Assert.NotNull(root.FindObj("Extensions").FindObj("ADBE").FindObj("ExtensionLevel"));
        var parsed = new DocumentParser().GetFormFields(new MemoryStream(second), new DocumentParsionOptions());
        // A locking signature makes the parser refuse further processing, and the reason names the
        // locking field.
        Assert.False(parsed.CanDocumentBeProcessed);
        Assert.Contains("'Approval'", parsed.ReasonForProcessingDocumentNotAllowed);
    }

    [Fact]
    public void LtvSignatureCarriesTheResponderCrlAndOcspAndSignsWithoutThemWhenItIsDown()
    {
        using var responder = new Responder(Ca);
        var pkcs12 = TestCertificates.CreatePkcs12(Ca, responder.CrlUrl, responder.OcspUrl);
        var leaf = X509CertificateLoader.LoadPkcs12(pkcs12, TestCertificates.Password);
        SignatureParameter Ltv()
        {
            var pm = Parameter(TestPdfs.Simple());
            (pm.Certificate, pm.DynamicOptions.EnableLTV) = (pkcs12, true);
            // Cached roots keyed by the leaf's thumbprint supply the CA directly, so chain
            // building does not consult any certificate store.
            pm.CachedCertificateRoots = new List<CachedCertificateRoot> { new CachedCertificateRoot { Identifier = leaf.Thumbprint, Roots = new List<byte[]> { Ca.RawData } } };
            return pm;
        }

        // The leaf is revoked first, so the embedded answers are the responder's live ones.
        responder.Revoke(leaf);
        var signed = new SignatureManager().Sign(Ltv());
        TestPdfs.AssertSigned(signed, 1);
        var signer = LastSigner(signed);
        // Index 0 of the signer's embedded revocation data is parsed as a CRL and index 1 as an
        // OCSP response.
        var crl = new X509CrlParser().ReadCrl(TestCertificates.Revocation(signer, 0));
        Assert.Equal(TestCertificates.ToBc(Ca).SubjectDN, crl.IssuerDN);
        Assert.True(crl.IsRevoked(TestCertificates.ToBc(leaf)));
        var ocsp = CertificateRevocationChecker.ParseOcsp(TestCertificates.Revocation(signer, 1));
        Assert.Equal(CertificateStatus.Revoked, CertificateRevocationChecker.GetCertificateStatus(ocsp, out _));

        // Disposing the responder takes it offline; signing must still succeed, just without an
        // embedded CRL.
        responder.Dispose();
        var offline = new SignatureManager().Sign(Ltv());
        TestPdfs.AssertSigned(offline, 1);
        Assert.Null(TestCertificates.Revocation(LastSigner(offline), 0));
    }

    // Without cached roots the chain comes from the store, found by the leaf's authority key identifier.
    [Fact]
    public void LtvFindsTheChainInTheCurrentUserRootStore()
    {
        // A unique subject keeps this CA apart from any other entry in the user's root store.
        var ca = TestCertificates.CreateCa("CN=Root Store CA " + Guid.NewGuid());
        using var responder = new Responder(ca);
        var pm = Parameter(TestPdfs.Simple());
        (pm.Certificate, pm.DynamicOptions.EnableLTV) = (TestCertificates.CreatePkcs12(ca, responder.CrlUrl, responder.OcspUrl), true);
        using var store = new X509Store(StoreName.Root, StoreLocation.CurrentUser);
        store.Open(OpenFlags.ReadWrite);
        var root = X509CertificateLoader.LoadCertificate(ca.RawData);
        store.Add(root);
        try
        {
            var signed = new SignatureManager().Sign(pm);
            TestPdfs.AssertSigned(signed, 1);
            Assert.NotNull(TestCertificates.Revocation(LastSigner(signed), 1));
        }
        finally { store.Remove(root); }
    }

    [Fact]
    public void TimestampFailureIsSkippedOnlyWhenSkipTimestampErrorIsSet()
    {
        var url = Responder.FreeUrl();
        var logged = new List<Exception>();
        // With SkipTimestampError set, a failed timestamp is reported through Log and signing
        // continues.
        var manager = new SignatureManager { SkipTimestampError = true };
        manager.Log += (e, message) => logged.Add(e);
        var pm = Parameter(TestPdfs.Simple());
        pm.DynamicOptions.Timestamping = new TimestampingInformation { Url = url };

        TestPdfs.AssertSigned(manager.Sign(pm), 1);
        Assert.Contains(logged, e => e is TimeStampingException);
        pm.DynamicOptions.Timestamping = new TimestampingInformation { Url = url };
        // A manager without the flag lets the same failure escape as TimeStampingException.
        Assert.Throws<TimeStampingException>(() => new SignatureManager().Sign(pm));
    }

    [Fact]
    public void TimestampDocumentFailsWithTheRequesterException()
    {
        var url = Responder.FreeUrl();
        var e = Assert.Throws<TimeStampingException>(() => new SignatureManager().TimestampDocument(TestPdfs.Simple(), new TimestampingInformation { Url = url }));
        // The exception message carries the timestamp URL that failed.
        Assert.Contains(url, e.Message);
    }

    [Fact]
    public void RemoteSignatureIsValidAndItsIdentifierIsUsedOnce()
    {
        var leaf = TestCertificates.CreateLeaf(Ca);
        var folder = Directory.CreateTempSubdirectory().FullName;
        var manager = new SignatureManager();
        SignaturePreparationResult Prepare()
        {
            var pm = Parameter(TestPdfs.Simple());
            (pm.Certificate, pm.CertificatePassword, pm.DynamicOptions) = (leaf.RawData, null, null);
            return manager.PrepareDocumentForRemoteSignature(pm, folder);
        }

        var prepared = Prepare();
        // Preparation leaves exactly one file in the folder, named by the returned identifier.
        Assert.Equal(prepared.Identifier, Path.GetFileName(Assert.Single(Directory.GetFiles(folder))));
        // The test signs the prepared SHA-256 hash with the leaf's RSA key using PKCS#1 padding,
        // standing in for the remote signer.
        var signed = manager.FinalizeDocumentForRemoteSignature(prepared.Identifier, leaf.GetRSAPrivateKey().SignHash(prepared.HashToSign, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1), folder);
        TestPdfs.AssertSigned(signed, 1);
        // Finalizing deletes the prepared file, which is why reusing the same identifier below
        // throws.
        Assert.Empty(Directory.GetFiles(folder));
        Assert.Throws<ArgumentException>(() => manager.FinalizeDocumentForRemoteSignature(prepared.Identifier, new byte[256], folder));
        // An identifier containing a directory part is rejected rather than resolved outside the
        // folder.
        Assert.Throws<ArgumentException>(() => manager.FinalizeDocumentForRemoteSignature("../" + prepared.Identifier, new byte[256], folder));
        var other = Prepare();
        using var otherKey = RSA.Create(2048);
        // A signature made with a key other than the certificate's is rejected.
        Assert.Throws<ArgumentException>(() => manager.FinalizeDocumentForRemoteSignature(other.Identifier, otherKey.SignHash(other.HashToSign, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1), folder));
    }

    /// <summary>
    /// Takes the last /ByteRange [0 a b ...] in the file. The hex contents lie between offsets a +
    /// 1 and b - 1, skipping the angle brackets, and decode to CMS data that must hold exactly one
    /// signer.
    /// </summary>
    private static SignerInformation LastSigner(byte[] pdf)
    {
        var text = Encoding.Latin1.GetString(pdf);
        var range = Regex.Matches(text, @"/ByteRange\s*\[\s*0\s+(\d+)\s+(\d+)").Last();
        var hex = text[(int.Parse(range.Groups[1].Value) + 1)..(int.Parse(range.Groups[2].Value) - 1)];
        return new CmsSignedData(Convert.FromHexString(hex)).GetSignerInfos().GetSigners().Cast<SignerInformation>().Single();
    }
}
