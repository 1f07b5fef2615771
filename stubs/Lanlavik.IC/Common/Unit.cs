// Stand-in for Lanlavik.IC.Common.Unit: conversions between screen pixels and millimetres.
namespace Lanlavik.IC.Common
{
    public static class Unit
    {
        /// <summary>Millimetres in an inch.</summary>
        public const double MmPerInch = 25.4;

        /// <summary>The length in millimetres of the given pixels at the given resolution (96 dpi by default).</summary>
        public static double PixToMm(double pixels, double dpi = 96) => pixels * MmPerInch / dpi;
    }
}
