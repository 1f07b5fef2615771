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
        public int? DoseSeedNumber { get; set; }

        public Lanlavik.PV.Common.List.Crop.BotanicalSpecies BotanicalSpecies { get; set; }

        /// <summary>The variety the seed is of: its name and code (a variety is created from them when missing).</summary>
        public string VarietyName { get; set; }

        public string VarietyCode { get; set; }

        public SeedOrigins SeedOrigin { get; set; }

        /// <summary>Number of seeds a purchase dose holds.</summary>
        public int? PurchaseDoseSeedNumber { get; set; }
    }
}
