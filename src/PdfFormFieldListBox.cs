/*
 * Describes a list box field with its item entries, a multiselect flag and a required flag.
 */
using System.Collections.Generic;

namespace Ralnoria.Pal
{
    public class PdfFormFieldListBox : PdfFormField
    {
        public List<PdfFormItemEntry> Items { get; set; }

        public bool IsMultiselect { get; set; }

        /// <summary>
        /// This property indicates whether the field is required (validation).
        /// </summary>
        public bool IsRequired { get; set; }
    }
}
