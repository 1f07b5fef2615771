using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.List.SupplyBatchNumber
{
    /// <summary>A batch number of a supply, for a farm group.</summary>
    public class SupplyBatchNumber : Lanlavik.Data.PhysicalBusinessEntity
    {
        public Guid Id { get; set; }

        public Guid SupplyId { get; set; }

        public Guid FarmGroupId { get; set; }

        public string Code { get; set; }
    }
}
