// Stand-in for the maker's framework class Lanlavik.Windows.Scaling.ScalingHelper: the physical size of the screen, which
// the map's scale rests on, and the zoom of the screens. Windows gives no physical size here: it is the screen's diagonal at 96 pixels an inch until set.
using System;
using System.Windows;

namespace Lanlavik.Windows.Scaling
{
    public static class ScalingHelper
    {
        /// <summary>Diagonal of the primary screen, in inches.</summary>
        public static double ScreenSize { get; set; } =
            Math.Sqrt(SystemParameters.PrimaryScreenWidth * SystemParameters.PrimaryScreenWidth + SystemParameters.PrimaryScreenHeight * SystemParameters.PrimaryScreenHeight) / 96d;

        /// <summary>The zoom of the application's screens, in percent (100: none).</summary>
        public static double ScaleFactor { get; set; } = 100d;

        /// <summary>The inverse of the screens' zoom: the map controls are laid out with it, so that they are not zoomed a
        /// second time (0.8 at a zoom of 125 %).</summary>
        public static double InverseTotalScaleFactor => 100d / ScaleFactor;
    }
}
