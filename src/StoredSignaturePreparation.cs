/*
 * Keeps a prepared signature's hash, certificate public key, precomputed document hash, CMS bytes
 * and document as settable properties, marked Serializable for runtime serialization.
 */
using System;

namespace Ralnoria.Pal;

[Serializable]
public class StoredSignaturePreparation
{

    public StoredSignaturePreparation()
    {

    }

    public byte[] HashToSign { get; set; }
    public byte[] CertificatePublicKey { get; set; }

    public Precomputed.DynamicSignatureProcessedResultDocumentHash Computed { get; set; }

    public byte[] Cms { get; set; }

    public byte[] Document { get; set; }
}
