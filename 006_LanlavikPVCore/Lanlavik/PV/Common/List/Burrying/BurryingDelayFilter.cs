using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.List.Burrying
{
    /// <summary>Filter of the burying delays.</summary>
    public class BurryingDelayFilter : Lanlavik.PV.Common.BusinessFilter.FilterBase
    {
    }
}
