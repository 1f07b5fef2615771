using Lanlavik.PV.Common.Economic;
using Lanlavik.PV.Common.Settings;

namespace Lanlavik.PV.Engine.Printing.PrintingSettingsService
{
    /// <summary>
    /// Printing settings of the action document: the amount shown, whether costs are shown and the decimals of the amounts.
    /// </summary>
    public class ActionPrintingSettings : PrintingSettingsBase
    {
        public int AmountKindId { get; set; }

        public DecimalFormatEconomicPrinting DecimalFormatId { get; set; }

        public short DisplayCost { get; set; }

        public EconomicUserSettings EconomicUserSettings { get; set; }
    }
}
