/*
 * Holds the input rules for a text field: a validation type, tooltip and placeholder, and one
 * settings object each for regex, date and number rules.
 */
namespace Ralnoria.Pal
{
    public class InputValidation
    {
        public TextInputValidationType ValidationType { get; set; }

        public string Tooltip { get; set; }
        public string Placeholder { get; set; }

        public RegexValidation RegexValidation { get; set; }
        public DateValidation DateValidation { get; set; }
        public NumberValidation NumberValidation { get; set; }
    }
}
