using System;

namespace Lanlavik.PV.Common.List.Crop
{
    /// <summary>Description of a crop: its name and codes, national crop, botanical species, yield and residue yield.</summary>
    public class CropDescription
    {
        public string Name { get; set; }

        /// <summary>Code of the crop in the national repository.</summary>
        public string CodeRN { get; set; }

        /// <summary>The national crop this crop stands for.</summary>
        public Guid NationalId { get; set; }

        public BotanicalSpecies BotanicalSpecies { get; set; } = new BotanicalSpecies();

        public Guid YieldUnitId { get; set; }

        public decimal ObjectiveYield { get; set; }

        public Guid ResidueYieldUnitId { get; set; }

        public decimal ResidueYield { get; set; }

        public short IsVisible { get; set; }
    }
}
