using System;

namespace Lanlavik.PV.Common.Third.Farm
{
    /// <summary>A company labourer whose synchronisation basket holds the farm group: when they last synchronised, whether
    /// it succeeded, and whether the group was only in their previous basket.</summary>
    public class SyncBasketDetail
    {
        public string CompanyLaborName { get; set; }

        public string CompanyLaborFirstName { get; set; }

        public DateTime? LastSyncDate { get; set; }

        public bool? IsInOldBasket { get; set; }

        public bool? IsSyncSuccess { get; set; }
    }
}
