/*
 * Loads the figures behind an action cost graph through VelreTo and the plot loader. The two
 * LoadCosts overloads follow the same order of steps. First they call VelreTo.ComputeSupplyPrices,
 * and only if that succeeds do they call VelreTo.ComputeActionCostEconomicValues.
 * LoadPlotFeetNumber instead opens its own data session and reads feet counts per plot.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lanlavik.Data;
using Lanlavik.PV.Common.Economic.Action;
using Lanlavik.PV.Common.Action;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Engine.Economic;
using Lanlavik.PV.Engine.Economic.Action;
using Lanlavik.Progiciel.Data;

namespace Lanlavik.PV.Core.Economic.Action;

public static class ActionCostGraphDalService
{
    /// <summary>
    /// The price step gets the SupportId of every plot of the action. The variable is then
    /// reassigned to the result returned by the cost computation rather than merged with it.
    /// </summary>
    public static BusinessResult<ActionCostItemValue> LoadCosts(Common.Action.Action action, Guid? supportId)
    {
        var businessResult = new BusinessResult<ActionCostItemValue>();

        // With a null or empty plot list, the price step is skipped.
        if (action.ActionPlots != null && action.ActionPlots.Any())
        {
            businessResult.Merge(VelreTo.ComputeSupplyPrices(action.ActionPlots.Select(item => item.SupportId).ToList(), null));
        }

        if (businessResult.IsSuccess)
        {
            businessResult = VelreTo.ComputeActionCostEconomicValues(action, supportId, null);
        }

        return businessResult;
    }

    public static BusinessResult<ActionCostColumnValue> LoadCosts(HashSet<Guid> actionIds, List<Common.Action.Action> adviceActions, Guid supportId)
    {
        var businessResult = new BusinessResult<ActionCostColumnValue>();

        // The loop stops at the first failing action, so later actions get no price computation
        // and the cost step below is skipped.
        foreach (var actionId in actionIds)
        {
            businessResult.Merge(VelreTo.ComputeSupplyPrices(actionId, null));
            if (!businessResult.IsSuccess)
            {
                break;
            }
        }

        if (businessResult.IsSuccess)
        {
            businessResult = VelreTo.ComputeActionCostEconomicValues(actionIds, adviceActions, supportId, null);
        }

        return businessResult;
    }

    public static BusinessResult<Dictionary<Guid, int?>> LoadPlotFeetNumber(HashSet<Guid> plotIds)
    {
        var businessResult = new BusinessResult<Dictionary<Guid, int?>>();

        using (var session = new DataAccessSession<SqlDataExceptionHandler<object>>(null, businessResult))
        {
            var plotLoader = new PlotLoader(businessResult, (Connect)session.Connection);
            businessResult.Value = plotLoader.LoadPlotFeetNumber(plotIds);

            // The session is completed only when the load succeeded.
            if (businessResult.IsSuccess)
            {
                session.Complete();
            }
        }

        return businessResult;
    }
}
