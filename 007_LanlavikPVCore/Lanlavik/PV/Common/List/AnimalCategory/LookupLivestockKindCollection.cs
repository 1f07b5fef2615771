/*
 * A list of livestock kinds with two constructors: one builds an empty list, the other copies a
 * given sequence and throws ArgumentNullException when that sequence is null.
 */
using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.List.AnimalCategory
{
    public class LookupLivestockKindCollection : List<LookupLivestockKind>
    {
        public LookupLivestockKindCollection()
        {
        }

        public LookupLivestockKindCollection(IEnumerable<LookupLivestockKind> items)
            : base(items)
        {
        }
    }
}
