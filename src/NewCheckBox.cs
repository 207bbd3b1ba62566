/*
 * Describes a checkbox field to add, with its initial checked state.
 */
namespace Ralnoria.Pal
{
    public class NewCheckBox : BaseNewFormField
    {
        public bool IsChecked { get; set; }
    }
}
