using System;
using System.Collections.Generic;
using Lanlavik.PV.Common.Settings;

namespace Lanlavik.PV.Common.Economic.Supply
{
    /// <summary>What the user filters the supply stocks on.</summary>
    public class StockPriceSupplyFilterSettings : SettingsBase
    {
        public Guid ThirdId { get; set; }

        /// <summary>Only the supplies used are shown.</summary>
        public bool IsOnlySupplyUsed { get; set; }

        /// <summary>The supply kinds shown (PV.StockSupplySettings_SupplyKind).</summary>
        public List<int> SupplyKinds { get; set; } = new List<int>();
    }
}
