/*
 * Shared id, page number and rectangle for a form field to be created.
 */
using pdftron.PDF;

namespace Ralnoria.Pal
{
    public class BaseNewFormField
    {
         public BaseNewFormField()
        {
        }

        public string Id { get; set; }

        public int PageNumber { get; set; }

        public Rect Rect { get; set; }
    }
}
