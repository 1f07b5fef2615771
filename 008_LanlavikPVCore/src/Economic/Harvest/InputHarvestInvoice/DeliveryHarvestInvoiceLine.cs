/*
 * Plain data record for one invoice line billed against a harvest movement, holding its quantity,
 * unit price and characteristics, and edited through DeliveryHarvestInvoiceLineView.
 */
using System;
using System.Collections.Generic;
using Lanlavik.PV.Common.Harvest.Characteristic;

namespace Lanlavik.PV.Core.Economic.Harvest.InputHarvestInvoice
{
    public class DeliveryHarvestInvoiceLine
    {
        public Guid Id { get; set; }

        public Guid HarvestMovementId { get; set; }

        public decimal Quantity { get; set; }

        public decimal UnitPrice { get; set; }

        public List<MovementCharacteristic> Characteristics { get; set; }
    }
}
