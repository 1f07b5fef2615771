using System;

namespace Lanlavik.PV.Engine.Printing.PrintingSettingsService
{
    /// <summary>
    /// Printing settings of the farm labour report: plots shown, a page break per worker (0/1) and the period.
    /// </summary>
    public class FarmLaborReportPrintingSettings : PrintingSettingsBase
    {
        public bool DisplayPlots { get; set; }

        public DateTime? EndingDate { get; set; }

        public short PageBreak { get; set; }

        public int PeriodKindId { get; set; }

        public DateTime? StartingDate { get; set; }
    }
}
