/*
 * One laid-out line of a text block: its text, its measured width, and the horizontal shift that
 * BuildLinePersist computes from the alignment.
 */
using System.Diagnostics;

namespace Ralnoria.Pal;

public class TextElement
{
	[DebuggerBrowsable( DebuggerBrowsableState.Never )]
    private double _offsetX;
	[DebuggerBrowsable( DebuggerBrowsableState.Never )]
    private string _text;
	[DebuggerBrowsable( DebuggerBrowsableState.Never )]
    private double _textLength;

    /// <summary>
    /// Zero for left alignment and for lines at least as wide as the block.
    /// </summary>
    public double OffsetX
    {
        get => _offsetX;
        set => _offsetX = value;
    }

    /// <summary>
    /// Just a single element of a text block
    /// </summary>
    public string Text
    {
        get => _text;
        set => _text = value;
    }

    public double TextLength
    {
        get => _textLength;
        set => _textLength = value;
    }

}
