/*
 * Holds a text box's default text and whether the box is required; both are plain settable values,
 * defaulting to null and false.
 */
using System.Diagnostics;

namespace Ralnoria.Pal;

public class TextBoxAttributes
    {
        public TextBoxAttributes()
        {

        }

        [DebuggerBrowsable( DebuggerBrowsableState.Never )]
        private string _defaultText;
        [DebuggerBrowsable( DebuggerBrowsableState.Never )]
        private bool _isRequired;

        public string DefaultText
        {
            get => _defaultText;
            set => _defaultText = value;
        }

        public bool IsRequired
        {
            get => _isRequired;
            set => _isRequired = value;
        }


        

  }
