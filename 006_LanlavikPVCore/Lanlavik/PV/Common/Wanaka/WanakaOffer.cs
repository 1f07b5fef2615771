using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Wanaka
{
    /// <summary>A Wanaka offer: the botanical species it covers.</summary>
    public class WanakaOffer
    {
        public Guid Id { get; set; }

        public List<Guid> BotanicalSpeciesIds { get; set; }
    }
}
