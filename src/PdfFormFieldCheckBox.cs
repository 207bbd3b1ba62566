/*
 * Describes a checkbox field read from a PDF, with its checked state, value string and export
 * value, and whether it is required. The value and the export value are kept apart because a PDF
 * may give a checkbox any export string, not only the usual on and off names. All members are
 * plain settable properties with no checks or defaults beyond the language's own.
 */
namespace Ralnoria.Pal
{
    public class PdfFormFieldCheckBox : PdfFormField
    {
        /// <summary>
        /// This property has two options. The first option (the default one) is a Value string, which is the value of the checkbox.
        /// It can be checked/unchecked.
        /// The second option is about the ExportValue. We need to know the exportvalue of the field (because it can have custom values), but we don't know to which checkbox is exported.
        /// In the second case we will set the ExportValue here.
        /// </summary>
        public bool IsChecked { get; set; }
        /// <summary>
        /// The value of this checkbox (value can be "Yes"/"No" or "Yes"/"Off" (depends on pdf field type).
        /// </summary>
        public string Value { get; set; }
        /// <summary>
        /// The export value of the checkbox (can be any string, depends on pdf).
        /// </summary>
        public string ExportValue { get; set; }

        /// <summary>
        /// This property indicates whether the field is required (validation).
        /// </summary>
        public bool IsRequired { get; set; }
    }
}
