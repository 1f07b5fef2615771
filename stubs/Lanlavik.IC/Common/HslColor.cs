// Stand-in for the maker's framework struct Lanlavik.IC.Common.HslColor: a colour as hue (degrees), saturation and
// lightness (0 to 1), with its opacity.
using System;
using System.Drawing;

namespace Lanlavik.IC.Common
{
    public struct HslColor
    {
        public HslColor(Color color)
        {
            A = color.A;
            H = color.GetHue();
            S = color.GetSaturation();
            L = color.GetBrightness();
        }

        public HslColor(byte a, float h, float s, float l)
        {
            A = a;
            H = h;
            S = s;
            L = l;
        }

        public byte A { get; set; }

        public float H { get; set; }

        public float S { get; set; }

        public float L { get; set; }

        /// <summary>The RGB colour of the same hue, saturation and lightness.</summary>
        public Color ToColor()
        {
            double r, g, b;
            if (S == 0)
            {
                r = g = b = L;
            }
            else
            {
                double q = L < 0.5 ? L * (1 + S) : L + S - L * S;
                double p = 2 * L - q;
                double h = H / 360d;
                r = HueToChannel(p, q, h + 1d / 3);
                g = HueToChannel(p, q, h);
                b = HueToChannel(p, q, h - 1d / 3);
            }
            return Color.FromArgb(A, ToByte(r), ToByte(g), ToByte(b));
        }

        private static double HueToChannel(double p, double q, double t)
        {
            if (t < 0) t += 1;
            if (t > 1) t -= 1;
            if (t < 1d / 6) return p + (q - p) * 6 * t;
            if (t < 1d / 2) return q;
            if (t < 2d / 3) return p + (q - p) * (2d / 3 - t) * 6;
            return p;
        }

        private static int ToByte(double channel) => (int)Math.Round(Math.Max(0, Math.Min(1, channel)) * 255);
    }
}
