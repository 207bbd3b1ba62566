/*
 * Adds the finished CMS signature bytes to the result of signature preparation, so both can be
 * passed on together for finalization.
 */
using System.Diagnostics;

namespace Ralnoria.Pal.Precomputed
{
    public class SignatureFinalizationConfigurationCms : SignatureProcessedResultCms
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private byte[] CmsField;

        /// <summary>
        /// Passes the preparation result straight to the base constructor and sets nothing else.
        /// </summary>
        public SignatureFinalizationConfigurationCms(DynamicSignatureSerializationData signaturePreparationResult)
            : base(signaturePreparationResult)
        {
        }

        /// <summary>
        /// Null until assigned; nothing here checks the bytes.
        /// </summary>
        public byte[] Cms
        {
            get { return this.CmsField; }
            set { this.CmsField = value; }
        }
    }
}
