/*
 * Signs and certifies small PDFs through SignatureManager with a freshly generated test
 * certificate. The results are checked with pdfsig, DocumentUtilities, DocumentParser and a
 * poppler rendering. Each call takes the whole PDF and returns new bytes, so a second signature is
 * made by feeding the first output back in, and the test confirms that the earlier bytes are kept
 * as a prefix. Certification is tried with and without later changes allowed, checking the
 * permission it records and whether signing is still allowed afterwards.
 */
using System.Drawing;
using pdftron.Common;
using pdftron.PDF;
using Xunit;

namespace Ralnoria.Pal.Tests;

public class SigningTests
{
    /// <summary>
    /// One PKCS#12 is built once for the class and shared by every test, since making RSA keys is
    /// slow.
    /// </summary>
    private static readonly byte[] Pkcs12 = TestCertificates.CreatePkcs12(TestCertificates.CreateCa());
    private readonly SignatureManager manager = new SignatureManager();
    private readonly DocumentUtilities utilities = new DocumentUtilities();

    [Fact]
    public void CertifyDocumentFromBytesAndStream()
    {
        // Without AllowChangesToDocumentAfterCertification the certification forbids all changes;
        // the stream variant's result is turned into bytes with ToArray.
        var locked = manager.CertifyDocument(new CertifyDocumentParameter { PdfDocument = TestPdfs.Simple(), Certificate = Pkcs12, CertificatePassword = TestCertificates.Password, SignatureFieldId = "Certification" });
        var open = manager.CertifyDocument(new CertifyDocumentParameterStream { Stream = new MemoryStream(TestPdfs.Simple()), Certificate = Pkcs12, CertificatePassword = TestCertificates.Password, SignatureFieldId = "Certification", AllowChangesToDocumentAfterCertification = true }).ToArray();

        // Each output is paired with the permission it should carry, so both paths run the same
        // checks.
        foreach (var (pdf, permission) in new[] { (locked, DigitalSignatureField.DocumentPermissions.e_no_changes_allowed), (open, DigitalSignatureField.DocumentPermissions.e_annotating_formfilling_signing_allowed) })
        {
            TestPdfs.AssertSigned(pdf, 1);
            var doc = utilities.GetPdfDocument(pdf);
            Assert.True(utilities.IsDocumentCertified(doc));
            Assert.Equal(permission, doc.GetDigitalSignaturePermissions());
            // Signing stays allowed only when certification did not forbid all changes.
            Assert.Equal(permission != DigitalSignatureField.DocumentPermissions.e_no_changes_allowed, utilities.IsSigningAllowed(doc));
        }
        // Certifying a document that is already certified throws, even when its certification
        // allows signing.
        Assert.Throws<InvalidOperationException>(() => manager.CertifyDocument(new CertifyDocumentParameter { PdfDocument = open, Certificate = Pkcs12, CertificatePassword = TestCertificates.Password, SignatureFieldId = "Again" }));
    }

    [Fact]
    public void SignOnNewVisibleField()
    {
        var pm = Parameter(TestPdfs.Simple());
        pm.NewSignaturePosition = new NewSignaturePosition { SignaturePosition = new Rect(100, 500, 300, 600), PageIndex = 1, NewSignatureFieldId = "Approval" };
        pm.DictionaryExtraInformations = new SignatureDictionaryExtraInformations
        {
            Reason = "Approved", Location = "Lab", ContactInformation = "signer@example.org", EnvelopeId = "envelope-1", CustomFields = [new("Department", "QA")]
        };
        // With NewSignaturePosition set, Sign creates the "Approval" field itself before signing
        // it.
        var signed = manager.Sign(pm);

        TestPdfs.AssertSigned(signed, 1);
        var doc = utilities.GetPdfDocument(signed);
        Assert.Equal(["Approval"], new DocumentParser().ExtractSignedSignatureFields(doc));
        var sig = doc.GetField("Approval").GetSDFObj().FindObj("V");
        Assert.Equal("Approved", sig.FindObj("Reason").GetAsPDFText());
        Assert.Equal("Lab", sig.FindObj("Location").GetAsPDFText());
        using var shown = TestPdfs.Render(signed);
        // The point (200, 550 in PDF space) lies inside the 100–300 by 500–600 rect and shows the
        // red signature image, while 450 lies below the rect and stays white.
        Assert.Equal(Color.Red.ToArgb(), shown.GetPixel(200, shown.Height - 550).ToArgb());
        Assert.Equal(Color.White.ToArgb(), shown.GetPixel(200, shown.Height - 450).ToArgb());
    }

    [Fact]
    public void SignExistingFieldsOneAfterTheOther()
    {
        var forms = new FormFieldManager(TestPdfs.Simple());
        forms.AddSignatureField(new AppendNewSignature { Id = "First", PageIndex = 1, SignaturePosition = new Rect(50, 50, 200, 100) });
        forms.AddSignatureField(new AppendNewSignature { Id = "Second", PageIndex = 1, SignaturePosition = new Rect(250, 50, 400, 100) });
        var pm = Parameter(forms.Save());
        pm.SignatureId = "First";
        // The signature field to fill is chosen by SignatureId, so Sign needs no position here.
        var once = manager.Sign(pm);
        TestPdfs.AssertSigned(once, 1);

        pm = Parameter(once);
        pm.SignatureId = "Second";
        var twice = manager.Sign(pm);

        TestPdfs.AssertSigned(twice, 2);
        // The second signature is an incremental update: the once-signed bytes stay as an
        // unchanged prefix, which is why pdfsig finds both signatures valid.
        Assert.True(twice.AsSpan().StartsWith(once));
        Assert.Equal(["First", "Second"], utilities.GetSignedSignatureFields(utilities.GetPdfDocument(twice)));
    }

    [Fact]
    public void WrongPkcs12PasswordFails()
    {
        var pm = Parameter(TestPdfs.Simple());
        pm.CertificatePassword = "wrong";
        pm.NewSignaturePosition = new NewSignaturePosition { SignaturePosition = new Rect(100, 500, 300, 600), PageIndex = 1, NewSignatureFieldId = "Approval" };
        // A wrong PKCS#12 password surfaces as the pdftron exception rather than being wrapped.
        Assert.Throws<PDFNetException>(() => manager.Sign(pm));
    }

    private static SignatureParameter Parameter(byte[] pdf) =>
        new SignatureParameter { PdfDocument = pdf, Certificate = Pkcs12, CertificatePassword = TestCertificates.Password, SignatureImage = TestPdfs.Png(Color.Red) };

    // Keys differing only in case are found, read and removed when the case is to be ignored.
    [Fact]
    public void SignatureField_IgnoresCaseWhenAsked()
    {
        var field = new Ralnoria.Pal.Precomputed.SignatureField();
        field.SetProperty("Reason", "approval");
        // Lookups ignore case only when the second argument is true.
        Assert.Equal((true, "approval"), (field.HasProperty("REASON", true), field.GetProperty("reason", true)));
        field.RemoveProperty("REASON", true);
        Assert.Equal(0, field.PropertyCount);
    }
}
