using System;

namespace Lanlavik.PV.Common.Action
{
    /// <summary>A harvest (crop product) gathered by an action; ProdFactId is the harvest's id.</summary>
    public class ActionHarvest : ActionProdFact<ActionSupportHarvest>
    {
        /// <summary>Default unit of the harvest, given to its supports and movements.</summary>
        public Guid UnitId { get; set; }
    }
}
