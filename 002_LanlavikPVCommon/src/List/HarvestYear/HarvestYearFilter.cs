using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.List.HarvestYear
{
    /// <summary>Filter of the harvest years.</summary>
    public class HarvestYearFilter : Lanlavik.PV.Common.BusinessFilter.FilterBase
    {
    }
}
