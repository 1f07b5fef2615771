using System;
using System.Collections.Generic;
using Lanlavik.Data;
using Lanlavik.PV.Common.Action.Cuaderno;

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

        /// <summary>Equipments used by the action.</summary>
        public ActionEquipmentCollection ActionEquipments { get; set; } = new ActionEquipmentCollection();

        /// <summary>Harvests gathered by the action.</summary>
        public ActionHarvestCollection ActionHarvests { get; set; } = new ActionHarvestCollection();

        /// <summary>The action's synthesis part: null until its details are loaded.</summary>
        public ActionSummary ActionSummary { get; set; }

        /// <summary>Documents attached to the action.</summary>
        public List<ActionDocument> ActionDocuments { get; set; }

        public ActionWeather ActionWeather { get; set; }

        /// <summary>Spanish field-notebook data; null when the action has none.</summary>
        public CuadernoAction CuadernoAction { get; set; }

        /// <summary>
        /// A deep copy of the action: its description, plots and production factors are copies of their own, so the
        /// copy's plots and shares can be cut without touching the original (an action split in several).
        /// </summary>
        public Action Clone()
        {
            return CloneableManager.DeepCopy(this);
        }
    }
}
