using System;

namespace Lanlavik.PV.Common.Supply.Seed
{
    /// <summary>A seed: a supply of a variety, with its seed dose.</summary>
    public class Seed : Supply
    {
        /// <summary>The farm group the seed belongs to; null for all.</summary>
        public Guid? FarmGroupId { get; set; }

        public Guid VarietyHarvestId { get; set; }

        /// <summary>Number of seeds a dose holds.</summary>
        public decimal? DoseSeedNumber { get; set; }

        public Lanlavik.PV.Common.List.Crop.BotanicalSpecies BotanicalSpecies { get; set; }
    }
}
