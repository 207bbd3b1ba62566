/*
 * Places a visible signature on a page by page number, size and position. It also records the unit
 * of measure and the reference corner those numbers are given in. The class only stores these
 * values, so any unit conversion or corner adjustment is left to the code that reads them.
 */
using System.Diagnostics;

namespace Ralnoria.Pal.Precomputed
{
    public class SignatureLocation
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private int _PageField;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private SizeD _SignatureSizeField;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private PointD _SignaturePositionField;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private MetricUnits _MetricUnitsField;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private ReferenceCorner _ReferenceCornerField;

        public SignatureLocation()
        {
        }

        /// <summary>
        /// Defaults to 0 when never set; nothing here checks the range.
        /// </summary>
        public int Page {
            get { return this._PageField; }
            set { this._PageField = value; }
        }

        public SizeD SignatureSize {
            get { return this._SignatureSizeField; }
            set { this._SignatureSizeField = value; }
        }

        /// <summary>
        /// Read against ReferenceCorner; the same numbers give a different placement when the
        /// corner changes.
        /// </summary>
        public PointD SignaturePosition {
            get { return this._SignaturePositionField; }
            set { this._SignaturePositionField = value; }
        }

        /// <summary>
        /// Both enum properties default to their zero member when never set.
        /// </summary>
        public MetricUnits MetricUnits {
            get { return this._MetricUnitsField; }
            set { this._MetricUnitsField = value; }
        }

        public ReferenceCorner ReferenceCorner {
            get { return this._ReferenceCornerField; }
            set { this._ReferenceCornerField = value; }
        }
    }
}
