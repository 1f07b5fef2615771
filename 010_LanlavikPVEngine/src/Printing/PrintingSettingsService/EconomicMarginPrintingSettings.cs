using Lanlavik.PV.Common.Economic;
using Lanlavik.PV.Common.Settings;

namespace Lanlavik.PV.Engine.Printing.PrintingSettingsService
{
    /// <summary>
    /// Printing settings of the economic margin: the amount shown and the decimals of the amounts.
    /// </summary>
    public class EconomicMarginPrintingSettings : PrintingSettingsBase
    {
        public int AmountKindId { get; set; }

        public DecimalFormatEconomicPrinting DecimalFormatId { get; set; }

        public EconomicUserSettings EconomicUserSettings { get; set; }
    }
}
