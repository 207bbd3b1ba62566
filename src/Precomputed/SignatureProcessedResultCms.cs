namespace Ralnoria.Pal.Precomputed
{
    public class SignatureProcessedResultCms : Ralnoria.Pal.Precomputed.DynamicSignatureSerializationData
    {
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private byte[] data;
        public SignatureProcessedResultCms()
        {
        }
        public SignatureProcessedResultCms(Ralnoria.Pal.Precomputed.DynamicSignatureSerializationData signatureSerializationData)
            : base(signatureSerializationData)
        {
        }
        public SignatureProcessedResultCms(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
            : base(info, context)
        {
            Data = (byte[])info.GetValue(StringCache.fx(914043506), typeof(byte[]));
        }
        public byte[] Data
        {
            get
            {
                return data;
            }
            set
            {
                data = value;
            }
        }
        protected override void AddObjectData(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
        {
            info.AddValue(StringCache.fx(914043506), Data);
        }
    }
}
