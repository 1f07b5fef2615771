/*
 * A plain list of claim lookup entries that adds no members of its own.
 */
using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.List.Claim
{
    public class LookupClaimCollection : List<LookupClaim>
    {
    }
}
