// ReSharper disable InconsistentNaming

namespace Lanlavik.PV.ParcelActivity.Orchestrator.Activities;

/// <summary>
/// An activity as the ParcelActivity API answers it on its V1 routes (its ActivityGetDTOV1): the
/// orchestrator reads it and hands it on unchanged.
/// </summary>
public class ActivityGetDTO
{
    public Guid Id { get; set; }
    public Guid? OperationId { get; set; }
    public int? OperationKindId { get; set; }
    public string? OperationKindName { get; set; }
    public string? OperationReferenceName { get; set; }
    public string? MotivationComment { get; set; }
    public Guid? MotivationId { get; set; }
    public DateTime? StartingDate { get; set; }
    public DateTime? EndingDate { get; set; }
    public int? Duration { get; set; }
    public int Status { get; set; }
    public string? Comment { get; set; }
    public decimal? DrenchVolume { get; set; }
    public int? SourceCode { get; set; }
    public decimal? Hygrometry { get; set; }
    public decimal? Temperature { get; set; }
    public decimal? ThreeDaysPrecipitation { get; set; }
    public decimal? WindSpeed { get; set; }
    /// <summary>
    /// Compass sector 1 to 8, as ActivityPostDTO.WindDirection.
    /// </summary>
    public int? WindDirection { get; set; }
    public int? Weather { get; set; }
    public string? WeatherName { get; set; }
    public List<WorkedFieldGetDTO> Fields { get; set; } = new();
    public List<OtherSupplyActivityGetDTO> OtherSupplies { get; set; } = new();
    public List<PppActivityGetDTO> Ppps { get; set; } = new();
    public List<FertiActivityGetDTO> Fertilizers { get; set; } = new();
    public List<SeedPlantActivityGetDTO> SeedPlants { get; set; } = new();
}

public class WorkedFieldGetDTO
{
    public Guid Id { get; set; }
    public string? Name { get; set; }
    public decimal? WorkedSurface { get; set; }
    public string? GrowthStageName { get; set; }
}

public class WorkedFieldDetailGetDTO
{
    public Guid FieldId { get; set; }
    public decimal Dose { get; set; }
    public decimal Quantity { get; set; }
}

public class WorkedFieldFertiDetailGetDTO : WorkedFieldDetailGetDTO
{
    public decimal? N { get; set; }
    public decimal? P2O5 { get; set; }
    public decimal? K2O { get; set; }
    public decimal? CAO { get; set; }
    public decimal? MGO { get; set; }
    public decimal? SO3 { get; set; }
    public decimal? NMineralEquivalenceRatio { get; set; }
    public decimal? K2OMineralEquivalenceRatio { get; set; }
    public decimal? P2O5MineralEquivalenceRatio { get; set; }
    public decimal? MGOMineralEquivalenceRatio { get; set; }
    public decimal? RawNAutumnal { get; set; }
}

public class SupplyGetDTO
{
    public Guid Id { get; set; }
    public string? Name { get; set; }
    public int SupplyCategory { get; set; }
    public string? FamilyName { get; set; }
    public int SupplyUnitKind { get; set; }
    public decimal SupplyUnitConversion { get; set; }
    public string? SupplyUnitSymbol { get; set; }
}

public class OtherSupplyActivityGetDTO : SupplyGetDTO
{
    public Guid? ReferentialId { get; set; }
    public string? ReferentialName { get; set; }
    public List<WorkedFieldDetailGetDTO> ListWorkedFieldDetail { get; set; } = new();
}

public class PppActivityGetDTO : SupplyGetDTO
{
    public Guid? ReferentialId { get; set; }
    public string? ReferentialName { get; set; }
    public string? TargetCode { get; set; }
    public string? TargetName { get; set; }
    public Guid? TreatmentKindId { get; set; }
    public string? TreatmentKindName { get; set; }
    public string? TreatmentKindCode { get; set; }
    public string? SingleIdCode { get; set; }
    public string? SupplyCode { get; set; }
    public List<WorkedFieldDetailGetDTO> ListWorkedFieldDetail { get; set; } = new();
}

public class SeedPlantActivityGetDTO : SupplyGetDTO
{
    public string? SupplyCode { get; set; }
    public List<string> BatchNumbers { get; set; } = new();
    public decimal? Pmg { get; set; }
    public Guid? VarietyReferentialId { get; set; }
    public string? VarietyReferentialName { get; set; }
    public List<WorkedFieldDetailGetDTO> ListWorkedFieldDetail { get; set; } = new();
}

public class FertiActivityGetDTO : SupplyGetDTO
{
    public Guid? ReferentialId { get; set; }
    public string? ReferentialName { get; set; }
    public List<WorkedFieldFertiDetailGetDTO> ListWorkedFieldDetail { get; set; } = new();
}
