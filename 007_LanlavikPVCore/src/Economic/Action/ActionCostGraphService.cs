/*
 * Service endpoint for action cost graphs. Each of its three operations forwards its arguments
 * unchanged to ActionCostGraphDalService and returns that result as is.
 */
using System;
using System.Collections.Generic;
using Lanlavik.ServiceModel;
using Lanlavik.Data;
using Lanlavik.PV.Common.Economic.Action;
using ActionEntry = Lanlavik.PV.Common.Action.Action;

namespace Lanlavik.PV.Core.Economic.Action
{
    public class ActionCostGraphService : ServiceBase, IActionCostGraphService
    {
        public BusinessResult<ActionCostItemValue> LoadCost(ActionEntry action, Guid? supportId)
        {
            return ActionCostGraphDalService.LoadCosts(action, supportId);
        }

        /// <summary>
        /// The selection variant maps to the LoadCosts overload that takes a set of action ids.
        /// </summary>
        public BusinessResult<ActionCostColumnValue> LoadSelectionCost(HashSet<Guid> actionIds, List<ActionEntry> adviceActions, Guid supportId)
        {
            return ActionCostGraphDalService.LoadCosts(actionIds, adviceActions, supportId);
        }

        public BusinessResult<Dictionary<Guid, int?>> LoadPlotFeetNumber(HashSet<Guid> plotIds)
        {
            return ActionCostGraphDalService.LoadPlotFeetNumber(plotIds);
        }
    }
}
