namespace Lanlavik.PV.Common.Economic.Supply
{
    /// <summary>The supply entry kinds under the names the supply entry rules give them.</summary>
    public static class SupplyEntryRef
    {
        public static class SupplyEntryKinds
        {
            /// <summary>The entry an inventory results in (the stock take).</summary>
            public const SupplyEntryKind InventoryResultEntry = SupplyEntryKind.StockTake;

            public const SupplyEntryKind CreditNoteEntry = SupplyEntryKind.CreditNote;
        }
    }
}
