namespace Lanlavik.PV.Common.Economic.Supply
{
    /// <summary>Parts of a supply entry read: its description, its lines.</summary>
    [System.Flags] public enum SupplyEntryInfoLevel
    {
        None = 0,
        InfoLevelDescription = 1,
        InfoLevelItem = 2,
        Common = InfoLevelDescription,
        Items = InfoLevelItem,
        All = InfoLevelDescription | InfoLevelItem,
        ItemSupplyEntry = InfoLevelItem,
        AllInformations = All
    }
}
