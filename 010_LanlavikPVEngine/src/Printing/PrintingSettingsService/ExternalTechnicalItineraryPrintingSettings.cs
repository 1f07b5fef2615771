using System;
using Lanlavik.PV.Common.Settings;

namespace Lanlavik.PV.Engine.Printing.PrintingSettingsService
{
    /// <summary>
    /// Printing settings of the external technical itinerary: costs shown, planned and realized actions taken, and the period.
    /// </summary>
    public class ExternalTechnicalItineraryPrintingSettings : PrintingSettingsBase
    {
        public DateTime? EndingDate { get; set; }

        public bool IsCostDisplayed { get; set; }

        public bool IsPlannedAction { get; set; }

        public bool IsRealizedAction { get; set; }

        public int PeriodKindId { get; set; }

        public DateTime? StartingDate { get; set; }

        public PrintingEconomicUserSettings PrintingEconomicUserSettings { get; set; }
    }
}
