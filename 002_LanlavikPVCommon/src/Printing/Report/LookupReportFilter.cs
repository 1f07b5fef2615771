using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Printing.Report
{
    /// <summary>Filter of the reports of a lookup list: the reports already used elsewhere (affected) are not offered.</summary>
    public class LookupReportFilter : Lanlavik.PV.Common.Lookup.LookupFilterBase<Guid>
    {
        /// <summary>Ids of the reports already used, which the lookup leaves out.</summary>
        public List<Guid> AffectedIds { get; set; }
    }
}
