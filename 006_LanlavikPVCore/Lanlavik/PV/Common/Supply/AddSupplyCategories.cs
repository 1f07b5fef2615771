namespace Lanlavik.PV.Common.Supply
{
    /// <summary>The choice of the category of supply to add, made in the supply footer.</summary>
    public class AddSupplyCategories
    {
        /// <summary>The category of the supply to add.</summary>
        public SupplyCategories AddSupplyCategory { get; set; }
    }
}
