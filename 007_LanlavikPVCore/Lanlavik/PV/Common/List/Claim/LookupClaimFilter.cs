/*
 * A Guid-keyed lookup filter for claims that adds nothing to its base.
 */
using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.List.Claim
{
    public class LookupClaimFilter : Lanlavik.PV.Common.Lookup.LookupFilterBase<Guid>
    {
    }
}
