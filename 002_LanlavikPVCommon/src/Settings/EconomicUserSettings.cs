using System;

namespace Lanlavik.PV.Common.Settings
{
    /// <summary>Economic settings of a user or a domain (table PV.EconomicUserSettings): the kind of supply cost and of harvest price the computations take.</summary>
    public class EconomicUserSettings : SettingsBase
    {
        /// <summary>The third the settings belong to; Guid.Empty for the domain-level row.</summary>
        public Guid ThirdId { get; set; }

        public int SupplyCostKindId { get; set; }

        public short? HarvestPriceKindId { get; set; }
    }
}
