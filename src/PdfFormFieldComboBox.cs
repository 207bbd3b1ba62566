/*
 * Describes a combo box field with its item entries, an editable flag, the current value and a
 * required flag.
 */
using System.Collections.Generic;

namespace Ralnoria.Pal
{
    public class PdfFormFieldComboBox : PdfFormField
    {
        public List<PdfFormItemEntry> Items { get; set; }

        public bool IsEditable { get; set; }

        public string Value { get; set; }

        /// <summary>
        /// This property indicates whether the field is required (validation).
        /// </summary>
        public bool IsRequired { get; set; }
    }
}
