/*
 * Extends TimeStampResponse with two settable properties: the raw ASN.1 timestamp response bytes
 * and a server URI string.
 */
using Org.BouncyCastle.Utilities;

namespace Ralnoria.Pal.Precomputed
{
    public class ExternalTimestampResponse : TimeStampResponse
    {
        public byte[] Asn1TimeStampResponse { get; set; }
        public string ServerUri { get; set; }
        
        public ExternalTimestampResponse()
        {
            
        }
    }
}
