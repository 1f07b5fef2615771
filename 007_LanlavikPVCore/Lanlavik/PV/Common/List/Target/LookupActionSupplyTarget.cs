using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.List.Target
{
    public class LookupActionSupplyTarget
    {
        public Guid TargetId { get; set; }

        public Guid? TreatmentKindId { get; set; }

        public bool IsAllCrops { get; set; }

        public bool IsAllTargets { get; set; }

        public int TargetKindId { get; set; }

        public string TargetKindName { get; set; }

        public string TargetName { get; set; }

        public short IsVisible { get; set; }

        public Guid? PhytoUseId { get; set; }

        public string TreatmentKindName { get; set; }

        public Guid PhytoId { get; set; }

        public Guid? NumeratorUnitId { get; set; }

        public Guid? DenominatorUnitId { get; set; }

        public DateTime? WithdrawalDate { get; set; }

        public int? ApprovedDosis { get; set; }

        public Guid ActionSupplyTargetId { get; set; }

        public Guid CropId { get; set; }
    }
}
