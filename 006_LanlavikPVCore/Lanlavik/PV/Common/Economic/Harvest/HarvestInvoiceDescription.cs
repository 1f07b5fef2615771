using System;

namespace Lanlavik.PV.Common.Economic.Harvest
{
    /// <summary>Description of a harvest invoice: farm, date and kind.</summary>
    public class HarvestInvoiceDescription
    {
        public Guid FarmId { get; set; }

        public Guid HarvestYearId { get; set; }

        /// <summary>The third the harvest is sold to; null when none.</summary>
        public Guid? ThirdId { get; set; }

        public DateTime Date { get; set; }

        public HarvestInvoiceKind HarvestInvoiceKindId { get; set; }

        public string Code { get; set; }

        public string Note { get; set; }
    }
}
