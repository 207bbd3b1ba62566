/*
 * Declares the signing contract: certify a document given as a stream or a byte array, or sign
 * one.
 */
using System.IO;
using System.Security.Cryptography.X509Certificates;

namespace Ralnoria.Pal
{
    public interface ISignatureManager
    {
        MemoryStream CertifyDocument(CertifyDocumentParameterStream sm);
        byte[] CertifyDocument(CertifyDocumentParameter sm);

        byte[] Sign(SignatureParameter pm);
    }
}
