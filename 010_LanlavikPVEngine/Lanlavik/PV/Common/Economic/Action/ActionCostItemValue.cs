using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Economic.Action
{
    /// <summary>
    /// The cost of an action: per kind for the selected plots (SelectionCost, with the detail per equipment, farm
    /// labourer and supply) and for the whole action (GlobalCost), with the plots and the names of what was used.
    /// </summary>
    public class ActionCostItemValue
    {
        public List<Plot> Plots { get; set; }

        public Dictionary<Guid, string> EquipmentNames { get; set; }

        public Dictionary<Guid, string> SupplyNames { get; set; }

        public Dictionary<Guid, string> FarmLaborNames { get; set; }

        public CostEconomicItemCollection SelectionCost { get; set; }

        public Dictionary<Guid, decimal> SelectionEquipmentCostDetail { get; set; }

        public Dictionary<Guid, decimal> SelectionFarmLaborCostDetail { get; set; }

        public Dictionary<Guid, decimal> SelectionSupplyCostDetail { get; set; }

        public CostEconomicItemCollection GlobalCost { get; set; }

        /// <summary>The support's costs without the action and with it (the cost graph's comparison).</summary>
        public List<ActionCostHistory> ActionHistoryCosts { get; set; }
    }
}
