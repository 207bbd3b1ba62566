// Signs a PDF on a new visible signature field and lists the signed fields of the result.
// Usage: dotnet run --project example -- in.pdf cert.p12 password image.png out.pdf
using pdftron.PDF;
using Ralnoria.Pal;

if (args.Length != 5)
{
    Console.Error.WriteLine("usage: example in.pdf cert.p12 password image.png out.pdf");
    return 2;
}

LicenseInitialization.Initialize();
var signed = new SignatureManager().Sign(new SignatureParameter
{
    PdfDocument = File.ReadAllBytes(args[0]),
    Certificate = File.ReadAllBytes(args[1]),
    CertificatePassword = args[2],
    SignatureImage = File.ReadAllBytes(args[3]),
    NewSignaturePosition = new NewSignaturePosition
    {
        SignaturePosition = new Rect(50, 50, 250, 130), PageIndex = 1, NewSignatureFieldId = "Signature1"
    },
    DictionaryExtraInformations = new SignatureDictionaryExtraInformations { Reason = "Approved" }
});
File.WriteAllBytes(args[4], signed);

using var document = new DocumentUtilities().GetPdfDocument(signed);
Console.WriteLine("signed fields: " + string.Join(", ", new DocumentUtilities().GetSignedSignatureFields(document)));
return 0;
