// Stand-in for the maker's framework struct Lanlavik.IC.Common.Matrix2Dd: an affine transformation of the plane,
// x' = M11 x + M12 y + Dx, y' = M21 x + M22 y + Dy.
namespace Lanlavik.IC.Common
{
    public struct Matrix2Dd
    {
        public Matrix2Dd(double m11, double m12, double m21, double m22, double dx, double dy)
        {
            M11 = m11;
            M12 = m12;
            M21 = m21;
            M22 = m22;
            Dx = dx;
            Dy = dy;
        }

        public double M11 { get; set; }

        public double M12 { get; set; }

        public double M21 { get; set; }

        public double M22 { get; set; }

        public double Dx { get; set; }

        public double Dy { get; set; }

        /// <summary>The translation by (dx, dy).</summary>
        public static Matrix2Dd GetTranslation(double dx, double dy)
        {
            return new Matrix2Dd(1, 0, 0, 1, dx, dy);
        }

        /// <summary>The point transformed.</summary>
        public Point2d Transform(Point2d point)
        {
            return new Point2d(M11 * point.X + M12 * point.Y + Dx, M21 * point.X + M22 * point.Y + Dy);
        }
    }
}
