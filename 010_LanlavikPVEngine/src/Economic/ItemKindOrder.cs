using Lanlavik.PV.Common.Economic.Supply;

namespace Lanlavik.PV.Engine.Economic
{
    /// <summary>
    /// Order of the supply stock movements of one day: what comes into stock (purchases, returns, transfers in,
    /// intermediary exits to managed farms) before what goes out, so an exit on the day of a purchase finds its stock.
    /// </summary>
    public static class ItemKindOrder
    {
        public static int GetOrder(ItemKind itemKind)
        {
            switch (itemKind)
            {
                case ItemKind.Inventory:
                    return 0;
                case ItemKind.Invoice:
                case ItemKind.PurchaseReceiptItem:
                    return 1;
                case ItemKind.BarterReturn:
                case ItemKind.Recovery:
                    return 2;
                case ItemKind.DivergentIn:
                case ItemKind.EntryTransfer:
                    return 3;
                case ItemKind.IntermedaryExit:
                    return 4;
                case ItemKind.Entry:
                case ItemKind.Action:
                case ItemKind.Maintenance:
                case ItemKind.Picking:
                    return 5;
                case ItemKind.DivergentOut:
                case ItemKind.WithdrawalTransfer:
                    return 6;
                case ItemKind.Refund:
                    return 7;
                case ItemKind.Withdrawal:
                    return 8;
                default:
                    return 9;
            }
        }
    }
}
