/*
 * Sends up to Count existing plots back through UpdatePlots without changing them, as test update
 * traffic. Execute loads the plots of FarmIds with description, decision history, datation states
 * and sampling while ignoring the threshold, sorts them by id, drops excluded and map-linked plots
 * and keeps the first Count. The update is made with a fresh filter, no info levels, an empty
 * map-object list and Guid.Empty, and UpdatedIds is filled only when it succeeds; the outcome is
 * logged.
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
    using Lanlavik.PV.Common.Parcels.Plot;
    using Lanlavik.PV.Common.Settings;
    using Lanlavik.PV.Core.Parcels.Plot;

    using Log;

    #endregion

    /// <summary>
    /// The plot tool.
    /// </summary>
    public sealed class PlotTestUpdater
    {
        #region Properties

        /// <summary>
        /// Gets the FarmIds.
        /// </summary>
        public List<Guid> FarmIds { get; } = new List<Guid>();

        /// <summary>
        /// Gets ExcludedIds.
        /// </summary>
        public List<Guid> ExcludedIds { get; } = new List<Guid>();

        /// <summary>
        /// Gets or sets the Count.
        /// </summary>
        public int Count { get; set; } = -1;

        /// <summary>
        /// Gets UpdatedIds.
        /// </summary>
        public List<Guid> UpdatedIds { get; } = new List<Guid>();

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
            // Count defaults to -1, so the caller must set a positive value first.
            if (this.Count <= 0)
            {
                throw new InvalidOperationException("Count should be stricly positive.");
            }

            var plotDalService = new PlotDalService();
            var plotInfoLevels = PlotInfoLevels.Description
                                 | PlotInfoLevels.HistoryDecision
                                 | PlotInfoLevels.HistoryDecisionDatationStates
                                 | PlotInfoLevels.Sampling;
            var plotFilter = new PlotFilter
            {
                RespectThreshold = false,
                DefaultFilterSettings =
                                         {
                                             FarmIds = this.FarmIds
                                         }
            };
            var plots = plotDalService.LoadPlots(plotFilter, plotInfoLevels, this.BR);
            if (this.BR.IsSuccess)
            {
                DataManipulatorHelper.SortEntities(plots, item => item.Id);
                // Excluded ids are removed before trimming so they never take one of the Count
                // slots.
                plots.RemoveAll(action => this.ExcludedIds.Contains(action.Id));
                // Plots linked to a map object are skipped, so only plots without one are updated.
                plots.RemoveAll(item => !GuidHelper.IsNullOrEmpty(item.MapObjectId));

                // With 7 candidates and Count 2, only indices 0 and 1 are updated; with fewer
                // candidates than Count, all are.
                if (plots.Count > 0 && plots.Count > this.Count)
                {
                    plots = new PlotCollection(plots.GetRange(0, this.Count));
                }

                plotFilter = new PlotFilter();
                // The info levels are reset to None for the update call after the load used the
                // richer set.
                plotInfoLevels = PlotInfoLevels.None;
                // No map objects are passed, along with Guid.Empty and two null arguments, so only
                // the loaded plot objects are sent.
                this.BR.Merge(plotDalService.UpdatePlots(plotFilter, plots, new List<PVMapObject>(), Guid.Empty, plotInfoLevels, null, null));
                if (this.BR.IsSuccess)
                {
                    // UpdatedIds receives the ids of every plot passed to the update, once it has
                    // succeeded.
                    this.UpdatedIds.AddRange(plots.Select(plot => plot.Id));
                }
            }

            // The log compares updated ids with the requested Count.
            this.Logger.Log(string.Format(CultureInfo.CurrentCulture, "DataManipulator - Plot - Update : {0}/{1}", this.UpdatedIds.Count, this.Count));
        }
        #endregion
    }
}
