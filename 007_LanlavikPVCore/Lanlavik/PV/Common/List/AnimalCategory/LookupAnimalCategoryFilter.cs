using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.List.AnimalCategory
{
    public class LookupAnimalCategoryFilter : Lanlavik.PV.Common.Lookup.LookupFilterBase<Guid>
    {
        /// <summary>The kinds of animal categories shown (none: every kind).</summary>
        public Lanlavik.PV.Common.List.AnimalCategory.AnimalCategoryKinds AnimalCategoryKinds { get; set; }

        /// <summary>The animal categories already chosen.</summary>
        public List<Guid> AffectedAnimalCategoryIds { get; set; }

    }
}
