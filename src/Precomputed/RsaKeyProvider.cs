/*
 * A throwaway RSA key and self-signed certificate, made once, that sign the placeholder CMS.
 */
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Security;

namespace Ralnoria.Pal.Precomputed;

internal static class RsaKeyProvider
{
    /// <summary>
    /// Lazy in its default mode builds the pair once, on first use, even with concurrent callers.
    /// Every later call gets the same certificate and key.
    /// </summary>
    private static readonly Lazy<(Org.BouncyCastle.X509.X509Certificate Certificate, AsymmetricCipherKeyPair Key)> Pair = new(() =>
    {
        using var rsa = RSA.Create(2048);
        var request = new CertificateRequest("CN=Placeholder", rsa, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
        // Valid from a day before creation to ten years after.
        using var certificate = request.CreateSelfSigned(DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddYears(10));
        // The private parameters are exported before rsa is disposed at the end of the lambda.
        return (DotNetUtilities.FromX509Certificate(certificate), DotNetUtilities.GetRsaKeyPair(rsa.ExportParameters(true)));
    });

    public static Org.BouncyCastle.X509.X509Certificate GetX509Cert() => Pair.Value.Certificate;

    public static AsymmetricCipherKeyPair GetPrivateKey() => Pair.Value.Key;
}
