using System;

namespace Lanlavik.PV.Common.Third.Farm
{
    /// <summary>Description of a farm: the purchase farm it is linked to, and since when.</summary>
    public class FarmDescription
    {
        /// <summary>Set when the farm is managed (created by the farm itself).</summary>
        public Guid? PurchaseFarmId { get; set; }

        /// <summary>Last change of the purchase farm link; set for managed and purchase farms.</summary>
        public DateTime? PurchaseFarmIdLastChange { get; set; }
    }
}
