namespace Lanlavik.PV.Common.Parcels.Plot.Synthesis
{
    /// <summary>
    /// The harvest price the synthesis' harvest detail shows, as the user's economic setting HarvestPriceKindId gives it
    /// (the numbers of the economic HarvestPriceKind): the purchase price, or the stock's weighted average price (PMV).
    /// </summary>
    public enum HarvestDetailPriceKind : short
    {
        Undefined = 0,
        Price = 1,
        Stock = 2,
    }
}
