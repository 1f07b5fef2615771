/*
 * External third filter extended with a ThirdKinds value and a non-nullable farm group Guid.
 */
using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Third
{
    public class LookupServiceProviderFilter : Lanlavik.PV.Common.Third.ExternalThird.LookupExternalThirdFilter
    {
        public ThirdKinds ThirdKinds { get; set; }

        public Guid FarmGroupId { get; set; }
    }
}
