// Stand-in for the maker's framework class Lanlavik.IC.Common.Algorithms.DpiHelper: the resolution of a screen from its
// physical size and its size in pixels.
using System;
using System.Drawing;

namespace Lanlavik.IC.Common.Algorithms
{
    public static class DpiHelper
    {
        /// <summary>Pixels per inch of a screen of that diagonal (inches) showing that many pixels.</summary>
        public static float FromScreenGeometry(float diagonalInches, Size pixels)
        {
            return (float)(Math.Sqrt((double)pixels.Width * pixels.Width + (double)pixels.Height * pixels.Height) / diagonalInches);
        }
    }
}
