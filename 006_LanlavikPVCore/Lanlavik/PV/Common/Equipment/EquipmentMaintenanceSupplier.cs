using System;

namespace Lanlavik.PV.Common.Equipment
{
    /// <summary>The supplier doing an equipment maintenance.</summary>
    public class EquipmentMaintenanceSupplier
    {
        public Guid? Id { get; set; }

        public Guid? SupplierId { get; set; }

        public decimal? Cost { get; set; }
    }
}
