/*
 * Has the same members as LookupServiceProviderFilter: a ThirdKinds value and a farm group Guid
 * over LookupExternalThirdFilter.
 */
using System;
using System.Collections.Generic;
using Lanlavik.PV.Common.Third.ExternalThird;

namespace Lanlavik.PV.Common.Third
{
    public class LookupWorkProviderFilter : LookupExternalThirdFilter
    {
        public ThirdKinds ThirdKinds { get; set; }

        public Guid FarmGroupId { get; set; }
    }
}
