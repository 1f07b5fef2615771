/*
 * Copies existing fruit-tree plots that have no map object, in batches grouped by harvest year,
 * until Count source plots have been copied. Execute loads the plots of FarmIds with description,
 * decision history, datation states and sampling, sorts them by id, filters them and groups what
 * remains by harvest year. Each group goes to InputPlotService.CopyPlots with the same source and
 * destination year, the group's first farm as destination and the system technical-parcel sheet.
 * CopiedIds holds the source ids of each successful batch and caps the size of later batches; the
 * outcome is logged.
 */
namespace Lanlavik.PV.Core.Robot.Plot
{
    #region

    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;

    using Data;

    using Lanlavik.PV.Common;
    using Lanlavik.PV.Common.BusinessFilter;
    using Lanlavik.PV.Common.Map;
    using Lanlavik.PV.Common.Map.Copy;
    using Lanlavik.PV.Common.Parcels.Plot;
    using Lanlavik.PV.Common.Settings;
    using Lanlavik.PV.Core.Map.Config.Sheet;
    using Lanlavik.PV.Core.Parcels.Plot;

    using Log;

    #endregion

    /// <summary>
    /// The plot tool.
    /// </summary>
    public sealed class PlotTestCopier
    {
        #region Properties

        /// <summary>
        /// Gets the FarmIds.
        /// </summary>
        public List<Guid> FarmIds { get; } = new List<Guid>();

        /// <summary>
        /// Gets or sets the Count.
        /// </summary>
        public int Count { get; set; } = -1;

        /// <summary>
        /// Gets CopiedIds.
        /// </summary>
        public List<Guid> CopiedIds { get; } = new List<Guid>();

        /// <summary>
        /// Gets or sets BR.
        /// </summary>
        public BusinessResult BR { get; set; }

        /// <summary>
        /// Gets or sets Logger.
        /// </summary>
        public ILogger Logger { get; set; }
        #endregion

        #region Methods

        /// <summary>
        /// The execute.
        /// </summary>
        public void Execute()
        {
            // Count defaults to -1, so it must be set to a positive value before Execute.
            if (this.Count <= 0)
            {
                throw new InvalidOperationException("Count should be stricly positive.");
            }

            var plotDalService = new PlotDalService();
            var plotInfoLevels = PlotInfoLevels.Description
                                 | PlotInfoLevels.HistoryDecision
                                 | PlotInfoLevels.HistoryDecisionDatationStates
                                 | PlotInfoLevels.Sampling;
            // The FarmIds list is handed to the filter's default settings as it stands, and the
            // threshold is ignored.
            var plotFilter = new PlotFilter
            {
                RespectThreshold = false,
                DefaultFilterSettings =
                                         {
                                             FarmIds = this.FarmIds
                                         }
            };
            var plots = plotDalService.LoadPlots(plotFilter, plotInfoLevels, this.BR);

            if (this.BR.IsSuccess && plots.Any())
            {
                DataManipulatorHelper.SortEntities(plots, item => item.Id);
                // Only plots with no map object and of the FruitTree kind stay candidates for
                // copying.
                plots.RemoveAll(item => !GuidHelper.IsNullOrEmpty(item.MapObjectId));
                plots.RemoveAll(item => item.PlotCrop.PVPlotKindId != PlotKind.FruitTree);
                // The technical-parcel sheet id is looked up once, before any batch, and its
                // errors go into BR.
                var sheetId = SheetDalService.GetSystemSheetId(SheetBusinessKindKind.TechnicalParcel, null, this.BR);
                // GroupBy is deferred, so the groups are rebuilt from the filtered plots list each
                // time the foreach below enumerates them.
                var aggregatedPlots = plots.GroupBy(item => item.PlotDescription.HarvestYearId);

                // The outer loop repeats passes over all groups until Count is reached or BR
                // fails; with Count 5 and two groups of 2, the first pass copies 2 and 2, and the
                // second takes min(2, 1) = 1 from the first group.
                while (plots.Count > 0 && this.CopiedIds.Count < this.Count && this.BR.IsSuccess)
                {
                    foreach (var aggregatedPlot in aggregatedPlots)
                    {
                        if (this.BR.IsSuccess)
                        {
                            var copiedIds = aggregatedPlot.Select(item => item.Id).ToList();
                            // Each batch is cut to the room left, Count minus the ids already
                            // copied, taking ids from the start of the group.
                            copiedIds = copiedIds.GetRange(0, Math.Min(copiedIds.Count, this.Count - this.CopiedIds.Count));
                            // Source farms are listed once per plot of the group, and the
                            // destination farm is the farm of the group's first plot.
                            var copyToSettings = new CopyToSettings
                                             {
                                                 SourceHarvestYearId = aggregatedPlot.Key,
                                                 DestinationHarvestYearId = aggregatedPlot.Key,
                                                 SourceFarmIds = aggregatedPlot.Select(item => item.PlotDescription.FarmId).ToList(),
                                                 DestinationFarmId = aggregatedPlot.Select(item => item.PlotDescription.FarmId).First(),
                                                 DestinationSheetKindKind = SheetBusinessKindKind.TechnicalParcel,
                                                 DestinationSheetId = sheetId
                                             };
                            this.BR.Merge(new InputPlotService().CopyPlots(new HashSet<Guid>(copiedIds), copyToSettings));
                            if (this.BR.IsSuccess)
                            {
                                // CopiedIds records source plot ids, not the ids of the new
                                // copies.
                                this.CopiedIds.AddRange(copiedIds);
                            }
                        }
                    }
                }
            }

            // The log compares copied source ids with the requested Count.
            this.Logger.Log(string.Format(CultureInfo.CurrentCulture, "DataManipulator - Plot - Add : {0}/{1}", this.CopiedIds.Count, this.Count));

        }
        #endregion
    }
}
