namespace Ralnoria.Pal.Precomputed
{
    public class SignatureResultFinalizationConfigurationCms : Ralnoria.Pal.Precomputed.DynamicSignatureProcessedResultHash
    {
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private byte[] cms;
        public SignatureResultFinalizationConfigurationCms(Ralnoria.Pal.Precomputed.DynamicSignatureSerializationData signaturePreparationResult) : base(signaturePreparationResult)
        {
        }
        public byte[] Cms
        {
            get
            {
                return cms;
            }
            set
            {
                cms = value;
            }
        }
    }
}
