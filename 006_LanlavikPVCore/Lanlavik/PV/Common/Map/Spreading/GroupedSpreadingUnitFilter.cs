using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Map.Spreading
{
    /// <summary>The spreading units a grouped input applies to: their ids, their farms and cities (the lookups of the input
    /// are set from them), and the grouped values the input starts from.</summary>
    public class GroupedSpreadingUnitFilter
    {
        public HashSet<Guid> SelectedIds { get; set; }

        public GroupedSpreadingUnit SpreadingUnitToInitialize { get; set; }

        public HashSet<Guid> FarmIds { get; set; }

        public HashSet<string> CityIds { get; set; }
    }
}
