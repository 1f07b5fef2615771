using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Third.FarmLabor
{
    /// <summary>Filter of the farm labors.</summary>
    public class FarmLaborFilter : Lanlavik.PV.Common.BusinessFilter.FilterBase
    {
        /// <summary>The parts of the farm labors loaded.</summary>
        public FarmLaborInfoLevels FarmLaborInfoLevels { get; set; }
    }
}
