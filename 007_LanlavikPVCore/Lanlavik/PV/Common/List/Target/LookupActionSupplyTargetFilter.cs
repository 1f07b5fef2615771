using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.List.Target
{
    public class LookupActionSupplyTargetFilter : Lanlavik.PV.Common.Lookup.LookupFilterBase<Guid>
    {
        public Guid PhytoId { get; set; }

        public List<Guid> CropIds { get; set; }

        public DateTime? ActionDate { get; set; }

        public bool DisplayUnapprovedTargets { get; set; }

        public bool CanCreateUserDataFromReferential { get; set; }

        public Guid CropId { get; set; }

        public int CurrentTargetKindId { get; set; }

        public object Families { get; set; }

        public object FilterValueMinLength { get; set; }

        public bool IsFilterEnable { get; set; }

        public object LookupActionSupplyTargetQueryKey { get; set; }

        public bool WithAllCrops { get; set; }

        public bool WithAllTargets { get; set; }

        public List<Guid> ThirdIds { get; set; }

        public bool RespectThreshold { get; set; }
    }
}
