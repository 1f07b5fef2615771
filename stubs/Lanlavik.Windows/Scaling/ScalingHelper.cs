// Stand-in for the maker's framework class Lanlavik.Windows.Scaling.ScalingHelper: the physical size of the screen, which
// the map's scale rests on. Windows gives no physical size here: it is the screen's diagonal at 96 pixels an inch until set.
using System;
using System.Windows;

namespace Lanlavik.Windows.Scaling
{
    public static class ScalingHelper
    {
        /// <summary>Diagonal of the primary screen, in inches.</summary>
        public static double ScreenSize { get; set; } =
            Math.Sqrt(SystemParameters.PrimaryScreenWidth * SystemParameters.PrimaryScreenWidth + SystemParameters.PrimaryScreenHeight * SystemParameters.PrimaryScreenHeight) / 96d;
    }
}
