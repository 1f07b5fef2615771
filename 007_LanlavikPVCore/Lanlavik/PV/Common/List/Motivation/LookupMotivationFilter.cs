/*
 * A Guid-keyed motivation filter whose ApplyRights flag defaults to false when it is not set.
 */
using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.List.Motivation
{
    public class LookupMotivationFilter : Lanlavik.PV.Common.Lookup.LookupFilterBase<Guid>
    {
        public bool ApplyRights { get; set; }


    }
}
