/*
 * Marks credentials supplied for CMS signing and adds nothing to the inherited digest, chain and
 * revocation members.
 */
namespace Ralnoria.Pal.Precomputed
{
    public class SignatureCryptographicDataCms : SignatureCryptographicData
    {
    }
}
