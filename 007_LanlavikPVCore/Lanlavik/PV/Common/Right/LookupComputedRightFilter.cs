using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Right
{
    public class LookupComputedRightFilter : Lanlavik.PV.Common.Lookup.LookupFilterBase<int>
    {
    }
}
