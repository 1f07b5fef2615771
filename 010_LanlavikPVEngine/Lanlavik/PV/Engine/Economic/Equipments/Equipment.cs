using System;

namespace Lanlavik.PV.Engine.Economic.Equipments
{
    /// <summary>
    /// An equipment for one harvest year as the economic engine reads it: its farm group, the price the user
    /// recorded (per hour or per surface) and the share of its purchase depreciated that year.
    /// </summary>
    public class Equipment
    {
        public Guid EquipmentId { get; set; }

        public Guid FarmGroupId { get; set; }

        public Guid HarvestYearId { get; set; }

        /// <summary>The price recorded for the year (PV.EquipmentPrice.Price); zero when none is.</summary>
        public decimal UserPrice { get; set; }

        /// <summary>The price is by hour; otherwise by surface.</summary>
        public bool IsHourUnit { get; set; }

        /// <summary>The purchase amount spread over its depreciation years, for this year; zero outside them.</summary>
        public decimal PurchaseDepreciation { get; set; }
    }
}
