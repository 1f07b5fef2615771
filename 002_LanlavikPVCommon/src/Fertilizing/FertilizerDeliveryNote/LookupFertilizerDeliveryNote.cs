using System;

namespace Lanlavik.PV.Common.Fertilizing.FertilizerDeliveryNote
{
    /// <summary>A fertilizer delivery note as a lookup list shows it: its producer, receiver and fertilizer by name.</summary>
    public class LookupFertilizerDeliveryNote
    {
        public Guid Id { get; set; }

        public string Code { get; set; }

        public DateTime? DeliveryDate { get; set; }

        public Guid FarmGroupId { get; set; }

        public string ProducerName { get; set; }

        public string ReceiverName { get; set; }

        public string FertilizerName { get; set; }

        public string Unit { get; set; }

        public decimal Quantity { get; set; }
    }
}
