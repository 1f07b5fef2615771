using System.Collections.Generic;
using Lanlavik.IC.Common;

namespace Lanlavik.PV.Common.Map.Loading
{
    /// <summary>Area of a map load: the zone needed, less the sub-zones already loaded.</summary>
    public class ZoneToLoad
    {
        public Rectangle2d ZoneNeeded { get; set; }

        public List<Rectangle2d> SubZonesExcluded { get; set; }
    }
}
