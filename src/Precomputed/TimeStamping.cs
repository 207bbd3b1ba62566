/*
 * The signing engine that prepares, finalizes and timestamps documents; its work belongs to a later issue.
 */
using Ralnoria.Pal.Precomputed;

namespace RalnoRia.Pdf.TimeStamping
{
    internal class Latin1TextCodec
    {
        public Latin1TextCodec(byte[] documentContent)
        {
        }

        public DynamicSignatureSerializationData ProcessSignatureBasedOnDataProvided(SignatureProcessConfiguration configuration,
            SignatureCryptographicDataCertificate cryptographicData, bool hashOnly) => throw new NotSupportedException("issue 6: the signing engine");

        public DynamicSignatureProcessedResultDocumentHash ProcessSignatureBasedOnDataProvided(SignatureProcessConfiguration configuration,
            SignatureCryptographicDataCms cryptographicData, int certificateChainCrlsMax, int certificateChainOcspMax, int certificateChainMax)
            => throw new NotSupportedException("issue 6: the signing engine");
    }

    internal class Latin1TextHolder
    {
        public byte[] FinalizeDocument(SignatureFinalizationConfigurationHash configuration) => throw new NotSupportedException("issue 6: the signing engine");

        public byte[] FinalizeDocument(SignatureFinalizationConfigurationCms configuration) => throw new NotSupportedException("issue 6: the signing engine");
    }

    internal class ByteBufferCodec
    {
        public ByteBufferCodec(byte[] documentContent)
        {
        }

        public byte[] AddTimestampToDocument(SignatureTimestampConfiguration timestampConfiguration, Digest.DigestAlgorithms hashAlgorithm)
            => throw new NotSupportedException("issue 6: the signing engine");
    }
}
