using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Third.ExternalThird
{
    public class LookupWorkProviderFilter : LookupExternalThirdFilter
    {
        public ThirdKinds ThirdKinds { get; set; }

        public Guid FarmGroupId { get; set; }
    }
}
