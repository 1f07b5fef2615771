/*
 * A list of soil kind aspects with two constructors: one builds an empty list, the other copies a
 * sequence and throws ArgumentNullException when that sequence is null.
 */
using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.List.SoilKind
{
    public class SoilKindAspectCollection : List<SoilKindAspect>
    {
        public SoilKindAspectCollection()
        {
        }

        public SoilKindAspectCollection(IEnumerable<SoilKindAspect> items)
            : base(items)
        {
        }
    }
}
