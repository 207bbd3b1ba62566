/*
 * Lays out a string as aligned lines that fit a maximum width, then writes them into a PDF content
 * stream through a PDFTron ElementWriter. CalculateElementSize splits the text on newlines and
 * measures each line with the resolved font. Lines that are too wide are wrapped at '-', '@', '_'
 * and '.', and one TextElement per output line is stored in _elements with its alignment offset.
 * DrawText turns a range of those stored lines into positioned text runs. DrawToPage and
 * DrawToAppearance recalculate and draw in one call, while WriteCalculatedElements reuses an
 * earlier calculation.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using pdftron.Common;
using pdftron.PDF;
using Ralnoria.Pal.Precomputed;
using pdftron.SDF;

namespace Ralnoria.Pal;

public class TextBlockElement : BaseElement
{
	[DebuggerBrowsable( DebuggerBrowsableState.Never )]
    private bool _writeToExistingTextBlock;
	[DebuggerBrowsable( DebuggerBrowsableState.Never )]
    private bool _bold;
	[DebuggerBrowsable( DebuggerBrowsableState.Never )]
    private bool _italic;
	[DebuggerBrowsable( DebuggerBrowsableState.Never )]
    private bool _shortenWord;
	[DebuggerBrowsable( DebuggerBrowsableState.Never )]
    private bool _stripWord;
	[DebuggerBrowsable( DebuggerBrowsableState.Never )]
    private int _leading;
	[DebuggerBrowsable( DebuggerBrowsableState.Never )]
    private bool _pdfACompliantColorSpace;
	/// <summary>
	/// Null when the instance was built from a font directly; ResolveFont consults it only while
	/// _font is still null.
	/// </summary>
	private readonly FontManager _fontManager;
	/// <summary>
	/// Resolved lazily and then kept, so Bold, Italic or FontSize changed after the first
	/// resolution no longer change the face; FontSize still sets the size passed to SetFont.
	/// </summary>
	private pdftron.PDF.Font _font;

	/// <summary>
	/// True when the font reports no standard Type 1 font type; every measuring and drawing path
	/// then builds runs with CreateUnicodeTextRun instead of CreateTextRun.
	/// </summary>
	private bool _isUnicodeFont;
	/// <summary>
	/// Lines produced by the last CalculateElementSize; cleared and rebuilt on each calculation and
	/// read by DrawText.
	/// </summary>
	private readonly List<TextElement> _elements = new List<TextElement>();
	private readonly string _text;

    [DebuggerBrowsable( DebuggerBrowsableState.Never )]
    private int _fontSize = 9;

    [DebuggerBrowsable( DebuggerBrowsableState.Never )]
    private bool _wordWrap = true;

    [DebuggerBrowsable( DebuggerBrowsableState.Never )]
    private TextHorizontalAlignment _alignment = TextHorizontalAlignment.Left;

    /// <summary>
    /// No Leading is set here, so the gap between lines stays zero unless a caller sets it.
    /// </summary>
    public TextBlockElement( FontManager fontManager, string text, double maxLineWidth ) : base( maxLineWidth )
    {
        if ( fontManager == null )
        {
            throw new ArgumentNullException( nameof( fontManager ) );
        }

        _fontManager = fontManager;
        _text = text;
    }

    public TextBlockElement(pdftron.PDF.Font font, string text, double maxLineWidth ) : base( maxLineWidth )
    {
        if (font == null)
        {
            throw new ArgumentNullException(nameof(font));
        }

        _font = font;
        _text = text;
    }

    /// <summary>
    /// Starts with a zero-height size and a leading of 2, so with the default FontSize of 9 each
    /// line takes 11 units.
    /// </summary>
    public TextBlockElement(FontManager fontManager, string text, double maxLineWidth, double positionX, double positionY) : this(fontManager, text, new SizeD(maxLineWidth, 0), new PointD(positionX, positionY), 2)
    {
    }

    public TextBlockElement(FontManager fontManager, string text, SizeD size, PointD position, int leading) : base(size, position)
    {
        if (fontManager == null)
        {
            throw new ArgumentNullException(nameof(fontManager));
        }

        _text = text;
        Leading = leading;
        _fontManager = fontManager;
    }

    public bool WriteToExistingTextBlock
    {

        get => _writeToExistingTextBlock;
        set => _writeToExistingTextBlock = value;
    }

    public int FontSize
    {
        get => _fontSize;
        set => _fontSize = value;
    }

    public bool Bold
    {
        get => _bold;
        set => _bold = value;
    }

    public bool Italic
    {
        get => _italic;
        set => _italic = value;
    }

    public bool WordWrap
    {
        get => _wordWrap;
        set => _wordWrap = value;
    }

    public bool ShortenWord
    {
        get => _shortenWord;
        set => _shortenWord = value;
    }

    public bool StripWord
    {
        get => _stripWord;
        set => _stripWord = value;
    }

    public TextHorizontalAlignment Alignment
    {
        get => _alignment;
        set => _alignment = value;
    }

    public int Leading
    {
        get => _leading;
        set => _leading = value;
    }

    /// <summary>
    /// Distance between baselines: with FontSize 9 and Leading 2 it is 11, which is also the height
    /// each line adds to CalculatedSize.
    /// </summary>
    public double LineHeight => FontSize + Leading;

    public bool PdfACompliantColorSpace
    {

        get => _pdfACompliantColorSpace;
        set => _pdfACompliantColorSpace = value;
    }

    public int NumberOfCalculatedLines => _elements.Count;

    public string FontFamily => _font?.GetName();

    private void ResolveFont()
    {
        if (_font == null)
        {
            FontStyle fontStyle = FontStyle.Regular;
            if (Bold)
            {
                fontStyle |= FontStyle.Bold;
            }

            if (Italic)
            {
                fontStyle |= FontStyle.Italic;
            }

            _font = _fontManager.GetCachedFont(fontStyle, FontSize);
        }
        // Runs on every call, even when the font was already set, so the flag always matches the
        // current font.
        _isUnicodeFont = (_font.GetStandardType1FontType() == pdftron.PDF.Font.StandardType1Font.e_null);
    }

    private Element CreateElement(PDFDoc doc, string textRun, bool isUnicodeText, ElementBuilder elementBuilder)
    {
        // A null run yields null, so measuring a missing next segment gives nothing to draw;
        // GetTextElementLength turns that into width 0.
        if (textRun == null)
        {
            return null;
        }

        Element element = (isUnicodeText) ? elementBuilder.CreateUnicodeTextRun(textRun) : elementBuilder.CreateTextRun(textRun);
        GState gState = element.GetGState();

        using ColorPt colorPoint = new((double)Color.R / 255, (double)Color.G / 255, (double)Color.B / 255, (double)Color.A / 255);

        // With PdfACompliantColorSpace the RGB space comes from PdfUtilities for this document;
        // otherwise a DeviceRGB space is created. In both cases the space is disposed once the
        // graphics state has been set.
        using ( pdftron.PDF.ColorSpace colorSpaceRgb = PdfACompliantColorSpace
            ? PdfUtilities.GetRgbColorSpace( doc )
            : pdftron.PDF.ColorSpace.CreateDeviceRGB() )
        {
            gState.SetFillColorSpace( colorSpaceRgb );
            gState.SetFillColor( colorPoint );
            gState.SetFont( _font, FontSize );
        }




        return element;
    }

    private double GetTextElementLength(PDFDoc doc, string textRun, bool isUnicodeText, ElementBuilder elementBuilder)
    {
        Element element = CreateElement(doc, textRun, isUnicodeText, elementBuilder);

        if (element == null)
        {
            return 0;
        }

        return element.GetTextLength();
    }

    /// <summary>
    /// Splits one segment that is wider than the line by measuring prefixes of 2 up to wordLength -
    /// 1 characters and returning the longest one that stays below the width. With ShortenWord each
    /// candidate carries "...". With ShortenWord or StripWord, startIndex skips the whole segment
    /// so the rest of it is dropped; otherwise startIndex moves only past the returned prefix, and
    /// the remainder starts the next line.
    /// </summary>
    private string BuildLineInner(string text, double maximumLineWidth, int wordLength, bool isUnicodeText, ElementBuilder elementBuilder, ref double lineWidth, ref int startIndex)
    {
        string newWord = text.Substring(startIndex, 1);
        if (ShortenWord)
        {
            newWord += "...";
        }
        lineWidth = (isUnicodeText ? elementBuilder.CreateUnicodeTextRun(newWord) : elementBuilder.CreateTextRun(newWord)).GetTextLength();

        for (int j = 1; j < wordLength - 1; j++)
        {
            var nextWord = text.Substring(startIndex, j + 1);
            if (ShortenWord)
            {
                nextWord += "...";
            }

            var element = isUnicodeText ? elementBuilder.CreateUnicodeTextRun(nextWord) : elementBuilder.CreateTextRun(nextWord);
            var nextWordWidth = element.GetTextLength();

            // A candidate exactly as wide as the maximum already counts as too wide, so the
            // previous prefix is returned and lineWidth keeps that prefix's width.
            if (nextWordWidth >= maximumLineWidth)
            {
                if (ShortenWord || StripWord)
                {
                    startIndex = startIndex + wordLength;
                }
                else
                {
                    startIndex = startIndex + newWord.Length;
                }

                return newWord;
            }

            newWord = nextWord;
            lineWidth = nextWordWidth;

        }

        if (ShortenWord || StripWord)
        {
            startIndex = startIndex + wordLength;
        }
        else
        {
            startIndex = startIndex + newWord.Length;
        }

        return newWord;
    }

    /// <summary>
    /// Returns the text from startIndex up to, but not including, indexes[endIndexIndex], or null
    /// past the last break or the end of the text. For "ab-cd" with breaks [2, 5], (0, 0) gives
    /// "ab" and (0, 1) gives "ab-cd".
    /// </summary>
    private static string BuildLineGetWord(string text, List<int> indexes, int startIndex, int endIndexIndex)
    {
        if (endIndexIndex > indexes.Count - 1 || startIndex >= text.Length)
        {
            return null;
        }

        return text.Substring(startIndex, indexes[endIndexIndex] - startIndex);
    }

    private Element BuildLineStartText(ElementBuilder elementBuilder)
    {
        ResolveFont();

        Element element = elementBuilder.CreateTextBegin(_font, FontSize);
        GState gState = element.GetGState();

        gState.SetLeading(FontSize + Leading);

        return element;
    }

    private void BuildLineWriteStart(ElementWriter elementWriter, PDFDoc doc, pdftron.PDF.Page page, Element startElement)
    {
        // A null page means the writer begins on the document itself, which is what DrawText asks
        // for when drawing with text rotation.
        if (page == null)
        {
            elementWriter.Begin(doc);
        }
        else
        {
            elementWriter.Begin(page);
        }
        elementWriter.WriteElement(startElement);
    }

    private void BuildLinePersist(string rawText, double lineWidth)
    {
        double lineOffsetX = 0;

        // Lines as wide as MaxLineWidth or wider, which can happen when WordWrap is off, keep an
        // offset of 0 whatever the alignment. Example: MaxLineWidth 100 and a 60-wide line give 40
        // for Right and 20 for Center.
        if (lineWidth < MaxLineWidth)
        {
            switch (Alignment)
            {
                case TextHorizontalAlignment.Left:
                    // when writing from left to right (English) we want to NOT offset the text, because it starts on the left
                    lineOffsetX = 0;
                    break;
                case TextHorizontalAlignment.Right:
                    // when writing from left to right (English) we need to offset the text to the right
                    lineOffsetX = MaxLineWidth - lineWidth;
                    break;
                case TextHorizontalAlignment.Center:
                    // when writing from left to right (English) we need to offset the text by half of the remaining width
                    lineOffsetX = (MaxLineWidth - lineWidth) / 2;
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        _elements.Add(new TextElement { OffsetX = lineOffsetX, Text = rawText, TextLength = lineWidth });
    }

    private Element BuildLineEndText(ElementBuilder elementBuilder)
    {
        Element element = elementBuilder.CreateTextEnd();

        return element;
    }

    private void BuildLineWriteEnd(ElementWriter elementWriter, Element endElement)
    {
        elementWriter.WriteElement(endElement);
    }

    private void BuildLineEnd(ElementWriter elementWriter)
    {
        elementWriter.End();
    }

    /// <summary>
    /// Greedy wrapping over the break positions: each pass tries to extend the current line to the
    /// next break, and keeps the longer line while its width stays strictly below the maximum. When
    /// the line cannot grow, it is stored and the next line starts at the break character itself,
    /// so "ab-cd" split at '-' gives "ab" and "-cd". A segment that is too wide on its own goes
    /// through BuildLineInner.
    /// </summary>
    private void BuildLine(PDFDoc doc, string text, List<int> indexes, double maximumLineWidth, ElementBuilder elementBuilder)
    {
        int startIndex = 0;
        int endIndexIndex = 0;
        string currentWord = BuildLineGetWord(text, indexes, startIndex, endIndexIndex);
        double currentLineWidth = GetTextElementLength(doc, currentWord, _isUnicodeFont, elementBuilder);

        do
        {
            string nextWord = BuildLineGetWord(text, indexes, startIndex, endIndexIndex + 1);
            double nextLineWidth = GetTextElementLength(doc, nextWord, _isUnicodeFont, elementBuilder);

            if (nextWord != null && nextLineWidth < maximumLineWidth)
            {
                currentWord = nextWord;
                currentLineWidth = nextLineWidth;
                endIndexIndex++;
            }
            else if (currentLineWidth > maximumLineWidth)
            {
                currentWord = BuildLineInner(text, maximumLineWidth, currentWord.Length, _isUnicodeFont, elementBuilder, ref currentLineWidth, ref startIndex);
                BuildLinePersist(currentWord, currentLineWidth);

                // After a shortened or stripped segment, startIndex already points past it, so
                // whitespace is skipped and the break index moved on. Otherwise endIndexIndex
                // stays put, and the leftover characters of the same segment are measured next.
                if (ShortenWord || StripWord)
                {
                    MoveIndexAfterWhiteSpace(text, indexes, ref startIndex, ref endIndexIndex);
                }
                currentWord = BuildLineGetWord(text, indexes, startIndex, endIndexIndex);
                currentLineWidth = GetTextElementLength(doc, currentWord, _isUnicodeFont, elementBuilder);
            }
            else
            {
                BuildLinePersist(currentWord, currentLineWidth);
                startIndex = indexes[endIndexIndex];
                MoveIndexAfterWhiteSpace(text, indexes, ref startIndex, ref endIndexIndex);
                currentWord = BuildLineGetWord(text, indexes, startIndex, endIndexIndex);
                currentLineWidth = GetTextElementLength(doc, currentWord, _isUnicodeFont, elementBuilder);
            }
        } while (currentWord != null);
    }

    /// <summary>
    /// Skips whitespace from startIndex but never past the last character. It then advances
    /// endIndexIndex by one, and further while the break it names lies before startIndex, stopping
    /// at the last entry, which CalculateElementSize sets to the line length.
    /// </summary>
    private static void MoveIndexAfterWhiteSpace(string text, List<int> indexes, ref int startIndex, ref int endIndexIndex)
    {
        while (startIndex < text.Length - 1 && string.IsNullOrWhiteSpace(text.Substring(startIndex, 1)))
        {
            startIndex = startIndex + 1;
        }

        endIndexIndex = endIndexIndex + 1;

        while (endIndexIndex < indexes.Count - 1 && indexes[endIndexIndex] < startIndex)
        {
            endIndexIndex = endIndexIndex + 1;
        }
    }

    /// <summary>
    /// Builds a translation to the line's position; with text rotation the position is first mapped
    /// through PdfUtilities.GetRotationPoint, and the matrix is then adjusted for the page by
    /// UpdateRotationMatrix.
    /// </summary>
    private Matrix2D GetPageMatrix(pdftron.PDF.Page page, double positionX, double positionY, bool useTextRotation)
    {
        var matrix = new Matrix2D(1, 0, 0, 1, 0, 0);
        if (useTextRotation)
        {
            var rotationPoint = PdfUtilities.GetRotationPoint(page, new PointD(positionX, positionY));
            matrix.Translate(rotationPoint.x, rotationPoint.y);
        }
        else
        {
            matrix.Translate(positionX, positionY);
        }

        if (useTextRotation)
        {
            PdfUtilities.UpdateRotationMatrix(page, ref matrix);
        }

        return matrix;
    }

    private void DrawText(PDFDoc doc, pdftron.PDF.Page page, ElementWriter elementWriter, ElementBuilder elementBuilder, int offsetLines, int numberOfLines, bool useTextRotation)
    {
        double positionX = Position.X;
        // Position is the top of the block, so the first baseline sits one font size below it.
        // Each line then moves down by FontSize + Leading, giving baselines at 691, 680 and 669
        // for Y 700, size 9 and leading 2.
        double positionY = Position.Y - FontSize;

        // With WriteToExistingTextBlock set, the caller must already have begun the writer and
        // text object, for example through CreateTextBegin, and must close them afterwards with
        // CreateTextEnd.
        if (!WriteToExistingTextBlock)
        {
            var startElement = BuildLineStartText(elementBuilder);

            BuildLineWriteStart(elementWriter, useTextRotation ? doc : null, useTextRotation ? null : page, startElement);
        }

        int appendUntilIndex = Math.Min(_elements.Count, offsetLines + numberOfLines);
        for (int i = offsetLines; i < appendUntilIndex; i++)
        {
            var element = _elements[i];
            var el = CreateElement(doc, element.Text, _isUnicodeFont, elementBuilder);
            el.GetGState().SetLeading(Leading);
            // Each run gets its own text matrix at the line's position plus its alignment offset.
            using (var matrix = GetPageMatrix(page, positionX + element.OffsetX, positionY, useTextRotation))
            {
                el.SetTextMatrix(matrix);
            }

            positionY -= FontSize + Leading;
            elementWriter.WriteElement(el);
            elementWriter.WriteElement(elementBuilder.CreateTextNewLine());
        }

        if (!WriteToExistingTextBlock)
        {
            // The rotated path writes only the text-end element and leaves the writer open for the
            // caller to end; the page path also ends the writer.
            if (useTextRotation)
            {
                Element endElement = BuildLineEndText(elementBuilder);
                BuildLineWriteEnd(elementWriter, endElement);
            }
            else
            {
                CreateTextEnd(elementBuilder, elementWriter);
            }
        }
    }

    public override RectangleD DrawToPage(PDFDoc doc, pdftron.PDF.Page page, ElementWriter elementWriter, ElementBuilder elementBuilder)
    {
        // Recalculates the layout before drawing, so the lines reflect the current settings rather
        // than an earlier calculation.
        elementBuilder.Reset();

        RectangleD elementSize = CalculateElementSize(doc, page, elementWriter, elementBuilder);

        DrawText(doc, page, elementWriter, elementBuilder, 0, _elements.Count, false);

        return elementSize;
    }

    public RectangleD DrawToAppearance(PDFDoc doc, pdftron.PDF.Page page, ElementWriter elementWriter, ElementBuilder elementBuilder)
    {
        elementBuilder.Reset();

        RectangleD elementSize = CalculateElementSize(doc, page, elementWriter, elementBuilder);

        DrawText(doc, page, elementWriter, elementBuilder, 0, _elements.Count, true);

        return elementSize;
    }

    /// <summary>
    /// Pairs with CreateTextEnd around DrawText calls made with WriteToExistingTextBlock set, so
    /// several blocks can share one text object.
    /// </summary>
    public void CreateTextBegin(pdftron.PDF.Page page, ElementWriter elementWriter, ElementBuilder elementBuilder)
    {
        Element startElement = BuildLineStartText(elementBuilder);

        BuildLineWriteStart(elementWriter, null, page, startElement);
    }

    public void CreateTextEnd(ElementBuilder elementBuilder, ElementWriter elementWriter)
    {
        Element endElement = BuildLineEndText(elementBuilder);

        BuildLineWriteEnd(elementWriter, endElement);

        BuildLineEnd(elementWriter);
    }

    public override void WriteCalculatedElements(PDFDoc doc, pdftron.PDF.Page page, ElementWriter elementWriter, ElementBuilder elementBuilder)
    {
        WriteCalculatedElements(doc, page, elementWriter, elementBuilder, 0, _elements.Count);
    }

    /// <summary>
    /// Writes lines already produced by a calculation without recalculating, so
    /// CalculateElementSize or a Draw method must have run first. The line range lets a caller
    /// spread one block over several writes.
    /// </summary>
    public void WriteCalculatedElements(PDFDoc doc, pdftron.PDF.Page page, ElementWriter elementWriter, ElementBuilder elementBuilder, int startLine, int numberOfLines)
    {
        DrawText(doc, page, elementWriter, elementBuilder, startLine, numberOfLines, false);
    }

    public override RectangleD CalculateElementSize(PDFDoc doc, pdftron.PDF.Page page, ElementWriter elementWriter, ElementBuilder elementBuilder)
    {
        if (FontSize <= 0)
        {
            throw new ArgumentException("The font size must be at least 1.", "fontSize");
        }

        // Empty or null text returns a zero-size rectangle at Position without clearing _elements
        // or setting CalculatedSize.
        if (string.IsNullOrEmpty(_text))
        {
            return new RectangleD(Position, new SizeD(0, 0));
        }

        _elements.Clear();

        // Windows line breaks are folded to \n first. Blank lines are kept, so "a\r\n\r\nb" yields
        // three lines and a height of three line heights.
        var replaceWindowsNewline = _text.Replace("\r\n", "\n");
        var lines = replaceWindowsNewline.Split(new[] { Environment.NewLine, "\n" }, StringSplitOptions.None);

        ResolveFont();
        Element element = BuildLineStartText(elementBuilder);

        foreach (var rawLine in lines)
        {
            var delimiters = new HashSet<char> { ' ', '-', '@', '_', '.' };

            var line = rawLine ?? "";
            Element textElement = _isUnicodeFont ? elementBuilder.CreateUnicodeTextRun(line) : elementBuilder.CreateTextRun(line);
            double lineLength = textElement.GetTextLength();

            // A line that fits, or any line when WordWrap is off, is stored whole.
            if (lineLength <= MaxLineWidth || !WordWrap)
            {
                BuildLinePersist(line, lineLength);
            }
            else
            {
                // Break positions are the indexes of the delimiter characters, followed by the
                // line length so the last segment ends at the end of the line.
                var indexOfNewWord = line.ToCharArray().Select((c, i) => delimiters.Contains(c) ? i : -1).Where(i => i != -1).ToList();
                indexOfNewWord.Add(line.Length);
                BuildLine(doc, line, indexOfNewWord, MaxLineWidth, elementBuilder);
            }
        }

        Element endElement = BuildLineEndText(elementBuilder);

        // Width is the widest stored line and height is the line count times LineHeight. The
        // rectangle's bottom-left is Position moved down by that height, so Position marks the
        // top-left corner.
        var maxWidth = _elements.Max(x => x.TextLength);
        CalculatedSize = new SizeD(maxWidth, _elements.Count * LineHeight);
        PointD pointBottomLeft = new PointD(Position.X, Position.Y - CalculatedSize.Height);

        return new RectangleD(pointBottomLeft, CalculatedSize);
    }

    private RectangleD GetRectangle(pdftron.PDF.Rect rect, bool useTextRotation)
    {
        RectangleD result = new RectangleD(new PointD(rect.x1, rect.y1), new SizeD(rect.x2 - rect.x1, rect.y2 - rect.y1));

        //useTextRotation is true if Element is used in a Page  (TextRotation will adjust Bounding Box). 
        //when Element is used as Appearance we need to adjust the position manually, because our position starts from the bottom and the BoundingBox from the top.
        if (!useTextRotation && Math.Abs(result.Y) < 0.01)
        {
            result.Y = Position.Y;
            result.X = Position.X;
        }

        return result;
    }

}
