namespace Lanlavik.PV.Common.Settings
{
    /// <summary>Economic settings used by the printings (table PV.PrintingEconomicUserSettings): the kind of supply cost and of harvest price.</summary>
    public class PrintingEconomicUserSettings : SettingsBase
    {
        public int? SupplyCostKindId { get; set; }

        public short? HarvestPriceKindId { get; set; }
    }
}
