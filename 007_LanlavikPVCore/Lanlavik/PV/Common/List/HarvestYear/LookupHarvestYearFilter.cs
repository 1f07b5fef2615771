using Lanlavik.IC.Core.Geometries;
using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.List.HarvestYear
{
    public class LookupHarvestYearFilter : Lanlavik.PV.Common.Lookup.LookupFilterBase<Guid>
    {
        /// <summary>Whether the client shows the visible harvest years alone (the service loads them all).</summary>
        public bool GetOnlyVisible { get; set; }
    }
}
