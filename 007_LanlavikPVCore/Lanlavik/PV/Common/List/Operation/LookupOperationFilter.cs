using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.List.Operation
{
    public class LookupOperationFilter : Lanlavik.PV.Common.Lookup.LookupFilterBase<Guid>
    {
        public bool ApplyRights { get; set; }

        public OperationInfoLevels OperationInfoLevels { get; set; }

        public int? SupportKindId { get; set; }

        public bool UsedActionOnly { get; set; }

        public Guid HarvestYearId { get; set; }

        public List<Guid> FarmGroupIds { get; set; }

        /// <summary>The kinds of operation shown (none: every kind).</summary>
        public Lanlavik.PV.Common.List.Operation.OperationKinds OperationKinds { get; set; }

        /// <summary>The operation kinds are chosen in the lookup's filter.</summary>
        public bool IsOperationKindsFilterMode { get; set; }

        /// <summary>The number of items loaded is limited by the threshold.</summary>
        public bool RespectThreshold { get; set; }


    }
}
