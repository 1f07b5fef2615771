namespace Lanlavik.PV.ParcelActivity.Activities.Enums;

/// <summary>
/// What is loaded with an activity. The fine flags are the ones the repository tests one by one;
/// the With* levels asked for by the handlers are combinations of them.
/// </summary>
[Flags]
public enum ActivityLoadingLevel
{
    /// <summary>The action alone.</summary>
    Low = 0,
    All = 1,
    Support = 2,
    Supply = 4,
    SupportSupply = 8,
    SupportSupplySuppliBatchNumber = 16,
    SupplySupplyBatchNumber = 32,
    SupportSupplyTfi = 64,
    Harvest = 128,
    SupportEquipment = 256,
    SupportThird = 512,

    WithCore = Support,
    WithEquipments = Support | SupportEquipment,
    WithThirds = Support | SupportThird,
    WithHarvestMovements = Support | Harvest,
    WithOtherSupplies = Support | Supply | SupportSupply | SupplySupplyBatchNumber,
    WithFertilizers = Support | Supply | SupportSupply | SupplySupplyBatchNumber,
    WithSeedsPlants = Support | Supply | SupportSupply | SupplySupplyBatchNumber,
    WithPhytos = Support | Supply | SupportSupply | SupplySupplyBatchNumber | SupportSupplyTfi
}
