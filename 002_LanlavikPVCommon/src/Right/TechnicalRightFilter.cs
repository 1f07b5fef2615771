using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Right
{
    /// <summary>Filter of a load of technical rights.</summary>
    public class TechnicalRightFilter
    {
        public Lanlavik.PV.Common.BusinessFilter.FilterInfoLevels FilterInfoLevels { get; set; }

        public bool RespectThreshold { get; set; }
    }
}
