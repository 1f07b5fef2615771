using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Economic.Harvest
{
    /// <summary>What the user filters the harvest stocks on.</summary>
    public class StockPriceHarvestFilterSettings
    {
        public List<Guid> HarvestIds { get; set; }
    }
}
