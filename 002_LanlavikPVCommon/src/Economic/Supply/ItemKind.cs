namespace Lanlavik.PV.Common.Economic.Supply
{
    /// <summary>The kind of a supply stock movement (a price detail comes from one).</summary>
    public enum ItemKind
    {
        Undefined = 0,
        PurchaseReceiptItem = 1,
        Action = 2,
        Inventory = 3,
        Recovery = 4,
        Maintenance = 5,
        WithdrawalTransfer = 6,
        EntryTransfer = 7,
        Picking = 8,
        // Movements of the supply stock computer (engine): purchases and returns come in, action entries and
        // withdrawals go out; an intermediary exit carries the stock a purchase farm hands to its managed farms.
        Invoice = 9,
        BarterReturn = 10,
        DivergentIn = 11,
        IntermedaryExit = 12,
        Entry = 13,
        DivergentOut = 14,
        Refund = 15,
        Withdrawal = 16,
        Adjustment = 17,
        Loss = 18,
        Input = 19,
        TransferInvoiceFromFarm = 20,
        TransferInvoiceToFarm = 21,
        ChargOfPicking = 22,
        BeginingStock = 23,
        EndingStock = 24,
        /// <summary>A supply sent back to its supplier (the refund movement): its cost is taken at its own price.</summary>
        Return = Refund
    }
}
