using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Right
{
    /// <summary>Filter of a load of technical rights.</summary>
    public class TechnicalRightFilter : Lanlavik.PV.Common.BusinessFilter.FilterBase
    {
    }
}
