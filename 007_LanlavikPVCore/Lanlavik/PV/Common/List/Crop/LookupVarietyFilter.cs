using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.List.Crop
{
    public class LookupVarietyFilter : Lanlavik.PV.Common.Lookup.LookupFilterBase<Guid>
    {
        public object VarietyInfoLevel { get; set; }

        public bool IsVisible { get; set; }

        public bool IsUsedInPlotOnly { get; set; }

        public List<Guid> FarmIds { get; set; }

        public bool IsUsedInFertiPlotOnly { get; set; }

        public int? BotanicalSpeciesId { get; set; }

        public List<int> BotanicalSpeciesIds { get; set; }

        public Guid HarvestYearId { get; set; }

        public bool IsUsedSorted { get; set; }

        public object SupplyKinds { get; set; }

        public object SupplyCategories { get; set; }

        public object UnitConversionMode { get; set; }

        public bool DisplayUnapprovedPhytos { get; set; }

        public bool FilterContains { get; set; }

        public List<Guid> FarmGroupIds { get; set; }

        public bool RespectThreshold { get; set; }

        public object UnitUsageKinds { get; set; }

        public object UnitVisibility { get; set; }

        public object UnitKinds { get; set; }

        public object CropInfoLevels { get; set; }
    }
}
