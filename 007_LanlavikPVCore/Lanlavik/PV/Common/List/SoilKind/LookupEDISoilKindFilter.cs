/*
 * An int-keyed lookup filter for EDI soil kinds that adds nothing to its base.
 */
using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.List.SoilKind
{
    public class LookupEDISoilKindFilter : Lanlavik.PV.Common.Lookup.LookupFilterBase<int>
    {
    }
}
