/*
 * Describes a radio button field: whether it starts checked, whether it selects in unison with
 * others in the same position, whether a click can turn it off, its value, and whether it is
 * required. These are plain booleans and a string with no logic here, so the behaviour they
 * describe depends entirely on the code that reads them.
 */
namespace Ralnoria.Pal
{
    public class PdfFormFieldRadioButton : PdfFormField
    {
        /// <summary>
        /// If the button must be checked at startup. It's already checked, you cannot uncheck it from the user because it will generate validation error.
        /// </summary>
        public bool IsChecked { get; set; }

        /// <summary>
        /// IsSelectInUnison property. If on true, this radio button will change the state of other radiobutton that has the same position.
        /// </summary>
        public bool IsSelectInUnison { get; set; }

        /// This property define the button behaviour when you want to toggle the checkbox.
        /// If on true, the buttons will turn on/off if you click on it.
        /// If on false, the button will only turn on (you cannot uncheck it).
        public bool IsToggleToOff { get; set; }

        /// <summary>
        /// the value of the checkbox.
        /// </summary>
        public string Value { get; set; }

        /// <summary>
        /// This property indicates whether the field is required (validation).
        /// </summary>
        public bool IsRequired { get; set; }
    }
}
