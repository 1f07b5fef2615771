/*
 * A Guid-keyed growth stage filter in which a null BotanicalSpeciesId leaves the species criterion
 * unset.
 */
using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.List.Crop
{
    public class LookupGrowthStageFilter : Lanlavik.PV.Common.Lookup.LookupFilterBase<Guid>
    {
        public int? BotanicalSpeciesId { get; set; }


    }
}
