/*
 * Represents a width and height pair as two doubles with value semantics. Arithmetic works one
 * component at a time, and equality compares both components exactly. A size converts to and from
 * PointX by mapping Width to X and Height to Y.
 */
using System;
using System.Security.Permissions;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;
using System.Globalization;
using Ralnoria.Pal;

namespace Ralnoria.Pal
{
    public struct SizeX
    {
        /// <summary>
        /// All-zero size; IsEmpty is true for it and for any other size whose two components both
        /// compare equal to zero.
        /// </summary>
        public static readonly SizeX Empty = new SizeX(0, 0);

        /// <summary>
        /// Each constructor chains to this() so both backing fields are assigned before the
        /// property setters run, which a struct constructor needs before it can call members on
        /// itself.
        /// </summary>
        public SizeX(SizeX size) : this()
        {
            Width = size.Width;
            Height = size.Height;
        }

        /// <summary>
        /// Copies the point's X into Width and its Y into Height, the reverse of the explicit
        /// PointX conversion.
        /// </summary>
        public SizeX(PointX pt) : this()
        {
            Width = pt.X;
            Height = pt.Y;
        }

        /// <summary>
        /// Zero or negative values are accepted; nothing here checks ranges.
        /// </summary>
        public SizeX(double width, double height) : this()
        {
            Width = width;
            Height = height;

        }


        //
        // Summary:
        //     Indicates whether this Dimension has zero width and height
        //
        // Value:
        //     True if this Dimension has zero width and height; otherwise, false.
        public bool IsEmpty => Width == 0.0 && Height == 0.0;

        //
        //     Specifies the horizintal component of this Dimension.
        //
        // Value:
        //     Horizontal component of this Dimension.
        //

        public double Width
        {
            
            // The readonly getter lets Width be read on a readonly instance without the compiler
            // making a defensive copy.
            readonly get => this.width;
            set => this.width = value;
        }

        //
        // Summary:
        //     Specifies the vertical component of this Dimension.
        //
        // Value:
        //     Vertical component of this Dimension.

        public double Height
        {

            readonly get => this.height;
            set => this.height = value;
        }

        //
        // Summary:
        //     Adds given Dimension values
        //
        // Parameters:
        //   sz1:
        //     Dimension value to be added.
        //
        //   sz2:
        //     Dimension value to be added.
        //
        // Returns:
        //     Sum of the sz1 and sz2.
        public static SizeX operator +(SizeX sz1, SizeX sz2)
        {
            // Sums each component through Add, for example {3,4} + {1,2} gives {4,6}.
            return SizeX.Add(sz1, sz2);
        }

        //
        // Summary:
        //     Subtracts given Dimension values
        //
        // Parameters:
        //   sz1:
        //     Dimension value containing value to be subtracted.
        //
        //   sz2:
        //     Dimension containing value to be subtracted.
        //
        // Returns:
        //     Difference of the sz1 and sz2.
        public static SizeX operator -(SizeX sz1, SizeX sz2)
        {
            // Subtracts each component through Subtract; results may be negative, for example
            // {1,1} - {3,4} gives {-2,-3}.
            return SizeX.Subtract(sz1, sz2);
        }

        //
        // Summary:
        //     Tests whether two Dimension objects are identical.
        //
        // Parameters:
        //   sz1:
        //     The first Dimension to test.
        //
        //   sz2:
        //     The second Dimension to test.
        //
        // Returns:
        //     true if the two Dimension objects are identical; otherwise, false.
        public static bool operator ==(SizeX sz1, SizeX sz2)
        {
            // Exact floating-point comparison with no tolerance, so a width computed as 0.1 + 0.2
            // does not equal a width of 0.3.
            return sz1.Width == sz2.Width && sz1.Height == sz2.Height;
        }

        //
        // Summary:
        //     Tests whether two Dimension objects are different.
        //
        // Parameters:
        //   sz1:
        //     The first Dimension to test.
        //
        //   sz2:
        //     The second Dimension to test.
        //
        // Returns:
        //     true if the two Dimension objects are different; otherwise, false.
        public static bool operator !=(SizeX sz1, SizeX sz2)
        {
            return !(sz1 == sz2);
        }

        /// <summary>
        /// Explicit, so callers must cast; Width becomes X and Height becomes Y.
        /// </summary>
        public static explicit operator PointX(SizeX size)
        {
            return new PointX(size.Width, size.Height);
        }

        //
        // Summary:
        //     Adds given Dimension values to another
        //
        // Parameters:
        //   sz1:
        //     Dimension value to be added.
        //
        //   sz2:
        //     Dimension value to be added.
        //
        // Returns:
        //     Sum of the sz1 and sz2.
        public static SizeX Add(SizeX sz1, SizeX sz2)
        {
            return new SizeX(sz1.Width + sz2.Width, sz1.Height + sz2.Height);
        }

        //
        // Summary:
        //     Subtracts given Dimension values
        //
        // Parameters:
        //   sz1:
        //     Dimension value containing value to be subtracted.
        //
        //   sz2:
        //     Dimension containing value to be subtracted.
        //
        // Returns:
        //     Difference of the sz1 and sz2.
        public static SizeX Subtract(SizeX sz1, SizeX sz2)
        {
            return new SizeX(sz1.Width - sz2.Width, sz1.Height - sz2.Height);
        }

        //
        // Summary:
        //     Compares two SizeX objects. The result specifies whether the values of the Width
        //     and Height properties of the two Dimension objects are equal.
        //
        // Parameters:
        //   obj:
        //     An System.Object to compare to the current SizeX.
        //
        // Returns:
        //     true if the Width and Height values of
        //     obj and the current SizeX are equal; otherwise, false.
        public override bool Equals(object obj)
        {
            // Any argument that is not a SizeX, including null, returns false before the unboxing
            // cast below.
            if (!(obj is SizeX))
            {
                return false;
            }

            SizeX sizeX = (SizeX)obj;

            // The GetType comparison always holds for two SizeX values because a struct cannot be
            // derived from, so equality rests on Width and Height alone.
            return sizeX.Width == Width && sizeX.Height == Height && sizeX.GetType().Equals(GetType());
        }

        //
        // Summary:
        //     Returns a hash code.
        //
        // Returns:
        //     An integer value that specifies a hash value for this SizeX.
        [SuppressMessage("Microsoft.Performance", "CA1805:DoNotInitializeUnnecessarily")]
        public override int GetHashCode()
        {
            // Delegates to the default ValueType hash, which is computed from the struct's field
            // data.
            return base.GetHashCode();
        }

        public PointX ToPointX()
        {
            // Same result as the explicit cast to PointX.
            return (PointX)this;
        }

        //
        // Summary:
        //     Convert SizeX value to a string representation.
        //
        // Returns:
        //     String representation of this SizeX
        public override string ToString()
        {
            // Formats with the current culture, so the decimal separator varies: 1.5 prints as 1,5
            // under a culture that uses a comma.
            return "{Width=" + Width.ToString(CultureInfo.CurrentCulture) + ", Height=" + Height.ToString(CultureInfo.CurrentCulture) + "}";
        }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private double width;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private double height;
    }
}
