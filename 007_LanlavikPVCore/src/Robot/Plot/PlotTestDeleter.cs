/*
 * Deletes up to Count plots of the given farms and farm groups, skipping plots that are excluded,
 * linked to a map object or carrying any action. Execute loads plots with description and actions
 * while ignoring the threshold, sorts them by id, filters them, keeps the first Count and deletes
 * them through the static PlotDalService.DeletePlots with DeleteKinds.Sheet. DeletedIds is filled
 * only when the deletion succeeds, and the outcome is logged.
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
    using Lanlavik.PV.Common.Action;
    using Lanlavik.PV.Common.BusinessFilter;
    using Lanlavik.PV.Common.Parcels.Plot;
    using Lanlavik.PV.Common.Settings;
    using Lanlavik.PV.Core.Parcels.Plot;

    using Log;

    #endregion

    /// <summary>
    /// The plot tool.
    /// </summary>
    public sealed class PlotTestDeleter
    {
        #region Properties

        /// <summary>
        /// Gets the FarmIds.
        /// </summary>
        public List<Guid> FarmIds { get; } = new List<Guid>();

        /// <summary>
        /// Gets the FarmGroupIds.
        /// </summary>
        public List<Guid> FarmGroupIds { get; } = new List<Guid>();

        /// <summary>
        /// Gets ExcludedIds.
        /// </summary>
        public List<Guid> ExcludedIds { get; } = new List<Guid>();

        /// <summary>
        /// Gets or sets the Count.
        /// </summary>
        public int Count { get; set; } = -1;

        /// <summary>
        /// Gets DeletedIds.
        /// </summary>
        public List<Guid> DeletedIds { get; } = new List<Guid>();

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
            // Actions are loaded because the filter below drops any plot that has one.
            var plotInfoLevels = PlotInfoLevels.Description
                                 | PlotInfoLevels.Actions;
            var plotFilter = new PlotFilter
            {
                RespectThreshold = false,
                DefaultFilterSettings =
                                         {
                                             FarmIds = this.FarmIds,
                                             FarmGroupIds = this.FarmGroupIds
                                         }
            };
            var plots = plotDalService.LoadPlots(plotFilter, plotInfoLevels, this.BR);
            if (this.BR.IsSuccess)
            {
                DataManipulatorHelper.SortEntities(plots, item => item.Id);
                // Excluded ids, usually those already added or updated elsewhere, are removed
                // before trimming so they never count toward Count.
                plots.RemoveAll(item => this.ExcludedIds.Contains(item.Id));
                plots.RemoveAll(item => !GuidHelper.IsNullOrEmpty(item.MapObjectId));
                // A plot whose Actions is null counts as having none and stays a candidate.
                plots.RemoveAll(item => item.Actions != null && item.Actions.Any());

                // Trimming keeps the first Count in sorted order: with 8 candidates and Count 3,
                // indices 0 to 2 are deleted.
                if (plots.Count > 0 && plots.Count > this.Count)
                {
                    plots = new PlotCollection(plots.GetRange(0, this.Count));
                }

                plotFilter = new PlotFilter();
                // The same set of ids feeds the delete call and DeletedIds.
                var deletionMap = new HashSet<Guid>(plots.Select(plot => plot.Id));

                // DeletePlots takes BR and records its outcome there, so no result is merged here;
                // it is called even when the set is empty.
                PlotDalService.DeletePlots(plotFilter, deletionMap, DeleteKinds.Sheet, null, this.BR);
                if (this.BR.IsSuccess)
                {
                    this.DeletedIds.AddRange(deletionMap);
                }
            }

            // The log compares deleted ids with the requested Count.
            this.Logger.Log(string.Format(CultureInfo.CurrentCulture, "DataManipulator - Plot - Delete : {0}/{1}", this.DeletedIds.Count, this.Count));
        }
        #endregion
    }
}
