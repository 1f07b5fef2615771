using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.List.AnimalCategory
{
    public class LookupAnimalCategoryFilter : Lanlavik.PV.Common.Lookup.LookupFilterBase<Guid>
    {
    

        /// <summary>The categories already used by the livestock rows: left out of the list.</summary>
        public List<Guid> AffectedAnimalCategoryIds { get; set; }
    }
}
