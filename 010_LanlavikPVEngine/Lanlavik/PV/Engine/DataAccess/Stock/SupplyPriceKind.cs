namespace Lanlavik.PV.Engine.DataAccess.Stock
{
    /// <summary>
    /// How stock supplies are priced; the loader casts the user's SupplyCostKindId to it, so its numbers are those of
    /// <see cref="Lanlavik.PV.Common.Economic.SupplyCostKind"/>.
    /// </summary>
    public enum SupplyPriceKind
    {
        Undefined = 0,
        /// <summary>The price recorded on each purchase.</summary>
        RecordedPrice = 1,
        /// <summary>The weighted average price (SupplyCostKind.ComputedPrice).</summary>
        MeanPrice = 2
    }
}
