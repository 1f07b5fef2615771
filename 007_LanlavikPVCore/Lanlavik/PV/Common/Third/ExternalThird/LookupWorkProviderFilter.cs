using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Third.ExternalThird
{
    public class LookupWorkProviderFilter : Lanlavik.PV.Common.Lookup.LookupFilterBase<Guid>
    {
        public ThirdKinds ThirdKinds { get; set; }

        public Guid FarmGroupId { get; set; }
    }
}
