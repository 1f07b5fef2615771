using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.List.AnimalCategory
{
    public class LookupAnimalCategoryFilter : Lanlavik.PV.Common.Lookup.LookupFilterBase<Guid>
    {
    }
}
