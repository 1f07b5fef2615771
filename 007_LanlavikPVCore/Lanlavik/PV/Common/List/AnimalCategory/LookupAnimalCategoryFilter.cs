using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.List.AnimalCategory
{
    public class LookupAnimalCategoryFilter : Lanlavik.PV.Common.Lookup.LookupFilterBase<Guid>
    {
        public List<Guid> AffectedAnimalCategoryIds { get; set; }

        public object AnimalCategoryKinds { get; set; }

        public object SupplyCategories { get; set; }

        public object ThirdKinds { get; set; }
    }
}
