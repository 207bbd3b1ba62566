/*
 * Number input rules: whether decimals are allowed, the decimal separator, and the permitted
 * range.
 */
namespace Ralnoria.Pal
{
    public class NumberValidation
    {
        public bool AllowFloatingPointNumbers { get; set; }
        public string DecimalSeparator { get; set; }
        public NumericRange Range { get; set; }
    }
}
