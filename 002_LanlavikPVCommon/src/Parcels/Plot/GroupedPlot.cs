/*
 * Gathers the values a user can apply at once to a set of plots, with one nullable member per
 * field so that each field can be left out on its own. The list members (cover kinds, OAD phyto
 * kinds, specifications) start null and stay null until assigned. A few members are not nullable,
 * IsSpecificationDeleted and YieldUnitId among them, so the class cannot mark those as not given.
 */
using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Parcels.Plot
{
    /// <summary>
    /// The values entered once for a group of plots: a value left unset (null, empty or the kind's "none") leaves the
    /// plots' own value as it is.
    /// </summary>
    public class GroupedPlot
    {
        public int? AdviceModeId { get; set; }

        public short? AgriculturalActivityDetailId { get; set; }

        public AttachmentKind? AttachmentKind { get; set; }

        public string BlockNumber { get; set; }

        public DateTime? BloomingDate { get; set; }

        public string Comment { get; set; }

        public int? CorrectedRemains { get; set; }

        /// <summary>
        /// A list of short ids, while OADPhytoKindIds holds ints; the two are not interchangeable.
        /// </summary>
        public List<short> CoverKindIds { get; set; }

        public DateTime? CropCycleStartDate { get; set; }

        public Guid? CropId { get; set; }

        public CuadernoCropKind CuadernoCropKind { get; set; }

        public int? DestinationId { get; set; }

        public DateTime? DestructionDate { get; set; }

        public int? DestructionModeId { get; set; }

        public FarmingPractice? FarmingPracticeId { get; set; }

        public Guid? FertiCropId { get; set; }

        public string FertilizerDiaryComment { get; set; }

        public DateTime? HarvestingDate { get; set; }

        public string HoldingReference { get; set; }

        public Guid? ImageId { get; set; }

        public int? IrrigationKindId { get; set; }

        public Guid? IrrigationWaterAnalysisId { get; set; }

        /// <summary>
        /// A nullable short rather than a bool?, so it can hold more than two states as well as
        /// none.
        /// </summary>
        public short? IsCropPerenial { get; set; }

        public bool? IsDrained { get; set; }

        public bool? IsExportedGrapeStalks { get; set; }

        public bool? IsGrazedByDairyCows { get; set; }

        public bool? IsPlowing { get; set; }

        public bool? IsSensitiveArea { get; set; }

        /// <summary>
        /// A plain bool, so unlike the nullable flags around it, it has no unset state and reads
        /// false by default.
        /// </summary>
        public bool IsSpecificationDeleted { get; set; }

        /// <summary>
        /// A nullable BooleanResponse rather than a bool?, so its unset state is null and any
        /// further states come from that type.
        /// </summary>
        public BooleanResponse? IsWaterPointIncluded { get; set; }

        public Guid? IsletId { get; set; }

        public Guid? LeafAnalysisId { get; set; }

        public decimal? NCropNeed { get; set; }

        public decimal? NFarmLaborMineralisation { get; set; }

        public decimal? NGreenFertilizer { get; set; }

        public decimal? NIrrigation { get; set; }

        public Guid? NextCropId { get; set; }

        public Guid? OADFertilizingId { get; set; }

        public List<int> OADPhytoKindIds { get; set; }

        public decimal? ObjectiveYield { get; set; }

        public Lanlavik.PV.Common.Parcels.OrganicAgricultureConduct? OrganicAgricultureConductId { get; set; }

        public string PhytoDiaryComment { get; set; }

        public string PhytoPreventiveMeasure { get; set; }

        public string PlannedRotation { get; set; }

        public PlotMileos PlotMileos { get; set; }

        public PlotPAC PlotPAC { get; set; }

        public PlotPER PlotPER { get; set; }

        public string PlotsGroup { get; set; }

        public int? ProductionKindId { get; set; }

        public int? ProtectionKindId { get; set; }

        /// <summary>
        /// Paired with RealizedYieldUnitId; the class does not require both to be set together.
        /// </summary>
        public decimal? RealizedYield { get; set; }

        public Guid? RealizedYieldUnitId { get; set; }

        public int? RegrowthId { get; set; }

        public DateTime? RemainsAnalysisDate { get; set; }

        /// <summary>
        /// Paired with ResidueYieldUnitId, with no check that both are given.
        /// </summary>
        public decimal? ResidueYield { get; set; }

        public Guid? ResidueYieldUnitId { get; set; }

        /// <summary>Id of the residues (an int, as the plot crop's).</summary>
        public int? ResiduesId { get; set; }

        public Guid? SoilAnalysisId { get; set; }

        public string SoilConservation { get; set; }

        public Guid? SoilKindId { get; set; }

        public DateTime? SowingDate { get; set; }

        public int? SpecificAreaKindId { get; set; }

        /// <summary>
        /// Null, rather than empty, until assigned, so a reader must test for null before
        /// iterating.
        /// </summary>
        public List<PlotSpecification> Specifications { get; set; }

        public bool? SustainableManagement { get; set; }

        public Guid? VarietyId { get; set; }

        public decimal? WaterPointDistance { get; set; }

        public string WaterPointName { get; set; }

        public PlotYieldHistory YieldHistory { get; set; }

        /// <summary>
        /// Not nullable, unlike the other ids here, so this member cannot express "not given"
        /// through null.
        /// </summary>
        public Guid YieldUnitId { get; set; }

        public ZNTReductionAqua ZntReductionAqua { get; set; }

        public ZNTReductionResident ZntReductionResident { get; set; }
    }
}
