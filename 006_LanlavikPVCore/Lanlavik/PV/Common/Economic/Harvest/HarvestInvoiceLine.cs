using System;

namespace Lanlavik.PV.Common.Economic.Harvest
{
    /// <summary>A line of a harvest invoice.</summary>
    public class HarvestInvoiceLine
    {
        public Guid Id { get; set; }

        public int Order { get; set; }

        public decimal? Price { get; set; }

        /// <summary>The harvest movement the line comes from; null for a line entered by hand.</summary>
        public Guid HarvestMovementId { get; set; }

        /// <summary>Where the harvest of the line goes when it is kept as a supply; null when it is sold.</summary>
        public HarvestInvoiceLineDestination Destination { get; set; }

        /// <summary>The characteristics of the line's harvest movement, with their values.</summary>
        public System.Collections.Generic.List<Lanlavik.PV.Common.Harvest.Characteristic.MovementCharacteristic> Characteristics { get; set; }

        public decimal? Quantity { get; set; }

        /// <summary>True when the other line has the same movement, order, destination, quantity and price (the characteristics
        /// are compared apart).</summary>
        public bool IsEqual(HarvestInvoiceLine other)
        {
            return other != null && HarvestMovementId == other.HarvestMovementId && Order == other.Order && Destination == other.Destination
                && Quantity == other.Quantity && Price == other.Price;
        }

        /// <summary>Conversion factor of the line's unit to the reference unit.</summary>
        public decimal Conversion { get; set; }
    }
}
