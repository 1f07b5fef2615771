using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Third
{
    public class LookupServiceProviderFilter : Lanlavik.PV.Common.Lookup.LookupFilterBase<Guid>
    {
        public ThirdKinds ThirdKinds { get; set; }

        public Guid FarmGroupId { get; set; }
    }
}
