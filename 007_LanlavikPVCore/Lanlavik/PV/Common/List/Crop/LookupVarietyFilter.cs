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
    

        /// <summary>The right the lookup gives on the botanical species column.</summary>
        public Lanlavik.Rights.RightType BotanicalSpeciesOverrideRightType { get; set; }

        /// <summary>The right the lookup gives on the crop column.</summary>
        public Lanlavik.Rights.RightType CropRightType { get; set; }

        /// <summary>A variety chosen is also added as a seed.</summary>
        public bool AddSeed { get; set; }

        public List<Guid> FarmGroupIds { get; set; }

        /// <summary>The crop whose varieties are asked for.</summary>
        public Guid? CropId { get; set; }
    }
}
