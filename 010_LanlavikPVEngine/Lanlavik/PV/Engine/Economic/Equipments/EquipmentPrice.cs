using System;

namespace Lanlavik.PV.Engine.Economic.Equipments
{
    /// <summary>
    /// The price of an equipment for a harvest year as the margin and the prints take it (PV.EquipmentPriceTableType):
    /// the cost per hour or per surface unit worked, and the depreciations of the year.
    /// </summary>
    public class EquipmentPrice
    {
        public Guid EquipmentId { get; set; }

        public Guid HarvestYearId { get; set; }

        /// <summary>Cost per hour (IsHourUnit) or per surface unit worked: the recorded price plus the year's maintenance cost over the year's use.</summary>
        public decimal Price { get; set; }

        public bool IsHourUnit { get; set; }

        /// <summary>The part of maintenances depreciated over several years that falls on this year.</summary>
        public decimal MaintenanceDepreciation { get; set; }

        /// <summary>The part of the purchase depreciated this year.</summary>
        public decimal PurchaseDepreciation { get; set; }
    }
}
