/*
 * Holds the prepared-signing state returned by the CMS overload of ProcessSignature: the shared
 * base fields plus the document hash and the algorithm that produced it. It serializes through the
 * base class, which writes the common keys and then calls AddObjectData for the two keys added
 * here.
 */
using System;
using System.Runtime.Serialization;

namespace Ralnoria.Pal.Precomputed
{
    [Serializable]
    public class DynamicSignatureProcessedResultDocumentHash : DynamicSignatureSerializationData
    {
        public byte[] DocumentHash { get; set; }
        public Digest.DigestAlgorithms HashAlgorithm { get; set; }

        public DynamicSignatureProcessedResultDocumentHash()
        {
        }

        public DynamicSignatureProcessedResultDocumentHash(DynamicSignatureSerializationData signatureSerializationData) :
            base(signatureSerializationData)
        {
        }

        public DynamicSignatureProcessedResultDocumentHash(SerializationInfo info, StreamingContext context) : base(
            info, context)
        {
            // These key names must match the ones written in AddObjectData.
            DocumentHash = (byte[])info.GetValue("hash", typeof(byte[]));
            HashAlgorithm = (Digest.DigestAlgorithms)info.GetValue("hashAlgorithm", typeof(Digest.DigestAlgorithms));
        }

        protected override void AddObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("hash", DocumentHash);
            info.AddValue("hashAlgorithm", HashAlgorithm);
        }
    }
}
