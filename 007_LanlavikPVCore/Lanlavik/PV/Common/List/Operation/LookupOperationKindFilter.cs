using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.List.Operation
{
    public class LookupOperationKindFilter : Lanlavik.PV.Common.Lookup.LookupFilterBase<int>
    {
        public object ActivityCodes { get; set; }

        public object SupportKinds { get; set; }
    }
}
