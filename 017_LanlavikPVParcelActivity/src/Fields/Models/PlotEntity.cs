/*
 * Holds one plot's stored data as a flat IEntity: Guid and int reference columns, dates, surfaces,
 * yields and flags, with no behavior of its own. Plots link to other plots in two ways, a
 * previous/next chain through PreviousPlotId and a parent/child tree through ParentPlotId. Every
 * plot must also carry a Support. Navigation properties are virtual so derived types can override
 * them, and both collections start empty so callers can add to them without a null check.
 */
using Lanlavik.PV.Shared.Entities;

namespace Lanlavik.PV.ParcelActivity.Fields.Models;

using Lanlavik.PV.ParcelActivity.Activities.Models;

internal class PlotEntity: IEntity {

        public Guid Id { get; set; }

        public Guid MainPlotId { get; set; }

        public int? DestructionModeId { get; set; }

        public int PVPlotKindId { get; set; }
        public int? RegrowthId { get; set; }

        public int? ResiduesId { get; set; }

        public int? AdviceModeId { get; set; }
        /// <summary>
        /// Planned and realized yields each keep their own unit, so the two values may be in
        /// different units.
        /// </summary>
        public Guid? YieldUnitId { get; set; }
        public Guid? RealizedYieldUnitId { get; set; }

        public int? ProductionKindId { get; set; }

        public int? IrrigationKindId { get; set; }

        public Guid CityId { get; set; }

        /// <summary>
        /// Nullable, so a plot can have no predecessor; PreviousPlot is the object form of the same
        /// link.
        /// </summary>
        public Guid? PreviousPlotId { get; set; }
        public virtual PlotEntity? PreviousPlot { get; set; }

        public int? ProtectionKindId { get; set; }
        public int? SpecificAreaKindId { get; set; }

        public Guid SupportId { get; set; }
        /// <summary>
        /// The null! initializer only silences the nullable warning: Support stays null on a new
        /// instance until it is assigned or loaded, despite its non-nullable type.
        /// </summary>
        public virtual SupportEntity Support { get; set; } = null!;

        public int? SensitiveAreaId { get; set; }

        public Guid? SoilAnalysisId { get; set; }
        public Guid? SoilKindId { get; set; }

        public Guid HarvestYearId { get; set; }
        public Guid ImageId { get; set; }

        public Guid FarmId { get; set; }
        public Guid? IsletId { get; set; }
        public Guid? CropId { get; set; }
        public Guid? VarietyId { get; set; }

        public int? CropDestinationId { get; set; }
        public int DomainId { get; set; }

        public string? Code { get; set; }

        public string? Name { get; set; }

        /// <summary>
        /// Surface is required and defaults to 0, while the SPE surfaces below are nullable, so an
        /// unset SPE value is distinguishable from zero.
        /// </summary>
        public decimal Surface { get; set; }

        public decimal? SPEManureSurface { get; set; }

        public decimal? SPELiquidManureSurface { get; set; }

        public decimal? SPEOtherSurface { get; set; }

        public DateTime? EstimatedSowingDate { get; set; }

        public DateTime? SowingDate { get; set; }

        /// <summary>
        /// Stored as a nullable short rather than a bool, so the flag also has a null state besides
        /// its numeric values.
        /// </summary>
        public short? IsSowingDateLocked { get; set; }

        public DateTime? EstimatedHarvestDate { get; set; }

        public DateTime? HarvestingDate { get; set; }

        public short? IsHarvestingDateLocked { get; set; }

        public DateTime? EstimatedDestructionDate { get; set; }

        public DateTime? DestructionDate { get; set; }

        public decimal? ObjectiveYield { get; set; }

        public string? Comment { get; set; }

        public Guid? MapObjectId { get; set; }

        public string? ExternalId { get; set; }

        /// <summary>
        /// Null marks a plot with no parent; ParentPlot is the object form of this link.
        /// </summary>
        public Guid? ParentPlotId { get; set; }
        public virtual PlotEntity? ParentPlot { get; set; } 
        /// <summary>
        /// Starts as an empty List so children can be added to a new plot at once; an empty
        /// collection means the plot has no children.
        /// </summary>
        public virtual ICollection<PlotEntity> ChildPlots { get; set; } = new List<PlotEntity>();

        public virtual ICollection<PlotEntity> NextPlots { get; set; } = new List<PlotEntity>();

        public string? ParentPlotCode { get; set; }

        public string WaterPointName { get; set; }

        public short? IsWaterPointIncluded { get; set; }

        public decimal? WaterPointDistance { get; set; }

        public Guid? OADFertilizingId { get; set; }
        /// <summary>
        /// Unlike the nullable short flags, these three default to 0 and are never null.
        /// </summary>
        public short IsSPEManureSurfaceCalcul { get; set; }

        public short IsSPELiquidManureSurfaceCalcul { get; set; }

        public short IsSPEOtherSurfaceCalcul { get; set; }

        public string? TraceabilityCode { get; set; }

        public DateTime? LastModificationDate { get; set; }

        public DateTime? LastModificationMapObjectDate { get; set; }

        public short? IsPlowing { get; set; }

        public string HoldingReference { get; set; }

        public string? PlannedRotation { get; set; }

        public decimal? NCropNeed { get; set; }

        public decimal? NFarmLaborMineralisation { get; set; }
        public decimal? NGreenFertilizer { get; set; }

        public decimal? RealizedYield { get; set; }

        public short? IsRealizedYieldLocked { get; set; }

        public decimal? NIrrigation { get; set; }

        public string? FertilizerDiaryComment { get; set; }

        public string? PhytoDiaryComment { get; set; }

        public string? BlockNumber { get; set; }

        public DateTime? BloomingDate { get; set; }

        public string SoilConservation { get; set; }
        public string? PhytoPreventiveMeasure { get; set; }

        /// <summary>
        /// Six separate nullable columns, YieldMinusOne to YieldMinusSix, rather than a collection,
        /// so code reading them must name each property.
        /// </summary>
        public decimal? YieldMinusOne { get; set; }

        public decimal? YieldMinusTwo { get; set; }

        public decimal? YieldMinusThree { get; set; }

        public decimal? YieldMinusFour { get; set; }

        public decimal? YieldMinusFive { get; set; }

        public decimal? YieldMinusSix { get; set; }
        public int AttachmentKindId { get; set; }

        /// <summary>
        /// A plain bool: it defaults to false and has no null state, unlike the short flags above.
        /// </summary>
        public bool IsGrazedByDairyCows { get; set; }

        public Guid? NextCropId { get; set; }

        public DateTime? LastModificationUTCDate { get; set; }

        public DateTime? RemainsAnalysisDate { get; set; }

        public int? CorrectedRemains { get; set; }
        public Guid SurfaceUnitId { get; set; }
        
        public int? ZNTReductionResident { get; set; }

        public int? ZNTReductionAqua { get; set; }

        public bool IsDrained { get; set; }

        /// <summary>
        /// new() on a bool gives false, the same value as having no initializer.
        /// </summary>
        public bool ZNTComputedWithSnas { get; set; }= new();
        
        public string? PlotsGroup { get; set; }

        public DateTime? ManureDepositDate { get; set; }

        public DateTime? ManureRemovalDate { get; set; }

        public string? Effluent { get; set; }

        /// <summary>
        /// Paired with ResidueYieldUnitId; both are nullable, so either can be set without the
        /// other.
        /// </summary>
        public decimal? ResidueYield { get; set; }

        public Guid? ResidueYieldUnitId { get; set; }

        public bool IsExportedGrapeStalks { get; set; }
}
