using System;

namespace Lanlavik.PV.Engine.Printing.PrintingSettingsService
{
    /// <summary>
    /// Printing settings of the technical itinerary: planned and realized actions taken (0/1) and the period.
    /// </summary>
    public class TechnicalItineraryPrintingSettings : PrintingSettingsBase
    {
        public DateTime? EndingDate { get; set; }

        public short IsPlannedAction { get; set; }

        public short IsRealizedAction { get; set; }

        public int PeriodKindId { get; set; }

        public DateTime? StartingDate { get; set; }
    }
}
