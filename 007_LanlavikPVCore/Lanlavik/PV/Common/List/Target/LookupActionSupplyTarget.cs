using System;
using Lanlavik.Data;

namespace Lanlavik.PV.Common.List.Target
{
    /// <summary>A target a supply may be used against in an action: a phyto use of a crop and target (or all crops, all
    /// targets) with its treatment kind and approved dose. Its key (ActionSupplyTargetId) is made of the [Key] values.</summary>
    public class LookupActionSupplyTarget
    {
        public EntityKey ActionSupplyTargetId { get; set; }

        [Key]
        public Guid PhytoId { get; set; }

        [Key]
        public Guid CropId { get; set; }

        [Key]
        public Guid TargetId { get; set; }

        [Key]
        public Guid TreatmentKindId { get; set; }

        [Key]
        public bool IsAllCrops { get; set; }

        [Key]
        public bool IsAllTargets { get; set; }

        public int TargetKindId { get; set; }

        public string TargetKindName { get; set; }

        public string TargetName { get; set; }

        public short IsVisible { get; set; }

        public Guid? PhytoUseId { get; set; }

        public string TreatmentKindName { get; set; }

        public Guid? NumeratorUnitId { get; set; }

        public Guid? DenominatorUnitId { get; set; }

        public DateTime? WithdrawalDate { get; set; }

        public decimal? ApprovedDosis { get; set; }
    }
}
