using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Equipment
{
    /// <summary>A supply used by an equipment maintenance.</summary>
    public class EquipmentMaintenanceSupply
    {
        public Guid Id { get; set; }

        public Guid SupplyId { get; set; }

        /// <summary>Batch numbers of the supply used.</summary>
        public List<Guid> SupplyBatchNumberIds { get; set; }

        public Guid UnitId { get; set; }

        public decimal? Quantity { get; set; }

        public string Comment { get; set; }

        public short Order { get; set; }
    }
}
