using System;

namespace Lanlavik.PV.Common.Action
{
    /// <summary>Quantity of a harvest gathered on one plot of an action, with the movements (deliveries) made of it.</summary>
    public class ActionSupportHarvest : ActionSupportProdFact
    {
        /// <summary>A deep copy (as the action's own), for a generated or split action.</summary>
        public ActionSupportHarvest Clone()
        {
            return Lanlavik.Data.CloneableManager.DeepCopy(this);
        }

        public Guid UnitId { get; set; }

        /// <summary>Order of the harvest among the action's supports; null: its position in the action.</summary>
        public int? SupportOrder { get; set; }

        public HarvestMovementCollection HarvestMovements { get; set; } = new HarvestMovementCollection();
    }
}
