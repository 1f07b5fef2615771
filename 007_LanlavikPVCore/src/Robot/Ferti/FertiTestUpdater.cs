/*
 * Recalculates and saves up to Count existing fertilization-plan entries for the plots of the
 * given farms and harvest year. Execute loads the plots, fetches the ferti plots for their ids and
 * trims the collection to Count. It passes the result to CalcAndSave at the recalculation service
 * level and records the ids only when the shared BR stays successful.
 */
namespace Lanlavik.PV.Core.Robot.Ferti;

using System;
using System.Collections.Generic;
using System.Linq;
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Fertilizing;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Core.Fertilizing;
using Lanlavik.PV.Core.Parcels.Plot;
using Lanlavik.PV.Core.Robot.Log;

public sealed class FertiTestUpdater
{
    public BusinessResult BR { get; set; }
    public List<Guid> FarmIds { get; } = new List<Guid>();
    public Guid HarvestYearId { get; set; }
    public List<Guid> ExcludedIds { get; } = new List<Guid>();
    public int Count { get; set; } = -1;
    public List<Guid> UpdatedIds { get; } = new List<Guid>();

    public ILogger Logger { get; set; }

    public void Execute()
    {
        if (Count <= 0)
        {
            throw new InvalidOperationException("Count should be stricly positive.");
        }

        var plotDalService = new PlotDalService();
        var plotInfoLevels = /* 'a la place de soil info level */(PlotInfoLevels) 3463;
        var plotFilter = new PlotFilter
        {
            RespectThreshold = false,
            DefaultFilterSettings = new DefaultFilterSettings
            {
                    FarmIds = FarmIds,
                    HarvestYearId = HarvestYearId
            }
        };

        var allPlot = plotDalService.LoadPlots(plotFilter, plotInfoLevels, BR);
        if (BR.IsSuccess)
        {
            // Unlike in the copier, this filter sets no DefaultFilterSettings; the set is bounded
            // by the ids of the plots loaded above.
            FertiPlotFilter fertiPlotFilter = new FertiPlotFilter
            {
                    IsFertiPlotCreating = false,
                    LoadingLevel = LoadingLevel.Light,
                    PlotIds = new HashSet<Guid>(allPlot.Select(item => item.Id)),
                    FertiPlotInfoLevels = FertiPlotInfoLevels.Light
            };
            FertiService fertiService = new FertiService();
            BusinessResult businessResult;
            FertiPlotCollection allFertiPlots = fertiService.GetFertiPlots(fertiPlotFilter, out businessResult);
            BR.Merge(businessResult);

            if (BR.IsSuccess && allFertiPlots.Any())
            {
                // Example: 12 ferti plots and Count 5 keep the first 5 in collection order; with 3
                // plots and Count 5 all 3 are kept.
                if (allFertiPlots.Count() > Count)
                {
                    allFertiPlots = new FertiPlotCollection(allFertiPlots.Take(Count));
                }

                fertiService.CalcAndSave(allFertiPlots, ServiceLevel.FertiPlotRecalculation, out businessResult);
                BR.Merge(businessResult);
                if (BR.IsSuccess)
                {
                    UpdatedIds.AddRange(allFertiPlots.Select(item => item.Id));
                }
            }
        }

        // Logged on every path past the Count check, so a failed load reports "Update : 0/n".
        Logger.Log($"DataManipulator - Ferti - Update : {UpdatedIds.Count}/{Count}");
    }
}
