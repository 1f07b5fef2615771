/*
 * Holds the plot, action status and harvest-movement id lists that narrow a printing query over
 * plot active substances.
 */
using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Engine.Printing.DalFilters
{
    public class PlotActiveSubstancesFilter : PrintingFilterBase
    {
        public List<int> ActionStatusIds { get; set; }

        public List<Guid> ActionSupportHarvestMovementIds { get; set; }

        public List<Guid> PlotIds { get; set; }

    }
}
