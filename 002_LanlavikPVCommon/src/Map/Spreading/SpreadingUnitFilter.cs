using System;
using System.Collections.Generic;
using Lanlavik.IC.Common;
using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.PV.Common.Parcels;

namespace Lanlavik.PV.Common.Map.Spreading
{
    /// <summary>Filter of the spreading units.</summary>
    public class SpreadingUnitFilter : FilterBase
    {
        public List<string> CityIds { get; set; }

        public AreaFilter Area { get; set; }

        /// <summary>Cultural practices; int.MaxValue stands for none.</summary>
        public List<int> CulturalPracticeIds { get; set; }

        /// <summary>Land lenders; the lookup none value stands for none.</summary>
        public List<Guid> LandLenderIds { get; set; }

        public HavingGrassingGaps? HavingGrassingGap { get; set; }

        public List<SpreadingAbilities> Abilities { get; set; }

        /// <summary>True when no criterion of the business filter is set: no city, area, cultural practice, land lender,
        /// grassing gap or ability.</summary>
        public bool IsEmpty()
        {
            return (CityIds == null || CityIds.Count == 0)
                && Area == null
                && (CulturalPracticeIds == null || CulturalPracticeIds.Count == 0)
                && (LandLenderIds == null || LandLenderIds.Count == 0)
                && !HavingGrassingGap.HasValue
                && (Abilities == null || Abilities.Count == 0);
        }
    }
}
