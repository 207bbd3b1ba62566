/*
 * Supplies the signing certificate directly as an X509Certificate2 object, in addition to the
 * chain and revocation data inherited from the base.
 */
using System.Diagnostics;
using System.Security.Cryptography.X509Certificates;

namespace Ralnoria.Pal.Precomputed
{
    public class SignatureCryptographicDataCertificate : SignatureCryptographicData
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private X509Certificate2 _SigningCertificate;

        /// <summary>
        /// Null until assigned; the setter takes any value without checking it.
        /// </summary>
        public X509Certificate2 SigningCertificate
        {
            get { return _SigningCertificate; }
            set { _SigningCertificate = value; }
        }
    }
}
