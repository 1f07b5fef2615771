using System;
using System.Collections.Generic;
using Lanlavik.PV.Common.BusinessFilter;

namespace Lanlavik.PV.Common.Printing.Report
{
    /// <summary>Filter of the report layouts: by ids, those of the customer's domain only, and whether the rights apply.</summary>
    public class ReportFilter : FilterBase
    {
        public HashSet<Guid> IdsToLoad { get; set; }

        public bool OnlyLoadFromCustomerDomain { get; set; }

        public bool HaveIdsToLoad => IdsToLoad != null && IdsToLoad.Count > 0;
    }
}
