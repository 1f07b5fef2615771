using System;
using System.Collections.Generic;
using Lanlavik.PV.Common.BusinessFilter;

namespace Lanlavik.PV.Common.Printing.Report
{
    /// <summary>Filter of the report layouts: by ids, those of the customer's domain only, and whether the rights apply.</summary>
    public class ReportFilter : FilterBase
    {
        /// <summary>True when only what the user's rights let him see is loaded (the filter's own flag; FilterBase's is nullable).</summary>
        public new bool ApplyRights { get; set; }

        public List<Guid> IdsToLoad { get; set; }

        public bool OnlyLoadFromCustomerDomain { get; set; }

        public bool HaveIdsToLoad => IdsToLoad != null && IdsToLoad.Count > 0;
    }
}
