/*
 * Holds two independent check box flags, checked and required; both start false, and nothing here
 * links one to the other.
 */
namespace Ralnoria.Pal
{
    public class CheckBoxAttributes
    {
        private bool _checked;
        private bool _isRequired;

        public CheckBoxAttributes()
        {
        }

        public bool Checked
        {
            get
            {
                return _checked;
            }
            set
            {
                _checked = value;
            }
        }

        public bool IsRequired
        {
            get
            {
                return _isRequired;
            }
            set
            {
                _isRequired = value;
            }
        }
    }
}
