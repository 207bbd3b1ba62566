/*
 * CMS content whose bytes are already the message digest, so the CMS generator signs them as it is.
 */
using Org.BouncyCastle.Cms;

namespace Ralnoria.Pal.Precomputed;

public class ByteContentProcessable : CmsProcessableByteArray
{
    public ByteContentProcessable(byte[] digest) : base(digest)
    {
    }
}
