/*
 * Holds the font name, family, size, bold and italic choice and text colour for text.
 */
using System.Drawing;

namespace Ralnoria.Pal;

public class FontSettings
{
    public string FontName { get; set; }
    public string FontFamily { get; set; }
    public double FontSize { get; set; }
    public bool FontStyleItalic { get; set; }
    public bool FontStyleBold { get; set; }
    public Color TextColor { get; set; }
}
