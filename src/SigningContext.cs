/*
 * What CreateProcessConfiguration gathers for the dynamic and remote signing paths.
 */
using System.Security.Cryptography.X509Certificates;
using Ralnoria.Pal.Precomputed;

namespace Ralnoria.Pal
{
    /// <summary>
    /// Holds the process configuration, the certificate and CMS cryptographic data, and the signing
    /// certificate as plain settable properties, with no checks or defaults of its own.
    /// </summary>
    internal class SigningContext
    {
        public SignatureProcessConfiguration SignatureConfiguration { get; set; }
        public SignatureCryptographicDataCertificate SignatureConfigurationCertificate { get; set; }
        public SignatureCryptographicDataCms SignatureConfigurationCms { get; set; }
        public X509Certificate2 SigningCertificate { get; set; }
    }
}
