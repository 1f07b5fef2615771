using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.List.Crop
{
    public class LookupVarietyFilter : Lanlavik.PV.Common.Lookup.LookupFilterBase<Guid>
    {
        public int BotanicalSpeciesId { get; set; }

        public bool IsUsedInPlotOnly { get; set; }

        public bool IsUsedInFertiPlotOnly { get; set; }

        public List<Guid> FarmIds { get; set; }

        public Guid HarvestYearId { get; set; }

        public List<int> BotanicalSpeciesIds { get; set; }

        public VarietyInfoLevel VarietyInfoLevel { get; set; }

        public bool IsVisible { get; set; }

        public bool IsUsedSorted { get; set; }

        // The grouped plot input's variety lookup: the species may not be changed (its override right), seeds are
        // offered, the varieties of one crop (its right), of the farm groups filtered, and a referential variety
        // picked may be added to the user's data.
        public Lanlavik.Rights.RightType BotanicalSpeciesOverrideRightType { get; set; }

        public bool AddSeed { get; set; }

        public Guid? CropId { get; set; }

        public Lanlavik.Rights.RightType CropRightType { get; set; }

        public List<Guid> FarmGroupIds { get; set; }

        /// <summary>Whether the load stops at the lookup threshold; false loads every variety asked for.</summary>
        public bool RespectThreshold { get; set; }

    }
}
