using System;

namespace Lanlavik.PV.Common.Supply.Fertilizer
{
    /// <summary>What a fertilizer has besides the supply description (PV.Fertilizer): its farm group, kinds and referential links.</summary>
    public class FertilizerDescription
    {
        /// <summary>1 when the fertilizer is used by an action.</summary>
        public short Used { get; set; }

        public Guid? FarmGroupId { get; set; }

        public int? NitrogenFertilizerKindId { get; set; }

        public Guid? FertiFertilizerId { get; set; }

        public short? FertilizerTypeId { get; set; }

        /// <summary>The fertilizer is standardized or approved.</summary>
        public bool IsStandardizedOrApproved { get; set; }
    }
}
