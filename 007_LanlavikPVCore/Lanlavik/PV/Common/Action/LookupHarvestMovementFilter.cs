using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Action
{
    /// <summary>Filter of the harvest movements: harvest year, farms, third, harvest, botanical species and destination; with
    /// <see cref="ExtendToAllSameFarms"/> the movements of every harvest year and farm the filter reaches are read.</summary>
    public class LookupHarvestMovementFilter : Lanlavik.PV.Common.Lookup.LookupFilterBase<Guid>
    {
        public Guid HarvestYearId { get; set; }

        public List<Guid> FarmIds { get; set; }

        public Guid? ThirdId { get; set; }

        public Guid HarvestId { get; set; }

        public int BotanicalSpeciesId { get; set; }

        public HarvestDestinationKind HarvestDestinationKind { get; set; }

        public bool ExtendToAllSameFarms { get; set; }
    

        /// <summary>Only the movements with a quantity left are listed.</summary>
        public bool HaveRemainingQuantity { get; set; }

        /// <summary>The movements left out of the list (already chosen elsewhere); null for none.</summary>
        public HashSet<Guid> ToHide { get; set; }
    }
}
