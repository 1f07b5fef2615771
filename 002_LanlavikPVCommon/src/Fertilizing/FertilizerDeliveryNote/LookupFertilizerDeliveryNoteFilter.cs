using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Fertilizing.FertilizerDeliveryNote
{
    /// <summary>Filter of the fertilizer delivery notes of a lookup list: of farm groups or farms, for a harvest year.</summary>
    public class LookupFertilizerDeliveryNoteFilter : Lanlavik.PV.Common.Lookup.LookupFilterBase
    {
        public HashSet<Guid> IdsToLoad { get; set; }

        public List<Guid> FarmGroupIds { get; set; }

        public List<Guid> FarmIds { get; set; }

        public Guid HarvestYearId { get; set; }
    

        /// <summary>The delivery notes asked for; null for every one.</summary>
        public List<Guid> FertilizerDeliveryNoteIds { get; set; }
    }
}
