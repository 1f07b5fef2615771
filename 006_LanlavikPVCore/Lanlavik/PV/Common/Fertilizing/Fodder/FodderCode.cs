namespace Lanlavik.PV.Common.Fertilizing.Fodder
{
    /// <summary>
    /// Code of a fodder (its fodder code id): Default when none is chosen; the PER synthesis sorts the fodder it reads
    /// into self-consumed, purchased and sold fodder, and fuel chips.
    /// </summary>
    public enum FodderCode
    {
        Default = 0,
        SelfConsumption = 1,
        PurchasedFodder = 2,
        SoldFodder = 3,
        FuelChip = 4
    }
}
