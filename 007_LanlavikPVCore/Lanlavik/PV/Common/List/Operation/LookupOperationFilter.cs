using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.List.Operation
{
    public class LookupOperationFilter : Lanlavik.PV.Common.Lookup.LookupFilterBase<Guid>
    {
        public bool ApplyRights { get; set; }

        public OperationInfoLevel OperationInfoLevels { get; set; }

        public int? SupportKindId { get; set; }

        public bool UsedActionOnly { get; set; }

        public Guid HarvestYearId { get; set; }

        public List<Guid> FarmGroupIds { get; set; }
    }
}
