namespace Lanlavik.PV.Common.Economic.Supply
{
    /// <summary>Kinds of supply entry.</summary>
    public enum SupplyEntryKind
    {
        None = 0,
        Purchase = 1,
        Transfer = 2,
        StockTake = 100,
        WasteOnly = 101
    }
}
