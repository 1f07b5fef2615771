namespace Lanlavik.PV.ParcelActivity.Activities;

/// <summary>
/// An activity (v2) with its supplies, harvest movements, equipments and thirds.
/// </summary>
public sealed record ActivityGetDTOV2 : ActivityCoreGetDTOV2
{
    public IEnumerable<OtherSupplyActivityGetDTOV2> OtherSupplies { get; init; } = [];
    public IEnumerable<PppActivityGetDTOV2> Ppps { get; init; } = [];
    public IEnumerable<FertiActivityGetDTOV2> Fertilizers { get; init; } = [];
    public IEnumerable<SeedPlantActivityGetDTOV2> SeedPlants { get; init; } = [];
    public IEnumerable<HarvestMovementGetDTOV2> HarvestMovements { get; init; } = [];
    public IEnumerable<EquipmentActivityGetDTOV2> Equipments { get; init; } = [];
    public IEnumerable<ActivityFarmLaborDTOV2> FarmLabors { get; init; } = [];
    public IEnumerable<ActivityAgriculturalContractorDTOV2> AgriculturalContractors { get; init; } = [];
}
