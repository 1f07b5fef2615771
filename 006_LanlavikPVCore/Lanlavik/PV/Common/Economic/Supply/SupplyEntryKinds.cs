namespace Lanlavik.PV.Common.Economic.Supply
{
    /// <summary>The supply entry kinds by the ids the item DAL compares (the stock inventory is the stock take).</summary>
    public enum SupplyEntryKinds
    {
        StockInventory = (int)SupplyEntryKind.StockTake
    }
}
