using System.Collections.Generic;
using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.PV.Common.Map;

namespace Lanlavik.PV.Common.Parcels.Islet
{
    /// <summary>Filter of the islets.</summary>
    public class IsletFilter : FilterBase
    {
        public AreaFilter Area { get; set; }

        public List<string> CityIds { get; set; }

        public PVIsletKinds PVIsletKinds { get; set; }

        /// <summary>Either by default: callers setting only ids expect every islet.</summary>
        public GeometryFilter GeometryFilter { get; set; } = GeometryFilter.Dont_Care;
    }
}
