// Stand-in for the maker's framework class Lanlavik.Progiciel.Windows.Input.DisplayDataModesAvailablesBase: the ways every
// screen may show its data (as text, on the map, as images of three sizes), the image sizes making one group whose last
// mode chosen is the one the image button gives back.
using Lanlavik.Windows.Input;

namespace Lanlavik.Progiciel.Windows.Input
{
    public class DisplayDataModesAvailablesBase
    {
        public static readonly DisplayDataMode Text = new DisplayDataMode("Text");

        public static readonly DisplayDataMode Map = new DisplayDataMode("Map");

        public static readonly DisplayDataMode ImageWithSmallSize = new DisplayDataMode("ImageWithSmallSize");

        public static readonly DisplayDataMode ImageWithNormalSize = new DisplayDataMode("ImageWithNormalSize");

        public static readonly DisplayDataMode ImageWithLargeSize = new DisplayDataMode("ImageWithLargeSize");

        /// <summary>The image modes, one button of the display group.</summary>
        public static readonly DisplayDataModeGroup ImageGroup = new DisplayDataModeGroup(ImageWithSmallSize, ImageWithNormalSize, ImageWithLargeSize);
    }

    /// <summary>Modes shown as one button (the image sizes): the one it gives is the last chosen.</summary>
    public class DisplayDataModeGroup
    {
        public DisplayDataModeGroup(params DisplayDataMode[] modes)
        {
            Modes = modes;
            LastMode = modes.Length > 0 ? modes[0] : null;
        }

        public DisplayDataMode[] Modes { get; }

        /// <summary>The mode of the group last chosen (the first one until one is).</summary>
        public DisplayDataMode LastMode { get; set; }
    }
}
