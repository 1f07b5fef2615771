using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.List.Crop
{
    public class LookupFarmstarVarietyFilter : Lanlavik.PV.Common.Lookup.LookupFilterBase<int>
    {
        public int? BotanicalSpeciesId { get; set; }
    }
}
