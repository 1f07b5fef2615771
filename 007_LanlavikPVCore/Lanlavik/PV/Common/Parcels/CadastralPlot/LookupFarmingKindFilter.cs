using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Parcels.CadastralPlot
{
    public class LookupFarmingKindFilter : Lanlavik.PV.Common.Lookup.LookupFilterBase<int>
    {
        public List<Guid> FarmIds { get; set; }

        public Guid HarvestYearId { get; set; }

        public bool UsedInCadastralPlotOnly { get; set; }
    }
}
