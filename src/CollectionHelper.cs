/*
 * Tells whether a string array holds any values.
 */
namespace Ralnoria.Pal
{
    internal static class CollectionHelper
    {
        public static bool HasValue(this string[] values) => values != null && values.Length > 0;

        public static bool HasValues(string[] values) => values.HasValue();
    }
}
