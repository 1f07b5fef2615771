/*
 * A list of unit visibilities with two constructors: one builds an empty list, the other copies a
 * sequence and throws ArgumentNullException when that sequence is null.
 */
using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.List.Unit
{
    public class UnitVisibilityCollection : List<UnitVisibility>
    {
        public UnitVisibilityCollection()
        {
        }

        public UnitVisibilityCollection(IEnumerable<UnitVisibility> items)
            : base(items)
        {
        }
    }
}
