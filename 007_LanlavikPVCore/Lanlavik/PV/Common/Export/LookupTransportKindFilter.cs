/*
 * An int-keyed lookup filter for transport kinds that adds nothing to LookupFilterBase.
 */
using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Export
{
    public class LookupTransportKindFilter : Lanlavik.PV.Common.Lookup.LookupFilterBase<int>
    {
    }
}
