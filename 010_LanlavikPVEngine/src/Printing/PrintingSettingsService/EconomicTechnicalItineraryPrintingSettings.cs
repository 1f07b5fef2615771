using System;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Common.Economic;

namespace Lanlavik.PV.Engine.Printing.PrintingSettingsService
{
    /// <summary>
    /// Printing settings of the economic technical itinerary: amount, costs, planned and realized actions taken (0/1), decimals and period.
    /// </summary>
    public class EconomicTechnicalItineraryPrintingSettings : PrintingSettingsBase
    {
        public int AmountKindId { get; set; }

        public DecimalFormatEconomicPrinting DecimalFormatId { get; set; }

        public short DisplayCost { get; set; }

        public DateTime? EndingDate { get; set; }

        public short IsPlannedAction { get; set; }

        public short IsRealizedAction { get; set; }

        public int PeriodKindId { get; set; }

        public DateTime? StartingDate { get; set; }

        public EconomicUserSettings EconomicUserSettings { get; set; }
    }
}
