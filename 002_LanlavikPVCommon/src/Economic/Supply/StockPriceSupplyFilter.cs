using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Economic.Supply
{
    /// <summary>Filter of the supply stocks and prices.</summary>
    public class StockPriceSupplyFilter : Lanlavik.PV.Common.BusinessFilter.FilterBase
    {
        public StockPriceSupplyFilterSettings StockPriceSupplyFilterSettings { get; set; }

        public List<Guid> SupplyIds { get; set; }

        /// <summary>The categories of supplies whose stock is loaded (one query a category).</summary>
        public List<Category> Categories { get; set; }

        /// <summary>The prices of the stocks are loaded too.</summary>
        public bool NeedPrice { get; set; }

        /// <summary>The farms a purchase farm manages are loaded with it.</summary>
        public bool LoadManagedFarm { get; set; }

        /// <summary>Adds a category whose stock is loaded, with the kind of its supplies (national or the farm groups' own).</summary>
        public void Add(Lanlavik.PV.Common.Supply.SupplyCategories supplyCategory, Lanlavik.PV.Common.Supply.SupplyDataKinds supplyDataKinds)
        {
            if (Categories == null)
            {
                Categories = new List<Category>();
            }

            Categories.Add(new Category { SupplyCategory = supplyCategory, SupplyDataKinds = supplyDataKinds });
        }
    }
}
