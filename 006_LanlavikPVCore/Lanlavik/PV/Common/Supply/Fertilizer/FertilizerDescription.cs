using System;

namespace Lanlavik.PV.Common.Supply.Fertilizer
{
    /// <summary>What a fertilizer adds to a supply: whether it is used, and the farm group it belongs to.</summary>
    public class FertilizerDescription
    {
        /// <summary>1 when the fertilizer is used by an action.</summary>
        public short Used { get; set; }

        public Guid? FarmGroupId { get; set; }
    }
}
