/*
 * Holds a crop as a lookup entry: its name and species, flags kept as shorts, usual dates, and the
 * ids and codes that tie it to other referentials, residues and yields. It extends LookupEntity
 * and only carries data.
 */
using System;
using Lanlavik.PV.Common.Parcels.Plot;

namespace Lanlavik.PV.Common.List.Crop
{
    /// <summary>A crop as listed in lookups.</summary>
    public class LookupCrop : Lanlavik.PV.Common.Lookup.LookupEntity
    {
        public string Name { get; set; }

        /// <summary>1 for a perennial crop (orchard, vineyard, meadow...).</summary>
        public short IsPerennial { get; set; }

        /// <summary>Usual sowing date of the crop (the plot rule estimates a plot's dates from it).</summary>
        public System.DateTime? EstimatedSowingDate { get; set; }

        /// <summary>Usual harvest date of the crop.</summary>
        public System.DateTime? EstimatedHarvestDate { get; set; }

        /// <summary>
        /// An int id, while FertiBotanicalSpeciesId just below is a nullable Guid.
        /// </summary>
        public int BotanicalSpeciesId { get; set; }

        public Guid? FertiBotanicalSpeciesId { get; set; }

        /// <summary>
        /// Not nullable, so it is Guid.Empty when unset, unlike the nullable ids around it.
        /// </summary>
        public Guid FertiCropId { get; set; }

        public string FertiCropSeasonKindCode { get; set; }

        public Guid? AspectId { get; set; }

        public Guid? PACCropId { get; set; }

        public string CodePAC { get; set; }

        public string OFAGCropCode { get; set; }

        public Guid? OFAGCropId { get; set; }

        public Guid? NormCropId { get; set; }

        public string BotanicalSpeciesName { get; set; }

        public Guid BotanicalSpeciesUnitId { get; set; }

        public Guid ImageId { get; set; }

        /// <summary>
        /// A short flag like IsPerennial; IsReferential and IsUsed are shorts too.
        /// </summary>
        public short IsVisible { get; set; }

        public Guid YieldUnitId { get; set; }

        public short IsReferential { get; set; }

        /// <summary>
        /// Nullable int ids, here and in the next lines, unlike the Guid ids elsewhere.
        /// </summary>
        public int? CropDestinationId { get; set; }

        public int? ResiduesId { get; set; }

        public int? DestructionModeId { get; set; }

        public Guid? PACSpecificationId { get; set; }

        public int? RegrowthId { get; set; }

        public string MinistryCode { get; set; }

        public string ReferentialCode { get; set; }

        public string BotanicalSpeciesCode { get; set; }

        /// <summary>
        /// An enum field, 0 when unset.
        /// </summary>
        public AttachmentKind AttachmentKind { get; set; }

        public Guid ResidueYieldUnitId { get; set; }

        public string SiexCode { get; set; }

        /// <summary>
        /// Null when unset; ResidueYieldUnitId is a separate non-nullable Guid.
        /// </summary>
        public decimal? ResidueYield { get; set; }

        /// <summary>
        /// Two bools, unlike the short flags of this class.
        /// </summary>
        public bool IsExportMethodWithCropResidue { get; set; }

        public bool IsExportedGrapeStalks { get; set; }

        /// <summary>
        /// Null when unset.
        /// </summary>
        public decimal? ObjectiveYield { get; set; }

        public string FertiCropCode { get; set; }

        public short IsUsed { get; set; }

        public string FertiCropNeedsKindCode { get; set; }
    }
}
