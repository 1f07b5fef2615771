using Lanlavik.PV.Common.Supply;

namespace Lanlavik.PV.Common.Economic.Supply
{
    /// <summary>A category of supplies the stock is loaded for: national (Global) or the farm groups' own ones.</summary>
    public class Category
    {
        public SupplyCategories SupplyCategory { get; set; }

        public SupplyDataKinds SupplyDataKinds { get; set; }
    }
}
