/*
 * Declares cost loading for actions: one action with an optional support id, a selection of action
 * ids plus advice actions for one support, and a nullable int per plot id.
 */
using System;
using System.Collections.Generic;
using Lanlavik.Data;
using Lanlavik.PV.Common.Economic.Action;

namespace Lanlavik.PV.Core.Economic.Action
{
    /// <summary>
    /// Contrat du service ActionCostGraphService
    /// </summary>
    public interface IActionCostGraphService
    {
        BusinessResult<ActionCostItemValue> LoadCost(Lanlavik.PV.Common.Action.Action action, Guid? supportId);

        BusinessResult<ActionCostColumnValue> LoadSelectionCost(HashSet<Guid> actionIds, List<Lanlavik.PV.Common.Action.Action> adviceActions, Guid supportId);

        BusinessResult<Dictionary<Guid, int?>> LoadPlotFeetNumber(HashSet<Guid> plotIds);
    }
}
