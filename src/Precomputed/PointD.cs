/*
 * Double-precision 2D point that mirrors PointF with the same operations. It supports translation
 * by an integer Size or a float SizeF, exact coordinate equality, and culture-dependent text
 * output. Arithmetic always returns a new point and leaves its operands unchanged, and because X
 * and Y have setters, changing a copy never affects the original.
 */
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.Runtime.InteropServices;

namespace Ralnoria.Pal.Precomputed;

/// <summary>
///     Represents an ordered pair of double x- and y-coordinates that defines a point in a two-dimensional plane.
///     !!Note!! this is exactly the same as PointF but with doubles :)
/// </summary>
[Serializable]
[ComVisible(true)]
public struct PointD
{
    /// <summary>
    ///     Represents a PointD with X and Y values set to zero.
    /// </summary>
    public static readonly PointD Empty = new PointD(0, 0);

    /// <summary>
    ///     Creates a new instance of the PointD class with the specified coordinates.
    /// </summary>
    /// <param name="x">The horizontal position of the point.</param>
    /// <param name="y">The vertical position of the point.</param>
    public PointD(double x, double y)
    {
        // Assigning default first makes the whole struct definitely assigned before the property
        // setters run.
        this = default;
        X = x;
        Y = y;
    }

    /// <summary>
    ///     Tests whether this PointD has X and Y coordinates of 0.
    /// </summary>
    [Browsable(false)]
    public bool IsEmpty => X == 0.0 && Y == 0.0;

    /// <summary>
    ///     Gets or sets the X-coordinate of this PointD.
    /// </summary>
    public double X { get; set; }

    /// <summary>
    ///     Gets or sets the Y-coordinate of this PointD.
    /// </summary>
    public double Y { get; set; }

    /// <summary>
    ///     Adds the specified Size to the specified PointD.
    /// </summary>
    /// <param name="pt">The PointD to add.</param>
    /// <param name="sz">The Size to add</param>
    /// <returns>The PointD that is the result of the addition operation.</returns>
    public static PointD operator +(PointD pt, Size sz)
    {
        // Forwards to Add; for example, (1.5, 2) + Size(3, 4) gives (4.5, 6).
        return Add(pt, sz);
    }

    /// <summary>
    ///     Subtracts the specified Size from the specified PointD.
    /// </summary>
    /// <param name="pt">The PointD to be subtracted from.</param>
    /// <param name="sz">The Size to subtract from the PointD.</param>
    /// <returns>The PointD that is the result of the subtraction operation.</returns>
    public static PointD operator -(PointD pt, Size sz)
    {
        // Forwards to Subtract; for example, (5, 5) - Size(2, 7) gives (3, -2).
        return Subtract(pt, sz);
    }

    /// <summary>
    ///     Adds the specified SizeF to the specified PointD.
    /// </summary>
    /// <param name="pt">The PointD to add.</param>
    /// <param name="sz">The SizeF to add.</param>
    /// <returns>The PointD that is the result of the addition operation.</returns>
    public static PointD operator +(PointD pt, SizeF sz)
    {
        // SizeF parts are float and widen to double, so a width of 0.1f adds about 0.10000000149,
        // not 0.1.
        return Add(pt, sz);
    }

    /// <summary>
    ///     Subtracts the specified SizeF from the specified PointD.
    /// </summary>
    /// <param name="pt">The PointD to be subtracted from.</param>
    /// <param name="sz">The SizeF to subtract from the PointD.</param>
    /// <returns>The PointD that is the result of the subtraction operation.</returns>
    public static PointD operator -(PointD pt, SizeF sz)
    {
        // Same float-to-double widening as the SizeF addition.
        return Subtract(pt, sz);
    }

    /// <summary>
    ///     Compares two PointD structures. The result specifies whether the values of the X and Y properties of the two
    ///     PointD structures are equal.
    /// </summary>
    /// <param name="left">A PointD to compare.</param>
    /// <param name="right">A PointD to compare.</param>
    /// <returns>true if the X and Y values of left and right are equal; otherwise, false.</returns>
    public static bool operator ==(PointD left, PointD right)
    {
        // Exact comparison with no tolerance: -0.0 equals 0.0, and a point with a NaN coordinate
        // is never equal, not even to itself.
        return left.X == right.X && left.Y == right.Y;
    }

    /// <summary>
    ///     Determines whether the coordinates of the specified points are not equal.
    /// </summary>
    /// <param name="left">A PointD to compare.</param>
    /// <param name="right">A PointD to compare.</param>
    /// <returns>true to indicate the X and Y values of left and right are not equal; otherwise, false.</returns>
    public static bool operator !=(PointD left, PointD right)
    {
        // Defined as the negation of ==, so a point with a NaN coordinate is unequal to itself.
        return !(left == right);
    }

    /// <summary>
    ///     Translates a given PointD by a specified Size.
    /// </summary>
    /// <param name="pt">The PointD to translate.</param>
    /// <param name="sz">A Size that specifies the pair of numbers to add to the coordinates of pt.</param>
    /// <returns>The translated PointD.</returns>
    public static PointD Add(PointD pt, Size sz)
    {
        // Size parts are int and convert to double exactly.
        return new PointD(pt.X + sz.Width, pt.Y + sz.Height);
    }

    /// <summary>
    ///     Translates a PointD by the negative of a given Size.
    /// </summary>
    /// <param name="pt">The PointD to translate.</param>
    /// <param name="sz">A Size that specifies the pair of numbers to subtract from the coordinates of pt.</param>
    /// <returns>The translated PointD.</returns>
    public static PointD Subtract(PointD pt, Size sz)
    {
        return new PointD(pt.X - sz.Width, pt.Y - sz.Height);
    }

    /// <summary>
    ///     Translates a PointD by a given SizeF.
    /// </summary>
    /// <param name="pt">The PointD to translate.</param>
    /// <param name="sz">A SizeF that specifies the pair of numbers to add to the coordinates of pt.</param>
    /// <returns>The translated PointD.</returns>
    public static PointD Add(PointD pt, SizeF sz)
    {
        // Float components are widened before adding, so the result can carry float rounding.
        return new PointD(pt.X + sz.Width, pt.Y + sz.Height);
    }

    /// <summary>
    ///     Translates a PointD by the negative of a given SizeF.
    /// </summary>
    /// <param name="pt">The PointD to translate.</param>
    /// <param name="sz">A SizeF that specifies the pair of numbers to subtract from the coordinates of pt.</param>
    /// <returns>The translated PointD.</returns>
    public static PointD Subtract(PointD pt, SizeF sz)
    {
        return new PointD(pt.X - sz.Width, pt.Y - sz.Height);
    }

    /// <summary>
    ///     Specifies whether this PointD contains the same coordinates as the specified Object.
    /// </summary>
    /// <param name="obj">The Object to test.</param>
    /// <returns>This method returns true if obj is a PointD and has the same coordinates as this Point.</returns>
    public override bool Equals(object? obj)
    {
        // Boxed values of any other type, PointF included, give false.
        if (!(obj is PointD)) return false;

        var comp = (PointD)obj;

        // Uses the same exact comparison as ==, so NaN coordinates give false here too.
        return comp.X == X && comp.Y == Y && comp.GetType().Equals(GetType());
    }

    /// <summary>
    ///     Returns a hash code for this PointD.
    /// </summary>
    /// <returns>An integer value that specifies the hash code for this PointD.</returns>
    public override int GetHashCode()
    {
        // Delegates to the ValueType default rather than combining X and Y explicitly.
        return base.GetHashCode();
    }

    /// <summary>
    ///     Converts this PointD to a human readable string.
    /// </summary>
    /// <returns>A string that represents this PointD.</returns>
    public override string ToString()
    {
        // The doubled braces produce literal braces, and the current culture decides the decimal
        // separator: (1.5, 2) gives {X=1.5, Y=2} under an English culture and {X=1,5, Y=2} under a
        // German one.
        return string.Format(CultureInfo.CurrentCulture, "{{X={0}, Y={1}}}", X, Y);
    }
}
