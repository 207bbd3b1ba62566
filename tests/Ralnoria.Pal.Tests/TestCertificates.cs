/*
 * Builds throwaway RSA certificates with the .NET CertificateRequest API: a self-signed CA, leaves
 * issued by it with optional CRL, OCSP and extended key usage extensions, and a password-protected
 * PKCS#12 with a leaf and the CA. NewRequest gives every certificate a SHA-256 signature and a
 * subject key identifier, which the leaf's authority key identifier points at. The BouncyCastle
 * helpers convert certificates and keys for code that reads CMS signatures, and Revocation pulls
 * revocation data out of a signer's signed attributes.
 */
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Cms;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Security;
using Ralnoria.Pal.Precomputed;

namespace Ralnoria.Pal.Tests;

// Test certificates: a CA, leaves signed by it, and a PKCS#12 of a leaf with the CA.
public static class TestCertificates
{
    /// <summary>
    /// Every PKCS#12 from CreatePkcs12 is exported under this password.
    /// </summary>
    public const string Password = "test";
    public const string TimeStamping = "1.3.6.1.5.5.7.3.8";

    public static X509Certificate2 CreateCa(string name = "CN=Ralnoria Test CA")
    {
        using var rsa = RSA.Create(2048);
        var request = NewRequest(name, rsa);
        // Marks the certificate as a CA with no path length limit, as a critical extension.
        request.CertificateExtensions.Add(new X509BasicConstraintsExtension(true, false, 0, true));
        request.CertificateExtensions.Add(new X509KeyUsageExtension(X509KeyUsageFlags.KeyCertSign | X509KeyUsageFlags.CrlSign, true));
        // The validity starts a day back, so the certificate is already valid when it is used.
        return request.CreateSelfSigned(DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddYears(5));
    }

    // A leaf with its key; eku (e.g. TimeStamping) is critical, as RFC 3161 asks.
    public static X509Certificate2 CreateLeaf(X509Certificate2 ca, string name = "CN=Ralnoria Test Signer",
        string crlUrl = null, string ocspUrl = null, string eku = null)
    {
        using var rsa = RSA.Create(2048);
        var request = NewRequest(name, rsa);
        // The leaf may only sign; it is not a CA.
        request.CertificateExtensions.Add(new X509KeyUsageExtension(X509KeyUsageFlags.DigitalSignature | X509KeyUsageFlags.NonRepudiation, true));
        request.CertificateExtensions.Add(X509AuthorityKeyIdentifierExtension.CreateFromCertificate(ca, true, false));
        if (eku != null) request.CertificateExtensions.Add(new X509EnhancedKeyUsageExtension(new OidCollection { new Oid(eku) }, true));
        if (crlUrl != null) request.CertificateExtensions.Add(CertificateRevocationListBuilder.BuildCrlDistributionPointExtension(new[] { crlUrl }));
        if (ocspUrl != null) request.CertificateExtensions.Add(new X509AuthorityInformationAccessExtension(new[] { ocspUrl }, null));
        // The serial is 8 random bytes; clearing the top bit keeps it positive when encoded as a
        // DER integer.
        var serial = RandomNumberGenerator.GetBytes(8);
        serial[0] &= 0x7F;
        // The leaf expires a day before the CA, so its validity fits inside the issuer's.
        using var certificate = request.Create(ca, DateTimeOffset.UtcNow.AddDays(-1), ca.NotAfter.AddDays(-1), serial);
        // The certificate from Create holds only the public key, so the RSA key is attached here
        // before the using block disposes rsa.
        return certificate.CopyWithPrivateKey(rsa);
    }

    // PKCS#12 of a new leaf signed by ca, with ca in the file too, under Password.
    public static byte[] CreatePkcs12(X509Certificate2 ca, string crlUrl = null, string ocspUrl = null)
    {
        using var leaf = CreateLeaf(ca, crlUrl: crlUrl, ocspUrl: ocspUrl);
        // The CA is copied from its raw data, so the bundle carries the CA's public certificate
        // without its private key.
        var collection = new X509Certificate2Collection { leaf, new X509Certificate2(ca.RawData) };
        return collection.Export(X509ContentType.Pkcs12, Password);
    }

    public static Org.BouncyCastle.X509.X509Certificate ToBc(X509Certificate2 certificate) => DotNetUtilities.FromX509Certificate(certificate);

    /// <summary>
    /// Exports the private RSA parameters, so the certificate's key must be exportable, as the keys
    /// made here are.
    /// </summary>
    public static AsymmetricKeyParameter BcPrivateKey(X509Certificate2 certificate) =>
        DotNetUtilities.GetRsaKeyPair(certificate.GetRSAPrivateKey().ExportParameters(true)).Private;

    // The first entry of a signer's Adobe revocation attribute, CRLs at index 0 and OCSP responses at 1; null without the attribute.
    public static byte[] Revocation(SignerInformation signer, int index) =>
        signer.SignedAttributes[new DerObjectIdentifier(IPkcs7Signer.ADOBE_REVOCATION_INFORMATION)] is { } attribute
            ? ((Asn1Sequence)((Asn1TaggedObject)((Asn1Sequence)attribute.AttrValues[0])[index]).GetObject())[0].GetEncoded() : null;

    private static CertificateRequest NewRequest(string name, RSA rsa)
    {
        var request = new CertificateRequest(name, rsa, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
        // Every certificate gets a subject key identifier, which the leaf's authority key
        // identifier refers to.
        request.CertificateExtensions.Add(new X509SubjectKeyIdentifierExtension(request.PublicKey, false));
        return request;
    }
}
