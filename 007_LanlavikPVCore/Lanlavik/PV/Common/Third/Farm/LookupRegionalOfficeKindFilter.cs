/*
 * Int-keyed lookup filter that adds nothing to LookupFilterBase.
 */
using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Third.Farm
{
    public class LookupRegionalOfficeKindFilter : Lanlavik.PV.Common.Lookup.LookupFilterBase<int>
    {
    }
}
