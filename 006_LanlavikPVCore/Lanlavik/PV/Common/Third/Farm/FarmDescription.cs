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
    

        public Guid? CompanyId { get; set; }

        public Guid? FarmGroupId { get; set; }

        public string FarmGroupName { get; set; }

        /// <summary>Customer id of the farm group (the mobile-only customer ids for the organism's clients).</summary>
        public string FarmGroupCustomerId { get; set; }

        public Guid SupportId { get; set; }

        /// <summary>1 when the farm has the paper option of the advice tool.</summary>
        public short IsOADPaperOption { get; set; }

        /// <summary>How many synchronisation baskets hold the farm.</summary>
        public int SyncBasketCount { get; set; }

        /// <summary>PAC (CAP) identification of the farm.</summary>
        public string PACIdentification { get; set; }
    }
}
