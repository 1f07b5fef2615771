namespace Lanlavik.PV.Common.Economic.Harvest
{
    /// <summary>The kind of a harvest stock movement a price detail comes from: an action's harvest (delivered or stocked),
    /// a harvest invoice or a harvest movement.</summary>
    public enum ItemKind
    {
        Undefined = 0,
        BeginStock = 1,
        EndingStock = 2,
        Harvest = 3,
        WoodyHarvest = 4,
        Commercial = 5,
        CommercialVariety = 6,
        HarvestInvoice_Sale = 7,
        HarvestMovement_Input = 8,
        HarvestMovement_Output = 9,
        HarvestMovement_Withdrawal = 10,
        HarvestMovement_Loss = 11,
        DeliveredAction = 12,
        StockedAction = 13,
        DeliveredInvoice = 14,
        StockgedInvoice = 15,
        PickedInvoice = 16,
        AutoConsumedInvoice = 17,
        // Names the supply, fertilizing and economic screens use; numbers chosen past the others.
        Action = 18,
        DeliveredHarvest = 19,
        Disposal = 20,
        PickingAutoConsumption = 21,
        PickingDelivery = 22,
        SelfConsumption = 23,
        StockedHarvest = 24,
        Throughput = 25,
        // The harvest stock and price screen's names of the kinds (their labels: the begin and ending stocks, the
        // delivered, stocked, picked and auto-consumed invoices, the delivered and stocked actions).
        Begin = BeginStock,
        End = EndingStock,
        MovementFact = DeliveredInvoice,
        RefundFact = StockgedInvoice,
        RefundPicking = PickedInvoice,
        RefundAuto = AutoConsumedInvoice,
        OpMovement = DeliveredAction,
        OpPhy = StockedAction
    }
}
