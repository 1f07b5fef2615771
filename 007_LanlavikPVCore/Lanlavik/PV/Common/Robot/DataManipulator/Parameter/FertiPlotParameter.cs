using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Robot.DataManipulator.Parameter
{
    /// <summary>
    /// Scope of the manipulation of ferti plots.
    /// </summary>
    public class FertiPlotParameter
    {
        /// <summary>Farms whose entities are manipulated.</summary>
        public List<Guid> FarmIds { get; } = new List<Guid>();

        /// <summary>Harvest year of the ferti plots.</summary>
        public Guid HarvestYearId { get; set; }
    }
}
