using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.List.Target
{
    public class LookupTargetFilter : Lanlavik.PV.Common.Lookup.LookupFilterBase<Guid>
    {
    }
}
