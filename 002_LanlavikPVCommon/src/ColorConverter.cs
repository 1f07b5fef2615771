using System.Drawing;

namespace Lanlavik.PV.Common
{
    /// <summary>Colours as stored in the database: one 32-bit ARGB integer a colour.</summary>
    public static class ColorConverter
    {
        public static int FromColor(Color color)
        {
            return color.ToArgb();
        }

        public static Color FromInt(int argb)
        {
            return Color.FromArgb(argb);
        }

        /// <summary>The colour of a nullable column: no colour (Color.Empty) for null.</summary>
        public static Color FromInt(int? argb)
        {
            return argb.HasValue ? Color.FromArgb(argb.Value) : Color.Empty;
        }
    }
}
