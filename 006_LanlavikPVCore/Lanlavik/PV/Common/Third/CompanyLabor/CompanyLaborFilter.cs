using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Third.CompanyLabor
{
    /// <summary>Filter of the company labors.</summary>
    public class CompanyLaborFilter : Lanlavik.PV.Common.BusinessFilter.FilterBase
    {
        public Guid? CompanyLaborId { get; set; }

        /// <summary>The parts of the company labors loaded.</summary>
        public CompanyLaborInfoLevels CompanyLaborInfoLevels { get; set; }
    }
}
