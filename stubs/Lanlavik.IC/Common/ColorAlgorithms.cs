// Stand-in for the maker's framework class Lanlavik.IC.Common.ColorAlgorithms: colour interpolation.
namespace Lanlavik.IC.Common
{
    public static class ColorAlgorithms
    {
        /// <summary>The colour at <paramref name="ratio"/> (0: start, 1: end) between two colours, hue taken the short
        /// way round the colour wheel.</summary>
        public static HslColor Lerp(HslColor start, HslColor end, float ratio)
        {
            float hueDelta = end.H - start.H;
            if (hueDelta > 180)
                hueDelta -= 360;
            else if (hueDelta < -180)
                hueDelta += 360;
            float hue = (start.H + hueDelta * ratio + 360) % 360;
            return new HslColor(
                (byte)(start.A + (end.A - start.A) * ratio),
                hue,
                start.S + (end.S - start.S) * ratio,
                start.L + (end.L - start.L) * ratio);
        }
    }
}
