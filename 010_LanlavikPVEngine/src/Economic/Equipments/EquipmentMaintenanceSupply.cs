using System;

namespace Lanlavik.PV.Engine.Economic.Equipments
{
    /// <summary>
    /// A supply used by an equipment maintenance, with its quantity.
    /// </summary>
    public class EquipmentMaintenanceSupply
    {
        public Guid SupplyId { get; set; }
        public decimal? Quantity { get; set; }
    }
}
