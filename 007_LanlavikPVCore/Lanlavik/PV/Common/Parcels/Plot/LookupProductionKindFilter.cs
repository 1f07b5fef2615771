/*
 * Int-keyed lookup filter that adds nothing to LookupFilterBase.
 */
using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Parcels.Plot
{
    public class LookupProductionKindFilter : Lanlavik.PV.Common.Lookup.LookupFilterBase<int>
    {
    }
}
