/*
 * Describes a combo box field to add: its choices and the preselected one.
 */
namespace Ralnoria.Pal
{
    public class NewComboBox : BaseNewFormField
    {
        public string[] Items { get; set; }
        public string SelectedItem { get; set; }
    }
}
