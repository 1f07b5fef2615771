using System;

namespace Lanlavik.PV.Common.Fertilizing.FertilizerDelivery
{
    /// <summary>A delivery note of a fertilizer from a producer to a receiver, for a farm group and harvest year.</summary>
    public class FertilizerDeliveryNote
    {
        public Guid Id { get; set; }

        public string Code { get; set; }

        public string Comment { get; set; }

        public DateTime? DeliveryDate { get; set; }

        public Guid? FarmGroupId { get; set; }

        public Guid HarvestYearId { get; set; }

        public Guid? FertilizerId { get; set; }

        public Guid? ProducerId { get; set; }

        public Guid? ReceiverId { get; set; }

        public FertilizerDeliveryNoteSpreadingCollection SpreadingCollection { get; set; }

        public int? DomainId { get; set; }

        /// <summary>The quantity delivered, in the fertilizer's unit.</summary>
        public decimal? Quantity { get; set; }
    }
}
