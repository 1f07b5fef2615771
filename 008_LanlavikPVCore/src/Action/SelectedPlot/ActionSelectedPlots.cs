/*
 * Builds an editable snapshot of an action's plot rows. Create keeps a reference to the action and
 * copies each ActionPlots entry's plot, surface, growth stage, comment and worked surface into a
 * new ActionSelectedPlot, in the same order.
 */
using System;
using System.Collections.Generic;
using Lanlavik.Data;

#pragma warning disable 0618

namespace Lanlavik.PV.Core.Action.SelectedPlot
{
    public class ActionSelectedPlots
    {
        public Common.Action.Action Action { get; set; }
        public List<ActionSelectedPlot> Plots { get; set; }

        /// <summary>
        /// Each row is a new ActionSelectedPlot, so setting a row's properties leaves the action's
        /// ActionPlots entries as they were, while Action still points at the action passed in.
        /// </summary>
        public static ActionSelectedPlots Create(Common.Action.Action action)
        {
            var result = new ActionSelectedPlots();
            result.Action = action;
            result.Plots = new List<ActionSelectedPlot>();
            foreach (var actionPlot in action.ActionPlots)
            {
                var selectedPlot = new ActionSelectedPlot();
                selectedPlot.PlotId = actionPlot.PlotId;
                selectedPlot.PlotSurfaceId = actionPlot.PlotSurfaceId;
                selectedPlot.GrowthStageId = actionPlot.GrowthStageId;
                selectedPlot.Comment = actionPlot.Comment;
                selectedPlot.WorkedSurface = actionPlot.WorkedSurface;
                result.Plots.Add(selectedPlot);
            }
            return result;
        }
    }

    public class ActionSelectedPlot
    {
        public Guid PlotId { get; set; }
        public Guid? GrowthStageId { get; set; }
        public decimal WorkedSurface { get; set; }
        public EntityKey PlotSurfaceId { get; set; }
        public string Comment { get; set; }
    }
}
