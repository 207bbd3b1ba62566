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
                return Width == 0.0 && Height == 0.0;
            }
        }
        public double Width { get; set; }
        public double Height { get; set; }
        public static Ralnoria.Pal.Precomputed.SizeD operator +(Ralnoria.Pal.Precomputed.SizeD sz1, Ralnoria.Pal.Precomputed.SizeD sz2)
        {
            return Add(sz1, sz2);
        }
        public static Ralnoria.Pal.Precomputed.SizeD operator -(Ralnoria.Pal.Precomputed.SizeD sz1, Ralnoria.Pal.Precomputed.SizeD sz2)
        {
            return Subtract(sz1, sz2);
        }
        public static bool operator ==(Ralnoria.Pal.Precomputed.SizeD sz1, Ralnoria.Pal.Precomputed.SizeD sz2)
        {
            return sz1.Width == sz2.Width && sz1.Height == sz2.Height;
        }
        public static bool operator !=(Ralnoria.Pal.Precomputed.SizeD sz1, Ralnoria.Pal.Precomputed.SizeD sz2)
        {
            return !(sz1 == sz2);
        }
        public static explicit operator Ralnoria.Pal.Precomputed.PointD(Ralnoria.Pal.Precomputed.SizeD size)
        {
            return new Ralnoria.Pal.Precomputed.PointD(size.Width, size.Height);
        }
        public static Ralnoria.Pal.Precomputed.SizeD Add(Ralnoria.Pal.Precomputed.SizeD sz1, Ralnoria.Pal.Precomputed.SizeD sz2)
        {
            return new Ralnoria.Pal.Precomputed.SizeD(sz1.Width + sz2.Width, sz1.Height + sz2.Height);
        }
        public static Ralnoria.Pal.Precomputed.SizeD Subtract(Ralnoria.Pal.Precomputed.SizeD sz1, Ralnoria.Pal.Precomputed.SizeD sz2)
        {
            return new Ralnoria.Pal.Precomputed.SizeD(sz1.Width - sz2.Width, sz1.Height - sz2.Height);
        }
        public override bool Equals(object? obj)
        {
            bool result;
            if (!(obj is Ralnoria.Pal.Precomputed.SizeD))
            {
                result = false;
            }
            else
            {
                Ralnoria.Pal.Precomputed.SizeD other = (Ralnoria.Pal.Precomputed.SizeD)obj;
                result = other.Width == Width
                    && other.Height == Height
                    && other.GetType().Equals(GetType());
            }
            return result;
        }
        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
        public Ralnoria.Pal.Precomputed.PointD ToPointD()
        {
            return (Ralnoria.Pal.Precomputed.PointD)this;
        }
        public override string ToString()
        {
            return StringCache.fx(914040054)
                + Width.ToString(System.Globalization.CultureInfo.CurrentCulture)
                + StringCache.fx(914040036)
                + Height.ToString(System.Globalization.CultureInfo.CurrentCulture)
                + StringCache.fx(914039128);
        }
    }
}
