/*
 * An int-keyed lookup filter for animal category kinds that adds nothing to its base.
 */
using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.List.AnimalCategory
{
    public class LookupAnimalCategoryKindFilter : Lanlavik.PV.Common.Lookup.LookupFilterBase<int>
    {
    }
}
