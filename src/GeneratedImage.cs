/*
 * Holds a generated image's path, size and index as settable properties.
 */
using System.Drawing;

namespace Ralnoria.Pal;

public class GeneratedImage
{
    public string  Path  { get; set; }
    public Size    Size  { get; set; }
    public int     Index { get; set; }
}
