/*
 * One tag found in the page text: where it is, what field it asks for and that field's settings.
 */
using pdftron.PDF;

namespace Ralnoria.Pal
{
    public class AdvancedTag
    {
        public string Id { get; set; }
        public int SignerIndex { get; set; }
        public int PageIndex { get; set; }
        public Rect Position { get; set; }
        public FormFieldType FieldType { get; set; }
        public bool IsPdfTagOnlyAndValue { get; set; }
        public SignatureAttributes SignatureAttributes { get; set; }
        public AttachmentAttributes AttachmentAttributes { get; set; }
        public TextBoxAttributes TextBoxAttributes { get; set; }
        public ComboBoxAttributes ComboBoxAttributes { get; set; }
        public CheckBoxAttributes CheckBoxAttributes { get; set; }
    }
}
