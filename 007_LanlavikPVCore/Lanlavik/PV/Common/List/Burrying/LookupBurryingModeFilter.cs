/*
 * A Guid-keyed lookup filter for burrying modes that adds nothing to LookupFilterBase.
 */
using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.List.Burrying
{
    public class LookupBurryingModeFilter : Lanlavik.PV.Common.Lookup.LookupFilterBase<Guid>
    {

    }
}
