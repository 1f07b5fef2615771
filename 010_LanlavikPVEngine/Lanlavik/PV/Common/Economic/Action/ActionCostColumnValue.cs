using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Economic.Action
{
    /// <summary>The cost of each of several actions on one support (by action id), with the plots of the support.</summary>
    public class ActionCostColumnValue
    {
        public Dictionary<Guid, decimal> ColumnCosts { get; set; }

        public List<Plot> Plots { get; set; }
    }
}
