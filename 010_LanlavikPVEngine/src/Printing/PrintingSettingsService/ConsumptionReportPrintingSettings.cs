using System;
using Lanlavik.PV.Common.Settings;

namespace Lanlavik.PV.Engine.Printing.PrintingSettingsService
{
    /// <summary>
    /// Printing settings of the consumption report: costs shown, planned and realized actions taken (0/1), and the period.
    /// </summary>
    public class ConsumptionReportPrintingSettings : PrintingSettingsBase
    {
        public short DisplayCost { get; set; }

        public DateTime? EndingDate { get; set; }

        public short IsPlannedAction { get; set; }

        public short IsRealizedAction { get; set; }

        public int PeriodKindId { get; set; }

        public DateTime? StartingDate { get; set; }

        public EconomicUserSettings EconomicUserSettings { get; set; }
    }
}
