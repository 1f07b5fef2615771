using System;

namespace Lanlavik.PV.Engine.Printing.PrintingSettingsService
{
    /// <summary>
    /// Printing settings of the nitrogen flux declaration: the period.
    /// </summary>
    public class NFluxDeclarationPrintingSettings : PrintingSettingsBase
    {
        public DateTime? EndingDate { get; set; }

        public int PeriodKindId { get; set; }

        public DateTime? StartingDate { get; set; }
    }
}
