/*
 * Lower and upper bounds for numeric input, held as strings rather than numbers.
 */
namespace Ralnoria.Pal
{
    public class NumericRange
    {
        public string From { get; set; }
        public string To { get; set; }
    }
}
