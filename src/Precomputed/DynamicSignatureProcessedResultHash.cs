/*
 * Holds the prepared-signing state returned for a signing certificate: the prepared CMS, the hash
 * to sign, the signer and its chain. When serialized, certificates are stored as raw encoded bytes
 * and parsed back with CertificateHelper.ParseCertificate, so the X509Certificate2 objects
 * themselves never go into the stream.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Security.Cryptography.X509Certificates;


 
namespace Ralnoria.Pal.Precomputed
{
    [Serializable]
    public class DynamicSignatureProcessedResultHash : DynamicSignatureSerializationData
    {
        public byte[] PreparedCms { get; set; }
        public byte[] Hash { get; set; }
        public X509Certificate2 SigningCertificate { get; set; }
        public Digest.DigestAlgorithms HashAlgorithm { get; set; }
        
        public List<X509Certificate2> CertificateChain { get; set; }
        
        public DynamicSignatureProcessedResultHash()
        {
        }

        public DynamicSignatureProcessedResultHash(DynamicSignatureSerializationData signatureSerializationData) : base(signatureSerializationData)
        {
        }

        public DynamicSignatureProcessedResultHash(SerializationInfo info, StreamingContext context) : base(info, context)
        {
            PreparedCms = (byte[])info.GetValue("preparedCms", typeof(byte[]));
            Hash = (byte[])info.GetValue("hash", typeof(byte[]));
            SigningCertificate = CertificateHelper.ParseCertificate((byte[])info.GetValue("signerCertificate", typeof(byte[])));

            // A chain written as null reads back as null, and an empty list reads back as an empty
            // list, so callers must handle both.
            var certChainRawList = (List<byte[]>)info.GetValue("certificateChain", typeof(List<byte[]>));
            if (certChainRawList != null)
            {
                CertificateChain = new List<X509Certificate2>();
                foreach (var certRaw in certChainRawList)
                {
                    CertificateChain.Add(CertificateHelper.ParseCertificate(certRaw));
                }
            }
            
            HashAlgorithm = (Digest.DigestAlgorithms)info.GetValue("hashAlgorithm", typeof(Digest.DigestAlgorithms));
        }

        protected override void AddObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("preparedCms", PreparedCms);
            info.AddValue("hash", Hash);
            // SigningCertificate must be set before serialization, because its RawData is read
            // without a null check.
            info.AddValue("signerCertificate", SigningCertificate.RawData);
            
            // Stays null when there is no chain, so the reader can tell a missing chain from an
            // empty one.
            List<byte[]> certificateChainRaw = null;
            if (CertificateChain != null)
            {
                certificateChainRaw = new List<byte[]>();
                foreach (var cert in CertificateChain)
                {
                    certificateChainRaw.Add(cert.RawData);
                }
            }
            info.AddValue("certificateChain", certificateChainRaw);
            info.AddValue("hashAlgorithm", HashAlgorithm);
        }
    }
}
