/*
 * Carries one spreading of a delivery note's fertilizer as settable data: the note it belongs to,
 * an optional plot, crop, zone kinds and date, and the surface worked and quantity spread.
 */
using System;

namespace Lanlavik.PV.Common.Fertilizing.FertilizerDelivery
{
    /// <summary>A spreading of the fertilizer a delivery note delivers.</summary>
    public class FertilizerDeliveryNoteSpreading
    {
        public Guid Id { get; set; }

        public Guid FertilizerDeliveryNoteId { get; set; }

        public Guid? PlotId { get; set; }

        public string PlotName { get; set; }

        public string IsletName { get; set; }

        public Guid? CropId { get; set; }

        public Guid? SPEKindId { get; set; }

        public Guid? ZNTKindId { get; set; }

        public DateTime? Date { get; set; }

        /// <summary>
        /// Non-nullable decimals, so both read 0 until set.
        /// </summary>
        public decimal WorkedSurface { get; set; }

        public decimal Quantity { get; set; }
    }
}
