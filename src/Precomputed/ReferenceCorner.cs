/*
 * Names the four page corners as zero to three, with LowerLeft first as the default.
 */
namespace Ralnoria.Pal.Precomputed
{
    /// <summary>
    /// ReferenceCorner
    /// </summary>
    public enum ReferenceCorner
    {
        LowerLeft = 0,
        LowerRight = 1,
        UpperLeft = 2,
        UpperRight = 3
    }
}
