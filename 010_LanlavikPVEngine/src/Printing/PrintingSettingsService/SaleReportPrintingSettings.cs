using System;

namespace Lanlavik.PV.Engine.Printing.PrintingSettingsService
{
    /// <summary>
    /// Printing settings of the sale report: the period.
    /// </summary>
    public class SaleReportPrintingSettings : PrintingSettingsBase
    {
        public DateTime? EndingDate { get; set; }

        public int PeriodKindId { get; set; }

        public DateTime? StartingDate { get; set; }
    }
}
