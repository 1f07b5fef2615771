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

        public string Code { get; set; }

        public DateTime? EstimatedSowingDate { get; set; }

        public DateTime? EstimatedHarvestDate { get; set; }

        public Guid? PACCropId { get; set; }

        public Guid? PACSpecificationId { get; set; }

        public Guid ImageId { get; set; }

        public Guid FertiCropId { get; set; }

        public Guid? FertiBotanicalSpeciesId { get; set; }

        public Guid? OFAGCropId { get; set; }

        public Guid? NormCropId { get; set; }

        public short IsPerennial { get; set; }

        public string MinistryCode { get; set; }

        public string SpeciesQualifierCode { get; set; }

        public string SowingPeriodCode { get; set; }

        public int? ResiduesId { get; set; }

        public int? RegrowthId { get; set; }

        public int? CropDestinationId { get; set; }

        public int? DestructionModeId { get; set; }

        public bool IsExportedGrapeStalks { get; set; }

        public bool IsExportMethodWithCropResidue { get; set; }

        /// <summary>Aspect the item is drawn with on the maps; null when none.</summary>
        public Lanlavik.PV.Common.Map.Representation.Aspect Aspect { get; set; }
    }
}
