using System.Drawing;

namespace Lanlavik.PV.Core.Map
{
    /// <summary>Colours of the map as stored in the database: one 32-bit ARGB integer a colour.</summary>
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
    }
}
