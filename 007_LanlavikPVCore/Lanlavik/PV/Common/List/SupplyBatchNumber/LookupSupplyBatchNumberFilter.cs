using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.List.SupplyBatchNumber
{
    public class LookupSupplyBatchNumberFilter : Lanlavik.PV.Common.Lookup.LookupFilterBase<Guid>
    {
        public Guid SupplyId { get; set; }

        public Guid FarmGroupId { get; set; }

        /// <summary>The number of items loaded is limited by the threshold.</summary>
        public bool RespectThreshold { get; set; }
    }
}
