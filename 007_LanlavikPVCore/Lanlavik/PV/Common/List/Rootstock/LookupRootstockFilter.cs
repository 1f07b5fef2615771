/*
 * A Guid-keyed lookup filter for rootstocks that adds nothing to its base.
 */
using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.List.Rootstock
{
    public class LookupRootstockFilter : Lanlavik.PV.Common.Lookup.LookupFilterBase<Guid>
    {

    }
}
