using Lanlavik.IC.Core.Geometries;
using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.List.HarvestYear
{
    public class LookupHarvestYearFilter : Lanlavik.PV.Common.Lookup.LookupFilterBase<Guid>
    {
    }
}
