namespace Lanlavik.PV.Common.Economic
{
    /// <summary>
    /// Which harvest price the margin takes (the user's economic setting HarvestPriceKindId): the purchase price or the
    /// weighted average of the contracts. The first commit gives no numbers; they are chosen here.
    /// </summary>
    public enum HarvestPriceKind
    {
        Undefined = 0,
        PurchasePrice = 1,
        WEIGHTED_AVERAGE_CONTRACT = 2,
        /// <summary>The purchase price, as the plot synthesis names it.</summary>
        Price = PurchasePrice
    }
}
