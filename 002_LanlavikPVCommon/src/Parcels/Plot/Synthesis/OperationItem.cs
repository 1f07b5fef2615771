using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Parcels.Plot.Synthesis
{
    /// <summary>The operations of the plot synthesis for the harvest year and the two before, with their legend.</summary>
    public class OperationItem
    {
        public OperationItemHarvestYear OperationItemHarvestYearN { get; set; }

        public OperationItemHarvestYear OperationItemHarvestYearNMinusOne { get; set; }

        public OperationItemHarvestYear OperationItemHarvestYearNMinusTwo { get; set; }

        public List<OperationItemLegend> OperationItemLegends { get; set; }
    }
}
