// ReSharper disable InconsistentNaming

namespace Lanlavik.PV.ParcelActivity.Orchestrator.Activities;

/// <summary>
/// An activity as the ParcelActivity API answers it on its V2 routes (its ActivityGetDTOV2); the
/// same contract the ExternalServices part reads as GetActivityResponse.
/// </summary>
public sealed record ActivityGetDTOV2
{
    public Guid Id { get; init; }
    public Guid OperationId { get; init; }
    public int OperationKindId { get; init; }
    public string? OperationKindName { get; init; }
    public string? OperationReferenceName { get; init; }
    public Guid? MotivationId { get; init; }
    public string? MotivationComment { get; init; }
    public DateTime? StartingDate { get; init; }
    public DateTime? EndingDate { get; init; }
    public int? Duration { get; init; }
    public int Status { get; init; }
    public string? Comment { get; init; }
    public decimal? DrenchVolume { get; init; }
    public decimal? Temperature { get; init; }
    public decimal? Hygrometry { get; init; }
    public decimal? ThreeDaysPrecipitation { get; init; }
    public decimal? WindSpeed { get; init; }
    public int? WindDirection { get; init; }
    public int? Weather { get; init; }
    public string? WeatherName { get; init; }
    public int SourceCode { get; init; }
    public Guid? IncorporationModeId { get; init; }
    public Guid? IncorporationDelayId { get; init; }
    public IEnumerable<WorkedFieldGetDTOV2> Fields { get; init; } = [];
    public IEnumerable<OtherSupplyActivityGetDTOV2> OtherSupplies { get; init; } = [];
    public IEnumerable<PppActivityGetDTOV2> Ppps { get; init; } = [];
    public IEnumerable<FertiActivityGetDTOV2> Fertilizers { get; init; } = [];
    public IEnumerable<SeedPlantActivityGetDTOV2> SeedPlants { get; init; } = [];
    public IEnumerable<HarvestMovementGetDTOV2> HarvestMovements { get; init; } = [];
    public IEnumerable<EquipmentActivityGetDTOV2> Equipments { get; init; } = [];
    public IEnumerable<ActivityFarmLaborDTOV2> FarmLabors { get; init; } = [];
    public IEnumerable<ActivityAgriculturalContractorDTOV2> AgriculturalContractors { get; init; } = [];
}

public sealed record WorkedFieldGetDTOV2
{
    public Guid Id { get; init; }
    public string? Name { get; init; }
    public decimal? WorkedSurface { get; init; }
    public string? GrowthStageName { get; init; }
}

public abstract record SupplyGetDTOV2
{
    public Guid SupplyId { get; init; }
    public string? SupplyName { get; init; }
    public int SupplyUnitKind { get; init; }
    public decimal SupplyUnitConversion { get; init; }
    public string? SupplyUnitSymbol { get; init; }
    public int SupplyCategory { get; init; }
    public string? SupplyFamilyName { get; init; }
}

public record WorkedFieldDetailGetDTOV2
{
    public Guid FieldId { get; init; }
    public decimal Dose { get; init; }
    public decimal Quantity { get; init; }
}

public sealed record WorkedFieldPhytoDetailGetDTOV2 : WorkedFieldDetailGetDTOV2;

public sealed record WorkedFieldFertiDetailGetDTOV2 : WorkedFieldDetailGetDTOV2
{
    public decimal? N { get; init; }
    public decimal? P2o5 { get; init; }
    public decimal? K2o { get; init; }
    public decimal? Cao { get; init; }
    public decimal? Mgo { get; init; }
    public decimal? So3 { get; init; }
    public decimal? NMineralEquivalenceRatio { get; init; }
    public decimal? RawNMineralEquivalenceRatio { get; init; }
    public decimal? P2o5MineralEquivalenceRatio { get; init; }
    public decimal? K2oMineralEquivalenceRatio { get; init; }
    public decimal? MgoMineralEquivalenceRatio { get; init; }
    public decimal? RawNAutumnal { get; init; }
}

public sealed record PppActivityGetDTOV2 : SupplyGetDTOV2
{
    public string? SupplyCode { get; init; }
    public string? SingleIdCode { get; init; }
    public string? TargetCode { get; init; }
    public string? TargetName { get; init; }
    public Guid? TreatmentKindId { get; init; }
    public string? TreatmentKindName { get; init; }
    public string? TreatmentKindCode { get; init; }
    public Guid? ReferentialSupplyId { get; init; }
    public string? ReferentialSupplyName { get; init; }
    public IEnumerable<WorkedFieldPhytoDetailGetDTOV2> ListWorkedFieldDetail { get; init; } = [];
}

public sealed record FertiActivityGetDTOV2 : SupplyGetDTOV2
{
    public Guid? ReferentialSupplyId { get; init; }
    public string? ReferentialSupplyName { get; init; }
    public IEnumerable<WorkedFieldFertiDetailGetDTOV2> ListWorkedFieldDetail { get; init; } = [];
}

public sealed record SeedPlantActivityGetDTOV2 : SupplyGetDTOV2
{
    public string? SupplyCode { get; init; }
    public IEnumerable<string> BatchNumbers { get; init; } = [];
    public decimal? Pmg { get; init; }
    public Guid? VarietyReferentialId { get; init; }
    public string? VarietyReferentialName { get; init; }
    public Guid VarietyId { get; init; }
    public IEnumerable<WorkedFieldDetailGetDTOV2> ListWorkedFieldDetail { get; init; } = [];
}

public sealed record OtherSupplyActivityGetDTOV2 : SupplyGetDTOV2
{
    public Guid? ReferentialSupplyId { get; init; }
    public string? ReferentialSupplyName { get; init; }
    public IEnumerable<WorkedFieldDetailGetDTOV2> ListWorkedFieldDetail { get; init; } = [];
}

public sealed record HarvestMovementGetDTOV2
{
    public Guid Id { get; init; }
    public string? Code { get; init; }
    public Guid? ExternalThirdPartyId { get; init; }
    public Guid HarvestProductId { get; init; }
    public decimal Quantity { get; init; }
    public Guid FieldId { get; init; }
    public int UnitKind { get; init; }
    public string? UnitSymbol { get; init; }
    public decimal UnitConversion { get; init; }
}

public sealed record EquipmentActivityGetDTOV2
{
    public Guid EquipmentId { get; init; }
    public Guid FieldId { get; init; }
    public decimal? Duration { get; init; }
}

public sealed record ActivityFarmLaborDTOV2
{
    public Guid FarmLaborId { get; init; }
    public Guid FieldId { get; init; }
    public decimal? Duration { get; init; }
}

public sealed record ActivityAgriculturalContractorDTOV2
{
    public Guid ThirdPartyId { get; init; }
    public Guid FieldId { get; init; }
    public decimal? Duration { get; init; }
}
