namespace Lanlavik.PV.Common.Settings
{
    /// <summary>Economic settings used by the printings (table PV.PrintingEconomicUserSettings): the kind of supply cost and of harvest price.</summary>
    public class PrintingEconomicUserSettings : SettingsBase
    {
        public int SupplyCostKindId { get; set; }

        public short? HarvestPriceKindId { get; set; }

        /// <summary>The third the settings belong to; Guid.Empty for the domain-level row.</summary>
        public System.Guid ThirdId { get; set; }
    }
}
