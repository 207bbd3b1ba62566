/*
 * Describes a text box field to add, with initial text and a read-only flag.
 */
namespace Ralnoria.Pal
{
    public class NewTextBox : BaseNewFormField
    {
        public string Text { get; set; }
        public bool IsReadOnly { get; set; }
    }
}
