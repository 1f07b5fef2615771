namespace Lanlavik.PV.Common.Economic.Supply
{
    /// <summary>
    /// Parts of a supply entry read: its description, its lines. Full (the import's name) and IncludingItemSupplyEntries
    /// are both; CurrentPlanningActivity asks the import's update for the entry's current planning activity as well.
    /// </summary>
    [System.Flags] public enum SupplyEntryInfoLevel
    {
        None = 0,
        InfoLevelDescription = 1,
        InfoLevelItem = 2,
        Common = InfoLevelDescription,
        Items = InfoLevelItem,
        All = InfoLevelDescription | InfoLevelItem,
        ItemSupplyEntry = InfoLevelItem,
        AllInformations = All,
        Full = All,
        IncludingItemSupplyEntries = All,
        CurrentPlanningActivity = 4,
        // Names the supply, fertilizing and economic screens use; the next free bits.
        DistributionAndInventoryDetail = 8,
        ItemlLevel = 16,
        ItemsAndPersons = 32,
        ModuleLevel = 64,
        SupplyEntryDescription = 128,
        SupplyItemSupplyEntries = 256,
        WithResDistInformations = 512
    }
}
