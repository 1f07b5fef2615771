namespace Lanlavik.PV.Common.Economic.Supply
{
    /// <summary>The kind of a supply stock movement a price detail comes from.</summary>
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
        Picking = 8
    }
}
