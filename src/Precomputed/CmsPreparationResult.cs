/*
 * Carries the state between preparing a CMS signature and completing it. It holds the prepared CMS
 * bytes, the hash to be signed, the signing certificate and the digest algorithm. Serialization is
 * custom: the certificate is stored as its raw DER bytes and parsed again with
 * CertificateHelper.ParseCertificate when the object is rebuilt. The keys written in GetObjectData
 * must match the ones read in the serialization constructor.
 */
using System;
using System.Runtime.Serialization;
using System.Security.Cryptography.X509Certificates;

namespace Ralnoria.Pal.Precomputed;

[Serializable]
public class CmsPreparationResult : ISerializable {
    private byte[] hash;
    private Digest.DigestAlgorithms hashAlgorithm;
    private byte[] preparedCms;
    private X509Certificate2 signingCertificate;

    /// <summary>
    /// Leaves every member unset; callers fill them through the properties.
    /// </summary>
    public CmsPreparationResult()
    {
    }

    /// <summary>
    /// Reads the same four keys that GetObjectData writes, and parses the certificate again from
    /// its stored raw bytes.
    /// </summary>
    public CmsPreparationResult(SerializationInfo info, StreamingContext context)
    {
        PreparedCms = (byte[])info.GetValue("PreparedCms", typeof(byte[]));
        Hash = (byte[])info.GetValue("Hash", typeof(byte[]));
        SigningCertificate =
            CertificateHelper.ParseCertificate((byte[])info.GetValue("SigningCertificate", typeof(byte[])));
        HashAlgorithm = (Digest.DigestAlgorithms)info.GetValue("HashAlgorithm", typeof(Digest.DigestAlgorithms));
    }

    public byte[] PreparedCms
    {
        get => preparedCms;
        set => preparedCms = value;
    }

    public byte[] Hash
    {
        get => hash;
        set => hash = value;
    }

    public X509Certificate2 SigningCertificate
    {
        get => signingCertificate;
        set => signingCertificate = value;
    }

    public Digest.DigestAlgorithms HashAlgorithm
    {
        get => hashAlgorithm;
        set => hashAlgorithm = value;
    }

    public void GetObjectData(SerializationInfo info, StreamingContext context)
    {
        info.AddValue("PreparedCms", PreparedCms);
        info.AddValue("Hash", Hash);
        // SigningCertificate must be set before serializing, because its RawData is read without a
        // null check.
        info.AddValue("SigningCertificate", SigningCertificate.RawData);
        info.AddValue("HashAlgorithm", HashAlgorithm);
    }
}
