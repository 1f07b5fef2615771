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
        CurrentPlanningActivity = 4
    }
}
