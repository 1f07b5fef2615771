using System;
using Lanlavik.PV.Common.Economic;

namespace Lanlavik.PV.Engine.Printing.PrintingSettingsService
{
    /// <summary>
    /// Printing settings of the soil advances document of a farm: the amount shown, the decimals, the supply cost kind and the economic ending date.
    /// </summary>
    public class SoilAdvancesPrintingSettings : PrintingSettingsBase
    {
        public int AmountKindId { get; set; }

        public DecimalFormatEconomicPrinting DecimalFormatId { get; set; }

        public DateTime EconomicEndingDate { get; set; }

        public Guid FarmId { get; set; }

        public int SupplyCostKindId { get; set; }
    }
}
