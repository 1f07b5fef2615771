using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Economic.Harvest
{
    /// <summary>What the user filters the harvest stocks on.</summary>
    public class StockPriceHarvestFilterSettings
    {
        public List<Guid> HarvestIds { get; set; }

        public List<int> BotanicalSpeciesIds { get; set; }

        /// <summary>Only the harvests with a stock movement in the harvest year.</summary>
        public bool IsOnlyHarvestUsed { get; set; }
    }
}
