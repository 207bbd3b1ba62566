/*
 * Base description of a form field on a page: its id, the recipient mapping it is assigned to, its
 * field type, its page number, and its designer and default flags. Geometry is held twice, once as
 * separate numbers and once as Size and Position objects, and setting one form leaves the other as
 * it was.
 */
namespace Ralnoria.Pal
{
    public class PdfFormField
    {
        public string Id { get; set; }
        public string AssignedToRecipientMappingId { get; set; }

        public FormFieldType PdfFormFieldType { get; set; }

        public double Height { get; set; }
        public double Width { get; set; }

        public double Left { get; set; }
        public double Top { get; set; }

        public int PageNumber { get; set; }

        public bool IsAddedFromDesigner { get; set; }

        public bool IsDefaultOverwritten { get; set; }

        public SizeX Size { get; set; }

        public PointX Position { get; set; }

        public string DOMElementId { get; set; }
    }
}
