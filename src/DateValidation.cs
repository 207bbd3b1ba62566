/*
 * Holds one date format string, null until set; nothing here parses or checks dates with it.
 */
namespace Ralnoria.Pal
{
    public class DateValidation
    {
        string _dateFormat;

        public DateValidation()
        {
        }

        public string DateFormat
        {
            get
            {
                return _dateFormat;
            }

            set
            {
                _dateFormat = value;
            }
        }
    }
}
