/*
 * An int-keyed outlet filter in which a null variety id leaves that criterion unset.
 */
using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.List.Crop
{
    public class LookupVarietyOutletFilter : Lanlavik.PV.Common.Lookup.LookupFilterBase<int>
    {
        public int? FarmstarVarietyId { get; set; }
    }
}
