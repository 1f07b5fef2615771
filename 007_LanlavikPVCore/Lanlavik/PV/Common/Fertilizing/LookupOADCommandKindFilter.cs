/*
 * An int-keyed lookup filter for OAD command kinds that adds nothing to its base.
 */
using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Fertilizing
{
    public class LookupOADCommandKindFilter : Lanlavik.PV.Common.Lookup.LookupFilterBase<int>
    {
    }
}
