/*
 * Holds a combo box's item list, a second list of values and the selected value as plain settable
 * properties. Both lists start null, and nothing here checks that the lists are the same length or
 * that Selected appears in either.
 */
using System.Collections.Generic;

namespace Ralnoria.Pal
{
    public class ComboBoxAttributes
    {
        private List<string> _items;
        private List<string> _values;
        private string _selectedValue;

        public ComboBoxAttributes()
        {
        }

        public List<string> Items
        {
            get
            {
                return _items;
            }
            set
            {
                _items = value;
            }
        }

        public List<string> Values
        {
            get
            {
                return _values;
            }
            set
            {
                _values = value;
            }
        }

        public string Selected
        {
            get
            {
                return _selectedValue;
            }
            set
            {
                _selectedValue = value;
            }
        }

    }
}
