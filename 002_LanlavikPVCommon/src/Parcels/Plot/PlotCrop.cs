using System;

namespace Lanlavik.PV.Common.Parcels.Plot
{
    /// <summary>The crop part of a plot (PV.PlotCrop).</summary>
    public class PlotCrop
    {
        /// <summary>Id of the main plot this plot's crop belongs to; empty when none.</summary>
        public Guid MainPlotId { get; set; }

        /// <summary>Yields of the crop over the previous harvest years.</summary>
        public PlotYieldHistory YieldHistory { get; set; }

        // The crop, its kind and its dates (real, estimated, locked) as the plot rule sets and checks them.
        public int PVPlotKindId { get; set; }

        /// <summary>The resource id of the image the plot's kind is shown with.</summary>
        public string PVPlotKindImageResourceId { get; set; }

        public System.Guid? CropId { get; set; }

        public System.Guid? NextCropId { get; set; }

        /// <summary>Id of the crop destination (PV_System.CropDestination).</summary>
        public int? CropDestinationId { get; set; }

        /// <summary>Id of the destruction mode (PV_System.DestructionMode).</summary>
        public int? DestructionModeId { get; set; }

        /// <summary>Id of the regrowth (PV_System.Regrowth).</summary>
        public int? RegrowthId { get; set; }

        /// <summary>Id of the aspect the crop is drawn with on the map.</summary>
        public System.Guid? AspectId { get; set; }

        public int? ResiduesId { get; set; }

        public decimal? ObjectiveYield { get; set; }

        public System.Guid? YieldUnitId { get; set; }

        /// <summary>The yield the plot gave, in its realized-yield unit.</summary>
        public decimal? RealizedYield { get; set; }

        public System.Guid? RealizedYieldUnitId { get; set; }

        /// <summary>The botanical species of the plot's crop (PV_System.BotanicalSpecies id).</summary>
        public int? BotanicalSpeciesId { get; set; }

        /// <summary>The ferti crop of the plot's crop, which gives its fertilizing formulas.</summary>
        public System.Guid? FertiCropId { get; set; }

        /// <summary>Residues left on the plot and their unit; whether the grape stalks are taken away.</summary>
        public decimal? ResidueYield { get; set; }

        public System.Guid? ResidueYieldUnitId { get; set; }

        public bool IsExportedGrapeStalks { get; set; }

        public AttachmentKind AttachmentKind { get; set; }

        public System.DateTime? SowingDate { get; set; }

        public System.DateTime? HarvestingDate { get; set; }

        public System.DateTime? DestructionDate { get; set; }

        public System.DateTime? EstimatedSowingDate { get; set; }

        public System.DateTime? EstimatedHarvestingDate { get; set; }

        public System.DateTime? EstimatedDestructionDate { get; set; }

        public short IsCropPerennial { get; set; }

        public short IsSowingDateLocked { get; set; }

        public short IsHarvestingDateLocked { get; set; }

        public bool IsGrazedByDairyCows { get; set; }

        public System.Guid? VarietyId { get; set; }

        public string CropName { get; set; }

        public short IsRealizedYieldLocked { get; set; }
    }
}
