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
        Supply = 6
    }
}
