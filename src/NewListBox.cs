/*
 * Describes a list box field to add, with items, selections and a multiselect flag.
 */
namespace Ralnoria.Pal
{
    public class NewListBox : BaseNewFormField
    {
        public bool AllowMultipleItemSelection { get; set; }
        public string[] SelectedItems { get; set; }
        public string[] Items { get; set; }
    }
}
