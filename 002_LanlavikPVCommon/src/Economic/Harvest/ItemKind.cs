namespace Lanlavik.PV.Common.Economic.Harvest
{
    /// <summary>The kind of a harvest stock movement: an action's harvest (delivered or stocked) or a harvest invoice.</summary>
    public enum ItemKind
    {
        Undefined = 0,
        DeliveredAction = 1,
        StockedAction = 2,
        DeliveredInvoice = 3,
        StockgedInvoice = 4,
        PickedInvoice = 5,
        AutoConsumedInvoice = 6,
        WoodyHarvest = 7,
        Harvest = 8,
        Commercial = 9,
        CommercialVariety = 10
    }
}
