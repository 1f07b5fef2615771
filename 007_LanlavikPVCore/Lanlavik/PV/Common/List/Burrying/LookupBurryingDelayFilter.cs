/*
 * A Guid-keyed lookup filter for burrying delays that adds nothing to LookupFilterBase.
 */
using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.List.Burrying
{
    public class LookupBurryingDelayFilter : Lanlavik.PV.Common.Lookup.LookupFilterBase<Guid>
    {

    }
}
