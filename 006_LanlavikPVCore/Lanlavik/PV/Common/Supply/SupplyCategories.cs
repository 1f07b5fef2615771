namespace Lanlavik.PV.Common.Supply
{
    /// <summary>Categories of supply (the values of the ParcelActivity services' SupplyCategories).</summary>
    public enum SupplyCategories
    {
        Undefined = 0,
        Phyto = 1,
        Seed = 2,
        Fertilizer = 4,
        Other = 8,
        /// <summary>Solid fertilizer product (the data type of a fertilizer supply's product).</summary>
        FertiProductSolid = 16
    }
}
