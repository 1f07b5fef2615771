using Lanlavik.IC.Core;
using Lanlavik.PV.Common.Map;

namespace Lanlavik.PV.Engine.Printing
{
    /// <summary>
    /// The client's parameters of a map print: the resolution the map image is rendered at (at most), and the map shown
    /// on screen when the print reproduces the current view (its raster cache is shared with the print's engine).
    /// </summary>
    public class PrintingMapParameters : PrintingLocalParameters
    {
        public Resolutions Resolution { get; set; }

        /// <summary>The map engine of the screen printed; null when the print does not take the current view.</summary>
        public MapEngine CurrentMap { get; set; }
    }
}
