using System.Diagnostics;
using System.Text.RegularExpressions;
using pdftron.Common;
using pdftron.PDF;
using Xunit;

namespace Ralnoria.Pal.Tests;

public class SigningTests
{
    // A 4x2 opaque red PNG.
    private static readonly byte[] RedPng = Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAAAQAAAACCAYAAAB/qH1jAAAAEklEQVR42mP4z8DwHxkzoAsAAA8hD/H+RRRjAAAAAElFTkSuQmCC");
    private static readonly (byte[] Pkcs12, string Password) Id = TestCertificates.CreatePkcs12(TestCertificates.CreateCa());
    private readonly SignatureManager manager = new SignatureManager();
    private readonly DocumentUtilities utilities = new DocumentUtilities();

    [Fact]
    public void CertifyDocumentFromBytesAndStream()
    {
        var locked = manager.CertifyDocument(new CertifyDocumentParameter { PdfDocument = TestPdfs.Simple(), Certificate = Id.Pkcs12, CertificatePassword = Id.Password, SignatureFieldId = "Certification" });
        var open = manager.CertifyDocument(new CertifyDocumentParameterStream { Stream = new MemoryStream(TestPdfs.Simple()), Certificate = Id.Pkcs12, CertificatePassword = Id.Password, SignatureFieldId = "Certification", AllowChangesToDocumentAfterCertification = true }).ToArray();

        foreach (var (pdf, permission) in new[] { (locked, DigitalSignatureField.DocumentPermissions.e_no_changes_allowed), (open, DigitalSignatureField.DocumentPermissions.e_annotating_formfilling_signing_allowed) })
        {
            AssertSigned(pdf, 1);
            var doc = utilities.GetPdfDocument(pdf);
            Assert.True(utilities.IsDocumentCertified(doc));
            Assert.Equal(permission, doc.GetDigitalSignaturePermissions());
            Assert.Equal(permission != DigitalSignatureField.DocumentPermissions.e_no_changes_allowed, utilities.IsSigningAllowed(doc));
        }
        Assert.Throws<InvalidOperationException>(() => manager.CertifyDocument(new CertifyDocumentParameter { PdfDocument = open, Certificate = Id.Pkcs12, CertificatePassword = Id.Password, SignatureFieldId = "Again" }));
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
        var signed = manager.Sign(pm);

        AssertSigned(signed, 1);
        var doc = utilities.GetPdfDocument(signed);
        Assert.Equal(["Approval"], new DocumentParser().ExtractSignedSignatureFields(doc));
        var sig = doc.GetField("Approval").GetSDFObj().FindObj("V");
        Assert.Equal("Approved", sig.FindObj("Reason").GetAsPDFText());
        Assert.Equal("Lab", sig.FindObj("Location").GetAsPDFText());
        Assert.Equal((255, 0, 0), PixelAt(signed, 200, 550));
        Assert.Equal((255, 255, 255), PixelAt(signed, 200, 450));
    }

    [Fact]
    public void SignExistingFieldsOneAfterTheOther()
    {
        var forms = new FormFieldManager(TestPdfs.Simple());
        forms.AddSignatureField(new AppendNewSignature { Id = "First", PageIndex = 1, SignaturePosition = new Rect(50, 50, 200, 100) });
        forms.AddSignatureField(new AppendNewSignature { Id = "Second", PageIndex = 1, SignaturePosition = new Rect(250, 50, 400, 100) });
        var pm = Parameter(forms.Save());
        pm.SignatureId = "First";
        var once = manager.Sign(pm);
        AssertSigned(once, 1);

        pm = Parameter(once);
        pm.SignatureId = "Second";
        var twice = manager.Sign(pm);

        AssertSigned(twice, 2);
        Assert.True(twice.AsSpan().StartsWith(once));
        Assert.Equal(["First", "Second"], utilities.GetSignedSignatureFields(utilities.GetPdfDocument(twice)));
    }

    [Fact]
    public void WrongPkcs12PasswordFails()
    {
        var pm = Parameter(TestPdfs.Simple());
        pm.CertificatePassword = "wrong";
        pm.NewSignaturePosition = new NewSignaturePosition { SignaturePosition = new Rect(100, 500, 300, 600), PageIndex = 1, NewSignatureFieldId = "Approval" };
        Assert.Throws<PDFNetException>(() => manager.Sign(pm));
    }

    private static SignatureParameter Parameter(byte[] pdf) =>
        new SignatureParameter { PdfDocument = pdf, Certificate = Id.Pkcs12, CertificatePassword = Id.Password, SignatureImage = RedPng };

    // pdfsig finds count valid signatures, the last one covering the whole file.
    private static void AssertSigned(byte[] pdf, int count)
    {
        var report = Run("pdfsig", pdf);
        Assert.Equal(count, Regex.Matches(report, "Signature is Valid").Count);
        Assert.Contains("Total document signed", report);
    }

    // The colour that pdftoppm renders at (x, y) points of page 1.
    private static (int, int, int) PixelAt(byte[] pdf, int x, int y)
    {
        var ppm = Run("pdftoppm", pdf, "-r", "72", "-f", "1", "-l", "1");
        var header = Regex.Match(ppm, @"^P6\s+(\d+)\s+(\d+)\s+255\s");
        int width = int.Parse(header.Groups[1].Value), at = header.Length + 3 * ((int.Parse(header.Groups[2].Value) - y) * width + x);
        return (ppm[at], ppm[at + 1], ppm[at + 2]);
    }

    private static string Run(string tool, byte[] pdf, params string[] options)
    {
        var path = Path.GetTempFileName();
        File.WriteAllBytes(path, pdf);
        using var p = Process.Start(new ProcessStartInfo(tool, [.. options, path]) { RedirectStandardOutput = true, StandardOutputEncoding = System.Text.Encoding.Latin1 })!;
        var output = p.StandardOutput.ReadToEnd();
        p.WaitForExit();
        return output;
    }
}
