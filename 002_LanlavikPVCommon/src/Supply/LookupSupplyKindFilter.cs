using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Supply
{
    /// <summary>Filter of the supply kinds of a lookup list: by categories and kinds, by ids, or only the kinds used by the supplies of a category.</summary>
    public class LookupSupplyKindFilter : Lanlavik.PV.Common.Lookup.LookupFilterBase
    {
        public HashSet<int> IdsToLoad { get; set; }

        public SupplyCategories SupplyCategories { get; set; }

        public SupplyKinds SupplyKinds { get; set; }

        /// <summary>Farm groups whose own fertilizers and other supplies count as used, besides the national ones.</summary>
        public List<Guid> FarmGroupIds { get; set; }

        public bool OnlyUsedSupplyKindsInFertilizer { get; set; }

        public bool OnlyUsedSupplyKindsInPhyto { get; set; }

        public bool OnlyUsedSupplyKindsInOtherSupply { get; set; }

        public bool OnlyUsedSupplyKindsInSeed { get; set; }
    

        public HashSet<int> SelectedKeys { get; set; }

        /// <summary>The kinds already used by the entity being edited: left out of the list but the current one.</summary>
        public List<int> AffectedSupplyKindIds { get; set; }

        /// <summary>The kind of the line being edited: kept in the list.</summary>
        public int CurrentSupplyKindId { get; set; }
    }
}
