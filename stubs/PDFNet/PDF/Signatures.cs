// Stand-in for the PDF SDK (written from the library's callers): the standard signature handler and signature permissions.
using System;
using pdftron.SDF;

namespace pdftron.SDF
{
    public class SignatureHandlerId
    {
    }
}

namespace pdftron.PDF
{
    public class DigitalSignatureField
    {
        public enum DocumentPermissions { e_no_changes_allowed = 1, e_formfilling_signing_allowed, e_annotating_formfilling_signing_allowed, e_unrestricted }
    }

    public partial class PDFDoc
    {
        public SignatureHandlerId AddStdSignatureHandler(byte[] pkcs12Buffer, string password) => throw Todo.Issue(5);
        public DigitalSignatureField.DocumentPermissions GetDigitalSignaturePermissions() => throw Todo.Issue(4);
        public bool HasSignatures() => throw Todo.Issue(4);
    }
}
