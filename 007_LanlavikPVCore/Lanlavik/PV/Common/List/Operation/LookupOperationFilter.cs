using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.List.Operation
{
    public class LookupOperationFilter : Lanlavik.PV.Common.Lookup.LookupFilterBase<Guid>
    {
        public bool ApplyRights { get; set; }

        public object OperationInfoLevels { get; set; }

        public int? SupportKindId { get; set; }

        public object UsedActionOnly { get; set; }

        public Guid HarvestYearId { get; set; }

        public List<Guid> FarmGroupIds { get; set; }

        public object OperationKinds { get; set; }

        public bool IsOperationKindsFilterMode { get; set; }

        public Guid? FarmGroupId { get; set; }

        public bool RespectThreshold { get; set; }

        public object SupplyCategories { get; set; }

        public object ThirdKinds { get; set; }
    }
}
