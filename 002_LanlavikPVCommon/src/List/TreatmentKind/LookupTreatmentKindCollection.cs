/*
 * A list of LookupTreatmentKind items that can start empty or as a copy of another sequence; a
 * null sequence throws.
 */
using System.Collections.Generic;

namespace Lanlavik.PV.Common.List.TreatmentKind
{
    public class LookupTreatmentKindCollection : List<LookupTreatmentKind>
    {
        public LookupTreatmentKindCollection()
        {
        }

        public LookupTreatmentKindCollection(IEnumerable<LookupTreatmentKind> items)
            : base(items)
        {
        }
    }
}
