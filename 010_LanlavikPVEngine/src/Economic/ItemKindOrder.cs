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

        /// <summary>Order of the harvest stock movements of one day: what comes into the harvest stock before what goes out
        /// of it (sales, withdrawals, losses).</summary>
        public static int GetOrder(Lanlavik.PV.Common.Economic.Harvest.ItemKind itemKind)
        {
            switch (itemKind)
            {
                case Lanlavik.PV.Common.Economic.Harvest.ItemKind.BeginStock:
                    return 0;
                case Lanlavik.PV.Common.Economic.Harvest.ItemKind.Harvest:
                case Lanlavik.PV.Common.Economic.Harvest.ItemKind.WoodyHarvest:
                case Lanlavik.PV.Common.Economic.Harvest.ItemKind.Commercial:
                case Lanlavik.PV.Common.Economic.Harvest.ItemKind.CommercialVariety:
                case Lanlavik.PV.Common.Economic.Harvest.ItemKind.StockedAction:
                case Lanlavik.PV.Common.Economic.Harvest.ItemKind.DeliveredAction:
                case Lanlavik.PV.Common.Economic.Harvest.ItemKind.HarvestMovement_Input:
                    return 1;
                case Lanlavik.PV.Common.Economic.Harvest.ItemKind.HarvestInvoice_Sale:
                case Lanlavik.PV.Common.Economic.Harvest.ItemKind.DeliveredInvoice:
                case Lanlavik.PV.Common.Economic.Harvest.ItemKind.StockgedInvoice:
                case Lanlavik.PV.Common.Economic.Harvest.ItemKind.PickedInvoice:
                case Lanlavik.PV.Common.Economic.Harvest.ItemKind.AutoConsumedInvoice:
                    return 2;
                case Lanlavik.PV.Common.Economic.Harvest.ItemKind.HarvestMovement_Output:
                case Lanlavik.PV.Common.Economic.Harvest.ItemKind.HarvestMovement_Withdrawal:
                    return 3;
                case Lanlavik.PV.Common.Economic.Harvest.ItemKind.HarvestMovement_Loss:
                    return 4;
                default:
                    return 9;
            }
        }
    }
}
