using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Wanaka
{
    /// <summary>Filter of the Wanaka orders: the farms and harvest year of the default filter settings, and optionally some offers or plots.</summary>
    public class WanakaOrderFilter : Lanlavik.PV.Common.BusinessFilter.FilterBase
    {
        public List<Guid> OfferIds { get; set; }

        public List<Guid> PlotIds { get; set; }
    }
}
