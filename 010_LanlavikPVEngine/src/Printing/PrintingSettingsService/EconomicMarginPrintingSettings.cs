using Lanlavik.PV.Common.Economic;

namespace Lanlavik.PV.Engine.Printing.PrintingSettingsService
{
    /// <summary>
    /// Printing settings of the economic margin: the amount shown and the decimals of the amounts.
    /// </summary>
    public class EconomicMarginPrintingSettings : PrintingSettingsBase
    {
        public int AmountKindId { get; set; }

        public DecimalFormatEconomicPrinting DecimalFormatId { get; set; }
    }
}
