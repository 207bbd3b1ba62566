/*
 * The tag grammar: {{#id:signerIndex:type(param=value,...):position(xfromright=N,yfromtop=N):common(defaultvalue=Text)}}
 */
namespace Ralnoria.Pal
{
    public partial class AdvancedTagExtractor
    {
        /// <summary>
        /// Every tag sits between these two delimiters; everything between them is read as one tag.
        /// </summary>
        public const string ADVANCED_TAG_START = "{{#";
        public const string ADVANCED_TAG_END = "}}";
        /// <summary>
        /// A section's settings sit between these parentheses as name=value pairs, split on
        /// PARAM_VALUE_SEPARATOR.
        /// </summary>
        public const string PARAM_START = "(";
        public const string PARAM_END = ")";
        public const string PARAM_VALUE_SEPARATOR = "=";

        public const string FIELD_SIGNATURE = "signature";
        public const string FIELD_SIGNATURETYPE = "type";
        public const string FIELD_AUTOMATICSIGNERPROFILE = "automaticsignerprofile";
        public const string FIELD_ATTACHMENT = "attachment";
        public const string FIELD_TEXTBOX = "textbox";
        /// <summary>
        /// Textbox and checkbox use the same "isrequired" setting name; the field type of the tag
        /// tells them apart.
        /// </summary>
        public const string FIELD_TEXTBOXISREQUIRED = "isrequired";
        public const string FIELD_COMBOBOX = "combobox";
        public const string FIELD_COMBOBOXITEMS = "items";
        public const string FIELD_CHECKBOX = "checkbox";
        public const string FIELD_CHECKBOXISREQUIRED = "isrequired";

        /// <summary>
        /// Name of the optional section after the field type; its two settings shift the tag's
        /// position.
        /// </summary>
        public const string EXTRA_ATTRIBUTES = "position";
        public const string ADJUST_POSITION_X_FROM_RIGHT = "xfromright";
        public const string ADJUST_POSITION_Y_FROM_TOP = "yfromtop";
        public const string EXTRA_ATTRIBUTES_COMMON = "common";
        /// <summary>
        /// Setting of the "common" section that gives the field's starting value.
        /// </summary>
        public const string COMMON_SET_DEFAULT_VALUE = "defaultvalue";
    }
}
