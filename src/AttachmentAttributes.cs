/*
 * Holds an attachment tag's text, with underscores already turned to spaces.
 */
using Binaron.Serializer;

namespace Ralnoria.Pal
{
    public class AttachmentAttributes
    {
        public string AttachmentText { get; set; }

        public AttachmentAttributes()
        { 
        }
    }
}
