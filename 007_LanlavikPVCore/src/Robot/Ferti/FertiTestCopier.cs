/*
 * Creates fertilization-plan entries for plots of the given farms and harvest year that the ferti
 * service reports as uninitialized, up to Count of them. Execute loads the plots and asks the
 * service which of them are uninitialized. It keeps those ordered by crop id from high to low,
 * trims them to Count and fetches the ferti advice for the year. It then calls the service again
 * in creation mode for the kept ids and records the returned ids in CopiedIds. Every service
 * result is merged into the shared BR.
 */
namespace Lanlavik.PV.Core.Robot.Ferti;

using System;
using System.Collections.Generic;
using System.Linq;
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Advice;
using Lanlavik.PV.Common.Fertilizing;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Core.Advice;
using Lanlavik.PV.Core.Fertilizing;
using Lanlavik.PV.Core.Parcels.Plot;
using Lanlavik.PV.Core.Robot.Log;

public sealed class FertiTestCopier
{
    public BusinessResult BR { get; set; }
    public List<Guid> FarmIds { get; } = new List<Guid>();
    public Guid HarvestYearId { get; set; }
    public List<Guid> ExcludedIds { get; } = new List<Guid>();
    /// <summary>
    /// -1 makes Execute throw until the caller sets a positive count.
    /// </summary>
    public int Count { get; set; } = -1;
    public List<Guid> CopiedIds { get; } = new List<Guid>();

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
            List<Guid> uninitializedPlotIds;
            FertiPlotFilter fertiPlotFilter = new FertiPlotFilter
            {
                    IsFertiPlotCreating = false,
                    LoadingLevel = LoadingLevel.Light,
                    PlotIds = new HashSet<Guid>(allPlot.Select(item => item.Id)),
                    FertiPlotInfoLevels = FertiPlotInfoLevels.Light,
                    DefaultFilterSettings = plotFilter.DefaultFilterSettings
            };
            FertiService fertiService = new FertiService();

            BusinessResult businessResult;
            // This first call is read-only (IsFertiPlotCreating false) over every loaded plot and
            // is used here only for its out list of uninitialized plot ids.
            fertiService.GetFertiPlots(fertiPlotFilter, out uninitializedPlotIds, out businessResult);
            BR.Merge(businessResult);

            if (uninitializedPlotIds.Any())
            {
                // The query is lazy, so each of the Any and Count calls below re-runs the filter
                // and sort over allPlot, and Take only wraps it further.
                IEnumerable<Guid> plotIdsToModify = allPlot.Where(item => uninitializedPlotIds.Contains(item.Id)).OrderByDescending(item => item.PlotCrop.CropId).Select(item=>item.Id);//On ordonne par cropid décroissant, ainsi on récupère les ferti qui on les cultures les plus intéressantes
                
                if (plotIdsToModify.Any())
                {
                    // Example: Count 3 and five uninitialized plots with crop ids 9, 7, 7, 4, 2
                    // keep the plots with crop ids 9, 7 and 7.
                    if (plotIdsToModify.Count() > Count)
                    {
                        plotIdsToModify = plotIdsToModify.Take(Count);
                    }
                    
                    AdviceService adviceService = new AdviceService();
                    Advice? advice = adviceService.GetAdvices(new AdviceFilter
                    {
                            DefaultFilterSettings = plotFilter.DefaultFilterSettings,
                            AdviceInfoLevel = AdviceInfoLevel.Light,
                            AdviceKind = AdviceKind.Ferti
                    }, out businessResult).FirstOrDefault(advice => advice.HarvestYearId == plotFilter.DefaultFilterSettings.HarvestYearId);// Filter made in DalService does not work for harvestYear
                    
                    BR.Merge(businessResult);

                    // Same filter shape as the first lookup, but in creation mode and limited to
                    // the kept plot ids; the ids of the collection it returns are what this class
                    // reports as copied.
                    FertiPlotFilter fertiPlotCreationFilter = new FertiPlotFilter
                    {
                            IsFertiPlotCreating = true,
                            LoadingLevel = LoadingLevel.Light,
                            PlotIds = new HashSet<Guid>(plotIdsToModify),
                            FertiPlotInfoLevels = FertiPlotInfoLevels.Light,
                            DefaultFilterSettings = plotFilter.DefaultFilterSettings
                    };
                    
                    
                    FertiPlotCollection plotsToModify = new FertiService().GetFertiPlots(fertiPlotCreationFilter, out businessResult);
                    BR.Merge(businessResult);
                    if (BR.IsSuccess)
                    {
                       CopiedIds.AddRange(plotsToModify.Select(item => item.Id));
                    }
                }
            }
        }
        
        // Logs even when loading failed or nothing was uninitialized, e.g. "Add : 0/3".
        Logger.Log($"DataManipulator - Ferti - Add : {CopiedIds.Count}/{Count}");
    }
}
