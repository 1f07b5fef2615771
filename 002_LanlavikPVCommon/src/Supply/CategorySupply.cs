namespace Lanlavik.PV.Common.Supply
{
    /// <summary>The categories of supplies as the supply lookups write them in their rows (SupplyCategoryId).</summary>
    public enum CategorySupply
    {
        /// <summary>The fertilizer products: the number of SupplyCategories.Fertilizer.</summary>
        Product = (int)SupplyCategories.Fertilizer
    }
}
