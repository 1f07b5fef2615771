using System.Drawing;

namespace Lanlavik.PV.Common.Map.Labels
{
    /// <summary>Rules of the labels of the map sheets.</summary>
    public static class LabelRule
    {
        /// <summary>
        /// The aspect of the labels of a sheet none is stored for: the default font at size 10, black, not bold, fully
        /// opaque, on white.
        /// </summary>
        public static LabelAspect InitializeDefaultAspect()
        {
            return new LabelAspect
            {
                FontName = default,
                FontSize = 10,
                FontColor = Color.Black,
                IsBold = false,
                Opacity = 1,
                BackGroundColor = Color.White,
            };
        }
    }
}
