namespace Lanlavik.PV.Common.Supply
{
    /// <summary>Which unit of a supply changed: its supply unit (1) or its purchase unit (2).</summary>
    public enum SupplyUnitKind
    {
        SupplyUnit = 1,
        PurchaseUnit = 2,
        // Names the supply, fertilizing and economic screens use; numbers chosen past the others.
        InputUnit = 3,
        Purchase = 4,
        Purchasing = 5,
        Stocking = 6,
        Supply = 7,
        Unit = 8
    }
}
