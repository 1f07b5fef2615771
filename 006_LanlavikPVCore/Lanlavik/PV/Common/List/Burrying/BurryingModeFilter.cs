using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.List.Burrying
{
    /// <summary>Filter of the burying modes.</summary>
    public class BurryingModeFilter : Lanlavik.PV.Common.BusinessFilter.FilterBase
    {
    }
}
