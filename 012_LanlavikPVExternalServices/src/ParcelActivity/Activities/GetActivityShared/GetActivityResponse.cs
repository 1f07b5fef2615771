/*
 * Holds the data returned for one parcel activity: its operation and kind, timing, status, the
 * conditions recorded at the time, and nested lists of fields, supplies, equipment and labor.
 * Instances are immutable and built with an object initializer that must set Id, OperationKindName
 * and Status, while every other member may keep its default.
 */
namespace Lanlavik.PV.ExternalServices.ParcelActivity.Activities.GetActivityShared;

public sealed record GetActivityResponse
{
    public required Guid Id { get; init; }
    public Guid OperationId { get; init; }
    public int OperationKindId { get; init; }
    public required string OperationKindName { get; init; }
    public string? OperationReferenceName { get; init; }
    public Guid? MotivationId { get; init; }
    public string? MotivationComment { get; init; }
    public DateTime? StartingDate { get; init; }
    public DateTime? EndingDate { get; init; }
    public int? Duration { get; init; }
    public required int Status { get; init; }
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
    /// <summary>
    /// Each collection starts as an empty array, so an initializer that omits it yields an empty
    /// sequence. Record equality compares these members by reference, so equal contents in separate
    /// collections still make two responses unequal.
    /// </summary>
    public IEnumerable<GetActivityWorkedField> Fields { get; init; } = [];
    public IEnumerable<GetActivityOtherSupply> OtherSupplies { get; init; } = [];
    public IEnumerable<GetActivityPpp> Ppps { get; init; } = [];
    public IEnumerable<GetActivityFerti> Fertilizers { get; init; } = [];
    public IEnumerable<GetActivitySeedPlant> SeedPlants { get; init; } = [];
    public IEnumerable<GetActivityHarvestMovement> HarvestMovements { get; init; } = [];
    public IEnumerable<GetActivityEquipment> Equipments { get; init; } = [];
    public IEnumerable<GetActivityFarmLabor> FarmLabors { get; init; } = [];
    public IEnumerable<GetActivityAgriculturalContractor> AgriculturalContractors { get; init; } = [];
}
