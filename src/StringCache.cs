/*
 * Gives back the decimal text of a hidden string's id.
 */
using System.Globalization;

namespace Ralnoria.Pal
{
    internal static class StringCache
    {
        public static string fx(int id) => id.ToString(CultureInfo.InvariantCulture);
    }
}
