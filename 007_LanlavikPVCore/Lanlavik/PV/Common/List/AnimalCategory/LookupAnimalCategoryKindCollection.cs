/*
 * A list of animal category kinds with two constructors: one builds an empty list, the other
 * copies the items of any sequence into a new list and throws ArgumentNullException when that
 * sequence is null.
 */
using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.List.AnimalCategory
{
    public class LookupAnimalCategoryKindCollection : List<LookupAnimalCategoryKind>
    {
        public LookupAnimalCategoryKindCollection()
        {
        }

        public LookupAnimalCategoryKindCollection(IEnumerable<LookupAnimalCategoryKind> items)
            : base(items)
        {
        }
    }
}
