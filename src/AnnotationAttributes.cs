/*
 * Holds the annotation tag text type for an annotation tag.
 */
using Binaron.Serializer;

namespace Ralnoria.Pal
{
    public class AnnotationAttributes
    {
        public AnnotationTagTextType AnnotationTagTextType { get; set; }

        public AnnotationAttributes()
        { 
        }
    }
}
