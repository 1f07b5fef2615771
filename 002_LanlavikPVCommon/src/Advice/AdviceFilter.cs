using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Advice
{
    /// <summary>Filter of the advices.</summary>
    public class AdviceFilter : Lanlavik.PV.Common.BusinessFilter.FilterBase
    {
        public AdviceInfoLevel AdviceInfoLevel { get; set; }

        public AdviceKind AdviceKind { get; set; }

        public AdviceCloseStates AdviceCloseState { get; set; }

        public List<Guid> CompanyLaborIds { get; set; }
    }
}
