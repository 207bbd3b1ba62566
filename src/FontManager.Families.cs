/*
 * Finds a font family by name: fonts added through AddFonts first, then the installed ones.
 */
using System.Drawing;

namespace Ralnoria.Pal;

public partial class FontManager
{
    private static FontFamily GetFontFamily(string name) =>
        m_privateFonts?.Families.FirstOrDefault(f => string.Equals(f.Name, name, StringComparison.OrdinalIgnoreCase)) ?? new FontFamily(name);
}
