/*
 * Holds one plot's data as an immutable record, with scalar values set through init-only
 * properties and optional links to a parent plot, a previous plot, child plots, next plots and a
 * support. Being a record, two instances are equal when every property is equal, and
 * with-expressions make changed copies instead of mutating. The nested PlotDTO references let one
 * object carry a tree or chain of plots.
 */
namespace Lanlavik.PV.ParcelActivity.Activities.DTOEntities;

public sealed record PlotDTO
{
    /// <summary>
    /// Non-nullable ids such as this one are never null: if an initializer leaves them out, they
    /// keep their type's default, while the nullable ids can use null to mark absence.
    /// </summary>
    public Guid Id { get; init; }
    public Guid MainPlotId { get; init; }
    public int? DestructionModeId { get; init; }
    public int PVPlotKindId { get; init; }
    public int? RegrowthId { get; init; }
    public int? ResiduesId { get; init; }
    public int? AdviceModeId { get; init; }
    public Guid? YieldUnitId { get; init; }
    public Guid? RealizedYieldUnitId { get; init; }
    public int? ProductionKindId { get; init; }
    public int? IrrigationKindId { get; init; }
    public Guid CityId { get; init; }
    public Guid? PreviousPlotId { get; init; }
    public int? ProtectionKindId { get; init; }
    public int? SpecificAreaKindId { get; init; }
    public Guid SupportId { get; init; }
    public int? SensitiveAreaId { get; init; }
    public Guid? SoilAnalysisId { get; init; }
    public Guid? SoilKindId { get; init; }
    public Guid HarvestYearId { get; init; }
    public Guid ImageId { get; init; }
    public Guid FarmId { get; init; }
    public Guid? IsletId { get; init; }
    public Guid? CropId { get; init; }
    public Guid? VarietyId { get; init; }
    public int? CropDestinationId { get; init; }
    public int DomainId { get; init; }
    public string? Code { get; init; }
    /// <summary>
    /// Because Name is required, every object initializer must set it or the code does not compile;
    /// the other strings may be left unset as null.
    /// </summary>
    public required string Name { get; init; }
    public decimal Surface { get; init; }
    public decimal? SPEManureSurface { get; init; }
    public decimal? SPELiquidManureSurface { get; init; }
    public decimal? SPEOtherSurface { get; init; }
    public DateTime? EstimatedSowingDate { get; init; }
    public DateTime? SowingDate { get; init; }
    /// <summary>
    /// The Is... flags use mixed types: some are short, some short? and some bool. The nullable
    /// ones add an unset state beside their numeric values.
    /// </summary>
    public short? IsSowingDateLocked { get; init; }
    public DateTime? EstimatedHarvestDate { get; init; }
    public DateTime? HarvestingDate { get; init; }
    public short? IsHarvestingDateLocked { get; init; }
    public DateTime? EstimatedDestructionDate { get; init; }
    public DateTime? DestructionDate { get; init; }
    public decimal? ObjectiveYield { get; init; }
    public string? Comment { get; init; }
    public Guid? MapObjectId { get; init; }
    public string? ExternalId { get; init; }
    public Guid? ParentPlotId { get; init; }
    public string? ParentPlotCode { get; init; }
    public string? WaterPointName { get; init; }
    public short? IsWaterPointIncluded { get; init; }
    public decimal? WaterPointDistance { get; init; }
    public Guid? OADFertilizingId { get; init; }
    /// <summary>
    /// These three short flags are non-nullable, so each has a value even when the nullable surface
    /// beside it is null.
    /// </summary>
    public short IsSPEManureSurfaceCalcul { get; init; }
    public short IsSPELiquidManureSurfaceCalcul { get; init; }
    public short IsSPEOtherSurfaceCalcul { get; init; }
    public string? TraceabilityCode { get; init; }
    public DateTime? LastModificationDate { get; init; }
    public DateTime? LastModificationMapObjectDate { get; init; }
    public short? IsPlowing { get; init; }
    public string? HoldingReference { get; init; }
    public string? PlannedRotation { get; init; }
    public decimal? NCropNeed { get; init; }
    public decimal? NFarmLaborMineralisation { get; init; }
    public decimal? NGreenFertilizer { get; init; }
    public decimal? RealizedYield { get; init; }
    public short? IsRealizedYieldLocked { get; init; }
    public decimal? NIrrigation { get; init; }
    public string? FertilizerDiaryComment { get; init; }
    public string? PhytoDiaryComment { get; init; }
    public string? BlockNumber { get; init; }
    public DateTime? BloomingDate { get; init; }
    public string? SoilConservation { get; init; }
    public string? PhytoPreventiveMeasure { get; init; }
    /// <summary>
    /// Six separate nullable decimals rather than a collection, so each can be null on its own and
    /// must be read by name.
    /// </summary>
    public decimal? YieldMinusOne { get; init; }
    public decimal? YieldMinusTwo { get; init; }
    public decimal? YieldMinusThree { get; init; }
    public decimal? YieldMinusFour { get; init; }
    public decimal? YieldMinusFive { get; init; }
    public decimal? YieldMinusSix { get; init; }
    public int AttachmentKindId { get; init; }
    public bool IsGrazedByDairyCows { get; init; }
    public Guid? NextCropId { get; init; }
    public DateTime? LastModificationUTCDate { get; init; }
    public DateTime? RemainsAnalysisDate { get; init; }
    public int? CorrectedRemains { get; init; }
    public Guid SurfaceUnitId { get; init; }
    public int? ZNTReductionResident { get; init; }
    public int? ZNTReductionAqua { get; init; }
    public bool IsDrained { get; init; }
    public bool ZNTComputedWithSnas { get; init; }
    public string? PlotsGroup { get; init; }
    public DateTime? ManureDepositDate { get; init; }
    public DateTime? ManureRemovalDate { get; init; }
    public string? Effluent { get; init; }
    public decimal? ResidueYield { get; init; }
    public Guid? ResidueYieldUnitId { get; init; }
    public bool IsExportedGrapeStalks { get; init; }

    /// <summary>
    /// This defaults to an empty collection, so it is non-null unless set to null explicitly.
    /// Generated record equality compares these collections by reference, not by their contents.
    /// </summary>
    public IReadOnlyCollection<PlotDTO> ChildPlots { get; init; } = [];
    public IReadOnlyCollection<PlotDTO> NextPlots { get; init; } = [];
    /// <summary>
    /// Nothing here checks that ParentPlot, PreviousPlot or Support match ParentPlotId,
    /// PreviousPlotId or SupportId. Generated equality, hashing and ToString descend into these
    /// nested records.
    /// </summary>
    public PlotDTO? ParentPlot { get; init; }
    public PlotDTO? PreviousPlot { get; init; }
    public SupportDTO? Support { get; init; }
}
