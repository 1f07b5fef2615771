using System;
using System.Collections.Generic;
using Lanlavik.PV.Common.Third.Farm;

namespace Lanlavik.PV.Common.Mobility
{
    /// <summary>What the organism mobility wizard edits: every farm group offered, those put in the synchronisation basket
    /// and their ids.</summary>
    public class WizardOrganismMobilityEntity
    {
        public List<FarmGroupBasket> SyncBasketFarmGroups { get; set; } = new List<FarmGroupBasket>();

        public List<Guid> SyncBasketFarmGroupIds { get; set; } = new List<Guid>();

        public List<FarmGroupBasket> AllFarmGroups { get; set; } = new List<FarmGroupBasket>();
    }
}
