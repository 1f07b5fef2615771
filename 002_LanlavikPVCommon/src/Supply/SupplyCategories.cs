namespace Lanlavik.PV.Common.Supply
{
    /// <summary>Categories of supplies; powers of two so that categories combine (as in the parcel activity part: Phyto 1, Seed 2, Fertilizer 4, Other 8).</summary>
    [System.Flags] public enum SupplyCategories
    {
        None = 0,
        Phyto = 1,
        Seed = 2,
        Fertilizer = 4,
        OtherSupply = 8,
        All = Phyto | Seed | Fertilizer | OtherSupply
    }
}
