namespace Lanlavik.PV.Common.Economic.Harvest
{
    /// <summary>Who a harvest invoice is made out by: none, the salesman, the harvester, a commercial party (by variety or not).</summary>
    public enum HarvestInvoiceKind
    {
        None = 0,
        Salesman = 1,
        Harvester = 2,
        Commercial = 3,
        CommercialVariety = 4,
        Standard = 5,
        /// <summary>An invoice of supplies (the harvest invoice print takes it with the standard ones).</summary>
        Supply = 6,
        // Names the supply, fertilizing and economic screens use; numbers chosen past the others.
        AutoConsumption = 7,
        BillForAutoConsumption = 8,
        BillForAutoConsumptionPicking = 9,
        BillForDelivery = 10,
        BillForStockExit = 11,
        CreditNote = 12,
        Delivered = 13,
        Delivery = 14,
        DeliveryNote = 15,
        MonthlyReport_Delivery = 16,
        Picking = 17,
        PickingAndAutoConsumption = 18,
        PurchasesInvoice = 19,
        Sales = 20,
        SalesInvoice = 21,
        Stock = 22,
        StockInvoice = 23,
        StockToLaunchingReason = 24,
        Stocked = 25,
        Undefined = 26
    }
}
