namespace Lanlavik.PV.Common.Economic
{
    /// <summary>
    /// Harvest price kinds as the margin prints name them: none applies (the print takes no harvest price), or the
    /// price in force, the purchase price.
    /// </summary>
    public enum HarvestPriceKinds
    {
        NotApplicable = HarvestPriceKind.Undefined,
        Actif = HarvestPriceKind.PurchasePrice
    }
}
