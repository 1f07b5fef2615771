/*
 * Bit flags that choose which parts of an activity to load; each value is its own power of two, so
 * levels combine with |, and All is one separate bit, not the union of the rest.
 */
namespace Lanlavik.PV.ParcelActivity.Orchestrator.Activities.Enums;

[Flags]
public enum ActivityLoadingLevel
{
    None = 0,
    All = 1,
    WithSupplies = 2,
    WithOtherSupplies = 4,
    WithFertilizers = 8,
    WithSeedsPlants = 16,
    WithPhytos = 32,
    WithCore = 64,
    WithHarvestMovements = 128,
    WithEquipments = 256,
    WithThirds = 512
}
