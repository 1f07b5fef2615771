using System;

namespace Lanlavik.PV.Engine.Printing.PrintingSettingsService
{
    /// <summary>
    /// Printing settings of the risk exposure report: planned and realized actions taken (0/1) and the dates.
    /// </summary>
    public class RiskExposureReportPrintingSettings : PrintingSettingsBase
    {
        public DateTime? EndingDate { get; set; }

        public short IsPlannedAction { get; set; }

        public short IsRealizedAction { get; set; }

        public DateTime? StartingDate { get; set; }
    }
}
