using System;

namespace Lanlavik.PV.Common.Economic.Supply
{
    /// <summary>Description of a supply entry: farm, harvest year, third, date, kind and amount.</summary>
    public class SupplyEntryDescription
    {
        public Guid FarmId { get; set; }

        public Guid HarvestYearId { get; set; }

        public Guid? ThirdId { get; set; }

        public DateTime? EntryDate { get; set; }

        /// <summary>A SupplyEntryKind value.</summary>
        public int SupplyEntryKind { get; set; }

        public decimal? GrossAmount { get; set; }

        public string Description { get; set; }

        public decimal? DiscountAmount { get; set; }

        public string Comment { get; set; }

        public string BellatroComptaCode { get; set; }
    }
}
