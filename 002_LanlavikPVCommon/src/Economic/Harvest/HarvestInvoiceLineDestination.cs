using System;

namespace Lanlavik.PV.Common.Economic.Harvest
{
    /// <summary>Where the harvest of an invoice line goes when it is kept as a supply of a farm (PV.HarvestInvoiceLineDestination).</summary>
    public class HarvestInvoiceLineDestination
    {
        public Guid SupplyId { get; set; }

        public Guid FarmId { get; set; }

        public Guid UnitId { get; set; }

        public decimal? Quantity { get; set; }
    }
}
