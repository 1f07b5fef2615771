using System;

namespace Lanlavik.PV.Common.Action
{
    /// <summary>An action (PV.Action): an operation done, planned or advised on plots of a farm for a harvest year.</summary>
    public class Action
    {
        public Guid Id { get; set; }

        public ActionDescription ActionDescription { get; set; } = new ActionDescription();

        /// <summary>Plots the action works on; null when not loaded (then ActionDescription.InitialPlotsIds stand for them).</summary>
        public ActionPlotCollection ActionPlots { get; set; }

        /// <summary>Thirds (operators, companies) taking part in the action.</summary>
        public ActionThirdCollection ActionThirds { get; set; } = new ActionThirdCollection();

        /// <summary>Supplies applied by the action.</summary>
        public ActionSupplyCollection ActionSupplies { get; set; } = new ActionSupplyCollection();
    }
}
