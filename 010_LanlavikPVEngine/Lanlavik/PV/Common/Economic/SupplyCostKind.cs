namespace Lanlavik.PV.Common.Economic
{
    /// <summary>
    /// How a supply is costed (the user's economic setting SupplyCostKindId): at the price recorded on the purchase,
    /// or at the computed weighted average price. The engine names the same two choices several ways.
    /// </summary>
    public enum SupplyCostKind
    {
        Undefined = 0,
        RecordedUnitPurchasePrice = 1,
        Detailed = RecordedUnitPurchasePrice,
        ComputedPrice = 2,
        WAC = ComputedPrice,
        BV = ComputedPrice,
        CumulatedAverage = ComputedPrice,
        ActionSurface = 3
    }
}
