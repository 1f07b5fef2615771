using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Third.FarmLabor
{
    /// <summary>Filter of the farm labors.</summary>
    public class FarmLaborFilter : Lanlavik.PV.Common.BusinessFilter.FilterBase
    {
        /// <summary>The parts of the farm labors loaded.</summary>
        public FarmLaborInfoLevels FarmLaborInfoLevels { get; set; }

        /// <summary>The farms whose labors are loaded.</summary>
        public List<Guid> FarmIds { get; set; }

        /// <summary>The kind of farm labor loaded.</summary>
        public FarmLaborKinds FarmLaborKinds { get; set; }
    }
}
