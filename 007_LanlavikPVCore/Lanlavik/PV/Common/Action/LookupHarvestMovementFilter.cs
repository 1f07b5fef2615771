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
    }
}
