using System;

namespace Lanlavik.PV.Common.Parcels.Plot.Synthesis
{
    /// <summary>The treatment frequency index of a crop: herbicide and other doses weighted by area.</summary>
    public class CropTFI
    {
        public Guid CropId { get; set; }

        public string CropName { get; set; }

        /// <summary>The area of the crop, in hectares.</summary>
        public decimal Area { get; set; }

        public decimal? DoseIFTHerbicide { get; set; }

        public decimal? DoseIFTNoHerbicide { get; set; }

        /// <summary>True when the TFI of every support of the crop is computed.</summary>
        public bool IsComplete { get; set; }
    }
}
