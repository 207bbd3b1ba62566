/*
 * Pairs an identifier string with a list of byte arrays held as roots.
 */
using System.Collections.Generic;

namespace Ralnoria.Pal
{
    public class CachedCertificateRoot
    {
        public CachedCertificateRoot()
        {
        }

        public string Identifier { get; set; }

        public List<byte[]> Roots { get; set; }
    }
}
