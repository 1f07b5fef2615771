/*
 * A plain list of animal category lookup entries that adds no members of its own.
 */
using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.List.AnimalCategory
{
    public class LookupAnimalCategoryCollection : List<LookupAnimalCategory>
    {
    }
}
