namespace Ralnoria.Pal.Precomputed
{
    [System.Serializable]
    public struct SizeD
    {
        public SizeD(Ralnoria.Pal.Precomputed.SizeD size)
            : this()
        {
            Width = size.Width;
            Height = size.Height;
        }
        public SizeD(Ralnoria.Pal.Precomputed.PointD pt)
            : this()
        {
            Width = pt.X;
            Height = pt.Y;
        }
        public SizeD(double width, double height)
            : this()
        {
            Width = width;
            Height = height;
        }
        public static readonly Ralnoria.Pal.Precomputed.SizeD Empty = new Ralnoria.Pal.Precomputed.SizeD(0.0, 0.0);
        [System.ComponentModel.Browsable(false)]
        public bool IsEmpty
        {
            get
            {
                bool isEmpty = Width == 0.0 && Height == 0.0;
                return isEmpty;
            }
        }
        public double Width { get; set; }
        public double Height { get; set; }
        public static Ralnoria.Pal.Precomputed.SizeD operator +(Ralnoria.Pal.Precomputed.SizeD sz1, Ralnoria.Pal.Precomputed.SizeD sz2)
        {
            Ralnoria.Pal.Precomputed.SizeD sum = Add(sz1, sz2);
            return sum;
        }
        public static Ralnoria.Pal.Precomputed.SizeD operator -(Ralnoria.Pal.Precomputed.SizeD sz1, Ralnoria.Pal.Precomputed.SizeD sz2)
        {
            Ralnoria.Pal.Precomputed.SizeD difference = Subtract(sz1, sz2);
            return difference;
        }
        public static bool operator ==(Ralnoria.Pal.Precomputed.SizeD sz1, Ralnoria.Pal.Precomputed.SizeD sz2)
        {
            bool equal = sz1.Width == sz2.Width && sz1.Height == sz2.Height;
            return equal;
        }
        public static bool operator !=(Ralnoria.Pal.Precomputed.SizeD sz1, Ralnoria.Pal.Precomputed.SizeD sz2)
        {
            bool notEqual = !(sz1 == sz2);
            return notEqual;
        }
        public static explicit operator Ralnoria.Pal.Precomputed.PointD(Ralnoria.Pal.Precomputed.SizeD size)
        {
            Ralnoria.Pal.Precomputed.PointD point = new Ralnoria.Pal.Precomputed.PointD(size.Width, size.Height);
            return point;
        }
        public static Ralnoria.Pal.Precomputed.SizeD Add(Ralnoria.Pal.Precomputed.SizeD sz1, Ralnoria.Pal.Precomputed.SizeD sz2)
        {
            Ralnoria.Pal.Precomputed.SizeD sum = new Ralnoria.Pal.Precomputed.SizeD(sz1.Width + sz2.Width, sz1.Height + sz2.Height);
            return sum;
        }
        public static Ralnoria.Pal.Precomputed.SizeD Subtract(Ralnoria.Pal.Precomputed.SizeD sz1, Ralnoria.Pal.Precomputed.SizeD sz2)
        {
            Ralnoria.Pal.Precomputed.SizeD difference = new Ralnoria.Pal.Precomputed.SizeD(sz1.Width - sz2.Width, sz1.Height - sz2.Height);
            return difference;
        }
        public override bool Equals(object? obj)
        {
            bool notSizeD = !(obj is Ralnoria.Pal.Precomputed.SizeD);
            bool result;
            if (notSizeD)
            {
                result = false;
            }
            else
            {
                Ralnoria.Pal.Precomputed.SizeD other = (Ralnoria.Pal.Precomputed.SizeD)((object)obj);
                result = other.Width == Width
                    && other.Height == Height
                    && ((object)other).GetType().Equals(((object)this).GetType());
            }
            return result;
        }
        public override int GetHashCode()
        {
            int hashCode = base.GetHashCode();
            return hashCode;
        }
        public Ralnoria.Pal.Precomputed.PointD ToPointD()
        {
            Ralnoria.Pal.Precomputed.PointD point = (Ralnoria.Pal.Precomputed.PointD)this;
            return point;
        }
        public override string ToString()
        {
            string text = StringCache.fx(914040054)
                + Width.ToString(System.Globalization.CultureInfo.CurrentCulture)
                + StringCache.fx(914040036)
                + Height.ToString(System.Globalization.CultureInfo.CurrentCulture)
                + StringCache.fx(914039128);
            return text;
        }
    }
}
