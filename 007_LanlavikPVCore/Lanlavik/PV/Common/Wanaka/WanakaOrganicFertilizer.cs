using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Wanaka
{
    /// <summary>An organic fertilizer a Wanaka order can name (PV_System.WanakaOrganicFertilizer), and the offers it belongs to.</summary>
    public class WanakaOrganicFertilizer
    {
        public int Id { get; set; }

        public string Name { get; set; }

        /// <summary>The Wanaka offers the fertilizer can be ordered with.</summary>
        public List<Guid> WanakaOfferIds { get; set; }
    }
}
