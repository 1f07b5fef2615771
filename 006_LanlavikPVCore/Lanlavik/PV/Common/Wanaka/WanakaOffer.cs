using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Wanaka
{
    /// <summary>A Wanaka offer (PV.WanakaOffer): a national offer, or a domain's copy of one, and the botanical species it covers.</summary>
    public class WanakaOffer
    {
        public Guid Id { get; set; }

        /// <summary>The national offer a domain's offer copies; null for a national offer.</summary>
        public Guid? NationalOfferId { get; set; }

        public string Name { get; set; }

        public string Code { get; set; }

        public bool? IsVisible { get; set; }

        public bool? NeedStageGrowthInfo { get; set; }

        public bool? NeedRiskOfLodgingInfo { get; set; }

        public int? NumberOfDeliveries { get; set; }

        public bool? NeedOrganicIntakeFertilizingInfo { get; set; }

        public List<int> BotanicalSpeciesIds { get; set; }
    }
}
