using System;

namespace Lanlavik.PV.Common.List.Crop
{
    /// <summary>A crop of the lists: its description, Spanish field-notebook data, varieties and growth stages.</summary>
    public class Crop
    {
        public Guid? Id { get; set; }

        public CropDescription CropDescription { get; set; } = new CropDescription();

        public CropCuadernoInfo CuadernoInfo { get; set; }

        public VarietyCollection Varieties { get; set; }

        public GrowthStageCollection GrowthStages { get; set; }

        /// <summary>What the crop exports: per meadow destination and per residue handling.</summary>
        public CropExport CropExport { get; set; }
    }
}
