using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.List.Crop
{
    public class LookupFarmstarVarietyFilter : Lanlavik.PV.Common.Lookup.LookupFilterBase<Guid>
    {
        public object OtherCreditCostCategoryKind { get; set; }

        public Guid FarmstarVarietyId { get; set; }

        public Guid BotanicalSpeciesId { get; set; }

        public List<Guid> Ids { get; set; }

        public List<Guid> PlotIds { get; set; }

        public object FertiPlotInfoLevels { get; set; }
    }
}
