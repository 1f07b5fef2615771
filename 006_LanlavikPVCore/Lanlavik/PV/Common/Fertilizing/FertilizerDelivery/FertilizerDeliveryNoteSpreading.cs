using System;

namespace Lanlavik.PV.Common.Fertilizing.FertilizerDelivery
{
    /// <summary>A spreading of the fertilizer a delivery note delivers.</summary>
    public class FertilizerDeliveryNoteSpreading
    {
        public Guid Id { get; set; }

        public Guid FertilizerDeliveryNoteId { get; set; }
    }
}
