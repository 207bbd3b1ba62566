/*
 * Holds the details shown with a signature: reason, location, contact information, signing time,
 * appearance image and custom key/value fields. It is a plain holder with no checks, and every
 * member stays null until set.
 */
using System;
using System.Diagnostics;
using System.Collections.Generic;
using System.Drawing;

namespace Ralnoria.Pal.Precomputed
{
    public class SignatureInformation
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string _ReasonField;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string _LocationField;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string _ContactInformationField;

        /// <summary>
        /// Nullable, so a signing time that was never set stays distinct from any real DateTime
        /// value.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private DateTime? _LocalTimeInUtcField;

        /// <summary>
        /// A System.Drawing Bitmap; this class does not dispose it, so disposing it stays the
        /// caller's task.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private Bitmap _SignatureAppearanceImageField;

        /// <summary>
        /// A list of pairs rather than a dictionary, so entries keep their order and the same key
        /// may appear more than once.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private List<KeyValuePair<string, string>> _CustomFieldsField;

        public SignatureInformation()
        {
        }

        public string Reason {
            get { return this._ReasonField; }
            set { this._ReasonField = value; }
        }

        public string Location {
            get { return this._LocationField; }
            set { this._LocationField = value; }
        }

        public string ContactInformation {
            get { return this._ContactInformationField; }
            set { this._ContactInformationField = value; }
        }

        public DateTime? LocalTimeInUtc {
            get { return this._LocalTimeInUtcField; }
            set { this._LocalTimeInUtcField = value; }
        }

        public Bitmap SignatureAppearanceImage {
            get { return this._SignatureAppearanceImageField; }
            set { this._SignatureAppearanceImageField = value; }
        }

        public List<KeyValuePair<string, string>> CustomFields {
            get { return this._CustomFieldsField; }
            set { this._CustomFieldsField = value; }
        }
    }
}
