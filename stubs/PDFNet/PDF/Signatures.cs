// Stand-in for the PDF SDK (written from the library's callers): the standard signature handler and signature permissions.
using System;
using System.Linq;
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
        public SignatureHandlerId AddStdSignatureHandler(byte[] pkcs12Buffer, string password) => new StdSignatureHandler(pkcs12Buffer, password);

        // The certification signature's /DocMDP level: /Reference[0] /TransformParams /P (2 when absent).
        public DigitalSignatureField.DocumentPermissions GetDigitalSignaturePermissions()
        {
            var docMdp = GetRoot().FindObj("Perms")?.FindObj("DocMDP");
            if (docMdp == null) return DigitalSignatureField.DocumentPermissions.e_unrestricted;
            var p = docMdp.FindObj("Reference")?.GetAt(0)?.FindObj("TransformParams")?.FindObj("P");
            return (DigitalSignatureField.DocumentPermissions)Math.Clamp((int)(p?.GetNumber() ?? 2), 1, 3);
        }

        public bool HasSignatures() => Fields(sdf).Any(f => f.GetType() == Field.Type.e_signature && f.GetValueAsBool());
    }
}
