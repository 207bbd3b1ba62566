/*
 * Identifies the signing certificate by a lookup string instead of a certificate object. The Type
 * value states how Identifier is to be read, either as a subject name or as a SHA-1 thumbprint.
 */
using System.Diagnostics;

namespace Ralnoria.Pal.Precomputed
{
    public class SignatureCryptographicDataCertificateStore : SignatureCryptographicData
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string _IdentifierField;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private CertificateDescriptorTypes _TypeField;

        public string Identifier
        {
            get { return _IdentifierField; }
            set { _IdentifierField = value; }
        }

        /// <summary>
        /// Defaults to Subject, the enum's zero value, when never set.
        /// </summary>
        public CertificateDescriptorTypes Type
        {
            get { return _TypeField; }
            set { _TypeField = value; }
        }
        
        public enum CertificateDescriptorTypes
        {
            Subject,
            Sha1Thumbprint,
        }
    }
}
