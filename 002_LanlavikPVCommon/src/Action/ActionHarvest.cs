using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Action
{
    /// <summary>A harvest (crop product) gathered by an action; ProdFactId is the harvest's id.</summary>
    public class ActionHarvest : ActionProdFact<ActionSupportHarvest>
    {
        /// <summary>Default unit of the harvest, given to its supports and movements.</summary>
        public Guid UnitId { get; set; }

        /// <summary>Harvest finalities of the Spanish field notebook (PV.ActionHarvestFinality).</summary>
        public List<short> FinalityIds { get; set; }

        /// <summary>A deep copy with its shares on the plots, for the untouched copy of an action.</summary>
        public object Clone()
        {
            return Lanlavik.Data.CloneableManager.DeepCopy(this);
        }
    }
}
