/*
 * Plain data record for a stock movement line on a harvest invoice, keyed by its Key-marked Id and
 * carrying plot, quantity, unit price, characteristics and a MovementStockDestination.
 */
using Lanlavik.Data;
using Lanlavik.PV.Common.Harvest.Characteristic;
using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Core.Economic.Harvest.InputHarvestInvoice
{
    public class MovementStock
    {
        [Key]
        public Guid Id { get; set; }

        public Guid MovementId { get; set; }

        public string PlotName { get; set; }

        public decimal Quantity { get; set; }

        public decimal UnitPrice { get; set; }

        public List<MovementCharacteristic> Characteristics { get; set; }

        public MovementStockDestination Destination { get; set; }
    }
}
