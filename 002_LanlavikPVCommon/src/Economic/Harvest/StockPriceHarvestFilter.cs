/*
 * Selects harvest stocks and prices through a settings object and an optional list of harvest ids,
 * on top of the FilterBase criteria.
 */
using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Economic.Harvest
{
    /// <summary>Filter of the harvest stocks and prices.</summary>
    public class StockPriceHarvestFilter : Lanlavik.PV.Common.BusinessFilter.FilterBase
    {
        public StockPriceHarvestFilterSettings StockPriceHarvestFilterSettings { get; set; }

        public List<Guid> HarvestIds { get; set; }
    }
}
