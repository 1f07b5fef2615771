/*
 * Plain data record for a stock movement's destination: farm, quantity, and optional supply and
 * unit ids.
 */
using System;

namespace Lanlavik.PV.Core.Economic.Harvest.InputHarvestInvoice
{
    public class MovementStockDestination
    {
        public Guid? SupplyId { get; set; }

        public decimal Quantity { get; set; }

        public Guid? UnitId { get; set; }

        public Guid FarmId { get; set; }
    }
}
