using System;

namespace Lanlavik.PV.Engine.Printing.PrintingSettingsService
{
    /// <summary>
    /// Printing settings of the equipment report: a page break per equipment (0/1) and the period.
    /// </summary>
    public class EquipmentReportPrintingSettings : PrintingSettingsBase
    {
        public DateTime? EndingDate { get; set; }

        public short PageBreak { get; set; }

        public int PeriodKindId { get; set; }

        public DateTime? StartingDate { get; set; }
    }
}
