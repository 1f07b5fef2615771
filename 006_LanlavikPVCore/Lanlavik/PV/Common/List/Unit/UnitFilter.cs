using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.List.Unit
{
    /// <summary>Filter of the units.</summary>
    public class UnitFilter : Lanlavik.PV.Common.BusinessFilter.FilterBase
    {

        /// <summary>Which units are loaded.</summary>
        public UnitsInfoLevels UnitInfoLevel { get; set; }
    }
}
