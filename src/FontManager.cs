/*
 * Caches PDFTron fonts created for one document, one per style and size pair, and disposes them
 * all together. Font files registered through AddFonts go into a collection shared by every
 * instance.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Text;
using pdftron.PDF;
using Font = pdftron.PDF.Font;

namespace Ralnoria.Pal;

public partial class FontManager : IDisposable
{
    private readonly PDFDoc m_doc;
    private readonly string m_fontName;
    /// <summary>
    /// Tuple keys compare by value, so the same style and size always reach the same entry.
    /// </summary>
    private readonly Dictionary<Tuple<FontStyle, int>, Font?> m_registeredFonts;
    private static   PrivateFontCollection? m_privateFonts;

    public FontManager(PDFDoc doc, string fontName)
    {
        m_doc           = doc;
        m_fontName      = fontName;
        m_registeredFonts = new Dictionary<Tuple<FontStyle, int>, Font?>();
    }

    /// <summary>
    /// Creates the shared collection on first use; a file that fails to load is ignored without
    /// notice.
    /// </summary>
    public static void AddFonts(string path)
    {
        if (m_privateFonts == null)
        {
            m_privateFonts = new PrivateFontCollection();
        }

        try
        {
            m_privateFonts.AddFontFile(path);
        }
        catch (Exception)
        {
        }
    }

    /// <summary>
    /// A blank configured font name falls back to Arial. A new font is stored in the cache before
    /// it is returned, so later calls with the same key get that same object.
    /// </summary>
    public Font? GetCachedFont(FontStyle style, int fontSize)
    {
        var key = new Tuple<FontStyle, int>(style, fontSize);

        if (m_registeredFonts.ContainsKey(key))
        {
            return m_registeredFonts[key];
        }

        if (string.IsNullOrWhiteSpace(m_fontName))
        {
            using var fontDescriptor = new System.Drawing.Font(GetFontFamily("Arial"), fontSize, style);
            var newFont = Font.CreateCIDTrueTypeFont(m_doc, fontDescriptor, true, true);
            m_registeredFonts.Add(key, newFont);

            return newFont;
        }
        else
        {
            using var fontDescriptor = new System.Drawing.Font(GetFontFamily(m_fontName), fontSize, style);
            var newFont = Font.CreateCIDTrueTypeFont(m_doc, fontDescriptor, true, true);
            m_registeredFonts.Add(key, newFont);

            return newFont;
        }
    }

    public void Dispose()
    {
        foreach (var font in m_registeredFonts.Values)
        {
            font?.Dispose();
        }
    }
}
