using System;

namespace Lanlavik.PV.Common.Economic.Equipment
{
    /// <summary>The price of an equipment for a harvest year (PV.EquipmentPrice), by hour or by surface.</summary>
    public class EquipmentPrice
    {
        public Guid Id { get; set; }

        public Guid EquipmentId { get; set; }

        public Guid HarvestYearId { get; set; }

        public Guid? FarmGroupId { get; set; }

        public Guid EconomicItemId { get; set; }

        public decimal? Price { get; set; }

        /// <summary>The price is by hour; otherwise by surface.</summary>
        public bool IsHourUnit { get; set; }

        public string EquipmentName { get; set; }

        public string EquipmentKindName { get; set; }

        public string FarmGroupName { get; set; }

        public decimal? PurchaseDepreciation { get; set; }

        public decimal? MaintenanceDepreciation { get; set; }

        public decimal? MaintenanceCost { get; set; }

        public decimal? WorkedSurface { get; set; }

        public decimal? Duration { get; set; }
    }
}
