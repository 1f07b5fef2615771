using System;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Common.Economic;

namespace Lanlavik.PV.Engine.Printing.PrintingSettingsService
{
    /// <summary>
    /// Printing settings of the comparison of operations: the amount shown, the decimals and the period.
    /// </summary>
    public class ComparisonOperationsPrintingSettings : PrintingSettingsBase
    {
        public int AmountKindId { get; set; }

        public DecimalFormatEconomicPrinting DecimalFormatId { get; set; }

        public DateTime? EndingDate { get; set; }

        public int PeriodKindId { get; set; }

        public DateTime? StartingDate { get; set; }

        public EconomicUserSettings EconomicUserSettings { get; set; }
    }
}
