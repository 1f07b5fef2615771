using System;

namespace Lanlavik.PV.Common.Supply
{
    /// <summary>
    /// Which supplies a load takes, as flags: the national ones (no farm group: Global, under the names Standard,
    /// Generic, Lanlavik and StoreSupply, function 42) and the farm groups' own ones (Specific, under the names Farm
    /// and AgriculturalSupply, function 41); the other bits mark the loads that take both whatever the farm groups
    /// (InputOrOutput, MergeAllow). The numbers are not in the first commit: they are chosen here.
    /// </summary>
    [Flags]
    public enum SupplyDataKinds
    {
        None = 0,
        Global = 1,
        Specific = 2,
        Default = Global | Specific,
        InputOrOutput = 4,
        MergeAllow = 8,
        Standard = Global,
        Generic = Global,
        Lanlavik = Global,
        StoreSupply = Global,
        Farm = Specific,
        AgriculturalSupply = Specific,
        EconomicData = 16,
        PhysicalData = 32
    }
}
