using System;

namespace Lanlavik.PV.Engine.Printing.PrintingSettingsService
{
    /// <summary>
    /// Printing settings of the ongoing work report: the operation and the period.
    /// </summary>
    public class OngoingWorkPrintingSettings : PrintingSettingsBase
    {
        public DateTime? EndingDate { get; set; }

        public Guid? OperationId { get; set; }

        public int PeriodKindId { get; set; }

        public DateTime? StartingDate { get; set; }
    }
}
