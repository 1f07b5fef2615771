using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Supply
{
    /// <summary>Filter of the supply categories of a lookup list: the categories (None: all) and the kinds loaded with them.</summary>
    public class LookupSupplyCategoryFilter : Lanlavik.PV.Common.Lookup.LookupFilterBase
    {
        public SupplyCategories SupplyCategories { get; set; }

        public SupplyKinds SupplyKinds { get; set; }
    }
}
