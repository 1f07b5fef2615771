/*
 * Activity data model: ActivityCore carries an activity's scalar fields, nullable dates, weather
 * and worked fields, and Activity derives from it to add per-kind supply lists, harvest movements,
 * equipment, labor and contractor collections.
 */
namespace Lanlavik.PV.ParcelActivity.Activities.BusinessEntities;

public class ActivityCore
{
    public Guid Id { get; set; }
    public Guid? OperationId { get; set; }
    public Guid HarvestYearId { get; set; }
    public Guid FarmGroupId { get; set; }
    public int? OperationSupportKindId { get; set; }
    public int? OperationKindId { get; set; }
    public string? OperationKindName { get; set; }
    public string? OperationReferenceName { get; set; }
    public Guid? MotivationId { get; set; }
    public string? MotivationComment { get; set; }

    public DateTime? StartingDate { get; set; }
    public DateTime? EndingDate { get; set; }
    /// <summary>
    /// Whole-number duration, unlike the decimal durations on labor and contractor entries.
    /// </summary>
    public int? Duration { get; set; }
    public int Status { get; set; }
    public string? Comment { get; set; }
    public decimal? DrenchVolume { get; set; }
    public int? SourceCode { get; set; }
    public Guid? IncorporationModeId { get; set; }
    public Guid? IncorporationDelayId { get; set; }
    public ActivityWeather? Weather { get; set; }
    public List<WorkedField> Fields { get; set; }
}

public class Activity : ActivityCore
{
    public List<OtherSupplyActivity>? OtherSupplies { get; set; }
    public List<PhytoActivity>? Phytos { get; set; }
    public List<FertiActivity>? Fertilizers { get; set; }
    public List<SeedPlantActivity>? SeedPlants { get; set; }
    /// <summary>
    /// The entries themselves are nullable, so consumers must check each movement before using it.
    /// </summary>
    public List<HarvestMovement?> HarvestedMovements { get; set; }
    /// <summary>
    /// These are read-only collection interfaces, so callers replace the whole collection through
    /// the setter rather than adding items.
    /// </summary>
    public IReadOnlyCollection<EquipmentActivity> Equipments { get; set; }
    public IReadOnlyCollection<ActivityFarmLabor>? FarmLabors { get; set; }
    public IReadOnlyCollection<ActivityAgriculturalContractor>? AgriculturalContractors { get; set; }
}
