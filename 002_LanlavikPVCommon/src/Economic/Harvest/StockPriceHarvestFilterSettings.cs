using System;
using System.Collections.Generic;
using Lanlavik.PV.Common.Settings;

namespace Lanlavik.PV.Common.Economic.Harvest
{
    /// <summary>What the user filters the harvest stocks on (kept with the user's settings).</summary>
    public class StockPriceHarvestFilterSettings : SettingsBase
    {
        public List<Guid> HarvestIds { get; set; }

        public List<int> BotanicalSpeciesIds { get; set; }

        /// <summary>Only the harvests with a stock movement in the harvest year.</summary>
        public bool IsOnlyHarvestUsed { get; set; }
    }
}
