using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.BusinessFilter
{
    /// <summary>What the map selection adds to a filter: the map objects selected and whether traces are loaded.</summary>
    public class MapFilter
    {
        /// <summary>Ids of the map objects selected; null or empty when nothing is selected.</summary>
        public List<Guid> MapObjectIds { get; set; }

        /// <summary>Whether trace plots are loaded when nothing is selected on the map.</summary>
        public bool LoadTrace { get; set; }

        /// <summary>True when map objects are selected.</summary>
        public bool HaveMapObjects
        {
            get { return MapObjectIds != null && MapObjectIds.Count > 0; }
        }
    }
}
