using System;

namespace Lanlavik.PV.Common.List.Crop
{
    /// <summary>A crop as listed in lookups.</summary>
    public class LookupCrop
    {
        public Guid Id { get; set; }

        public string Name { get; set; }

        /// <summary>1 for a perennial crop (orchard, vineyard, meadow...).</summary>
        public short IsPerennial { get; set; }

        /// <summary>Usual sowing date of the crop (the plot rule estimates a plot's dates from it).</summary>
        public System.DateTime? EstimatedSowingDate { get; set; }

        /// <summary>Usual harvest date of the crop.</summary>
        public System.DateTime? EstimatedHarvestDate { get; set; }

        public int BotanicalSpeciesId { get; set; }

        public Guid? FertiBotanicalSpeciesId { get; set; }

        public Guid FertiCropId { get; set; }

        public string FertiCropSeasonKindCode { get; set; }
    }
}
