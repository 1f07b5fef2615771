using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Printing.Report
{
    /// <summary>The ids of the report layouts a streamed call acts on.</summary>
    public class ReportIdsParametersBases
    {
        public List<Guid> Ids { get; set; }
    }
}
