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

        public List<Guid> CompanyLaborIds { get; set; } = new List<Guid>();

        public AdviceUpdateStates AdviceUpdateState { get; set; }

        /// <summary>The farms' validated decision tools (Farmstar, Abelio, Airinov) are read.</summary>
        public bool OADValidated { get; set; }

        public BooleanOrEmptyResponse InitializedPreviousAdvice { get; set; }

        public BooleanOrEmptyResponse InitializedCurrentAdvice { get; set; }

        public BooleanOrEmptyResponse FinishedCurrentAdvice { get; set; }

        public BooleanOrEmptyResponse ClosedCurrentAdvice { get; set; }

        /// <summary>Codes of the farms' regions (level 2) the advices are kept for; empty: every region.</summary>
        public List<string> RegionLevel2Codes { get; set; } = new List<string>();
    }
}
