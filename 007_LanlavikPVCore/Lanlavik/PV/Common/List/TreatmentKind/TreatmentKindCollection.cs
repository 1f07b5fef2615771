/*
 * A list of treatment kinds with two constructors: one builds an empty list, the other copies a
 * sequence and throws ArgumentNullException when that sequence is null.
 */
using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.List.TreatmentKind
{
    public class TreatmentKindCollection : List<TreatmentKind>
    {
        public TreatmentKindCollection()
        {
        }

        public TreatmentKindCollection(IEnumerable<TreatmentKind> items)
            : base(items)
        {
        }
    }
}
