using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.List.Crop
{
    public class LookupGrowthStageFilter : Lanlavik.PV.Common.Lookup.LookupFilterBase<Guid>
    {
        public int? BotanicalSpeciesId { get; set; }

        /// <summary>A referential item may be copied into the user's data.</summary>
        public bool CanCreateUserDataFromReferential { get; set; }

        /// <summary>The lookup's filter may be used (the item edited is no national one).</summary>
        public bool IsFilterEnable { get; set; }
    }
}
