using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.List.Crop
{
    public class LookupVarietyFilter : Lanlavik.PV.Common.Lookup.LookupFilterBase<Guid>
    {
        public int? BotanicalSpeciesId { get; set; }

        public bool IsUsedInPlotOnly { get; set; }

        public bool IsUsedInFertiPlotOnly { get; set; }

        public List<Guid> FarmIds { get; set; }

        public Guid HarvestYearId { get; set; }

        public List<int> BotanicalSpeciesIds { get; set; }

        public VarietyInfoLevel VarietyInfoLevel { get; set; }

        public bool IsVisible { get; set; }

        public bool IsUsedSorted { get; set; }
    }
}
