/*
 * Fills in a plot crop's sowing, harvesting and destruction dates, both estimated and actual,
 * depending on the plot kind and on the other plots held by the input module. The constructor
 * loads default dates and offsets once, for the harvest year and licence country. Each Execute
 * call stores the plot in _plot and branches. With no crop, only estimated dates are seeded, from
 * the defaults or from a related plot. With a crop, the crop's catalogue month and day are read,
 * dates that do not apply to the kind are cleared, and missing dates are computed if neither date
 * is locked. Every private helper reads _plot and the two estimated fields, so it depends on
 * Execute having set them first.
 */
using Lanlavik.Data;
using Lanlavik.PV.Common.Entities;
using Lanlavik.PV.Common.List.Crop;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.PV.Core.Parcels.Plot.InputPlot;
using Lanlavik.PV.Core.Rules;
using Lanlavik.Progiciel.Data.Licence;
using Lanlavik.Progiciel.ServiceModel;
using Lanlavik.Windows.Data;
using System;
using System.Linq;

namespace Lanlavik.PV.Core.Parcels.Plot
{
    /// <summary>
    /// Execute replaces _plot on each call, so the helpers always act on the plot passed to the
    /// latest Execute.
    /// </summary>
    public class PlotDateCalculator
     {
        /// <summary>
        /// Null until the first Execute; PVPlotKind and every helper dereference it.
        /// </summary>
        private Lanlavik.PV.Common.Parcels.Plot.Plot _plot;

        private readonly InputPlotModule _inputPlotModule;
        /// <summary>
        /// Computed once in the constructor for the harvest year current at that moment, while
        /// HarvestYear below reads the module's live value on each access.
        /// </summary>
        private readonly CropDefaultDates _defaultDates;
        /// <summary>
        /// Only the month and day of these catalogue dates are used; the compute methods replace
        /// the year with HarvestYear.
        /// </summary>
        private DateTime? _estimatedSowingDate;
        private DateTime? _estimatedHarvestingDate;

        private int HarvestYear
        {
            get { return _inputPlotModule.CurrentHarvestYear; }
        }

        private ExtendedListCollectionView CurrentPlots
        {
            get { return _inputPlotModule.CurrentPlots; }
        }

        private DateTime TimeLineStartDate
        {
            get { return _inputPlotModule.TimeLineStartDate; }
        }

        private DateTime TimeLineEndDate
        {
            get { return _inputPlotModule.TimeLineEndDate; }
        }

        /// <summary>
        /// A PVPlotKindId outside the enum matches no branch in the helpers, so such a plot gets no
        /// computed dates.
        /// </summary>
        private PVPlotKinds PVPlotKind
        {
            get { return (PVPlotKinds)_plot.PlotCrop.PVPlotKindId; }
        }

        private Lanlavik.Windows.Data.ListView<Lanlavik.PV.Core.Parcels.Plot.InputPlot.PlotView> CurrentItems
        {
            // The cast exposes CurrentItems, which the sowing helpers search when the needed plot
            // is not in CurrentPlots.
            get { return ((UIListModule<Lanlavik.PV.Common.Parcels.Plot.Plot, Lanlavik.PV.Core.Parcels.Plot.InputPlot.PlotView, UIListModuleManager>)_inputPlotModule).CurrentItems; }
        }

        public PlotDateCalculator(InputPlotModule inputPlotModule)
         {
            _inputPlotModule = inputPlotModule;
            // The country comes from the installed licence, so the defaults and offsets
            // (MonthsDifference, DaysDifference) are specific to that country.
            _defaultDates = new PlotRule().GetCropDefaultDates(HarvestYear, ((InstalledLicenceBase)ClientContext.Current.InstalledLicence).Country);
        }

        public void Execute(Lanlavik.PV.Common.Parcels.Plot.Plot plot)
         {
            this._plot = plot;

            // Without a crop, only estimated dates are seeded and no actual date is written; the
            // perennial rule at the end still applies.
            if (GuidHelper.IsNullOrEmpty(_plot.PlotCrop.CropId))
             {
                InitializeDates();
            }
            else
             {
                InitializeEstimatedDates();
                // Runs before any computation, so a date that belongs to the other kind
                // (destruction for main and secondary, harvest for undersown) is cleared even when
                // the dates are locked.
                ResetDates();

                // If either date is locked, neither is computed, though the catalogue estimates
                // have already been loaded and ResetDates has already run.
                if (_plot.PlotCrop.IsSowingDateLocked == 0 && _plot.PlotCrop.IsHarvestingDateLocked == 0)
                 {
                    if (!_plot.PlotCrop.SowingDate.HasValue)
                     {
                        if (_estimatedSowingDate != null)
                         {
                            // A catalogue sowing estimate gives an actual SowingDate; without one,
                            // only EstimatedSowingDate is filled, from defaults or a related plot.
                            ComputeSowingDate();
                        }
                        else
                         {
                            InitializeSowingDates();
                        }
                    }
                    // Runs after the sowing step, so ComputeHarvestingDate can compare against the
                    // SowingDate just set. It is skipped when a destruction date already exists.
                    if (!plot.PlotCrop.HarvestingDate.HasValue)
                     {
                        if (!plot.PlotCrop.DestructionDate.HasValue)
                         {
                            UpdateHarvestingDates();
                        }
                    }
                }
            }
            // Applied last, so for perennial crops this default overrides any destruction estimate
            // computed above, in both branches.
            if (plot.PlotCrop.IsCropPerennial == 1)
             {
                plot.PlotCrop.EstimatedDestructionDate = _defaultDates.PerennialCropDestructionDate;
            }
        }

        /// <summary>
        /// NextUndersown has no branch here, so such a plot without a crop keeps its dates
        /// unchanged.
        /// </summary>
        private void InitializeDates()
         {
            if (PVPlotKind == PVPlotKinds.Main)
             {
                IntializeMainPlotKindDates();
            }
            else if (PVPlotKind == PVPlotKinds.Secondary)
             {
                InitializeSecondaryPlotKindDates();
            }
            else if (PVPlotKind == PVPlotKinds.PreviousUndersown)
             {
                InitializePreviousUndersownPlotKindDates();
            }
        }

        private void IntializeMainPlotKindDates()
         {
            // Only empty estimates are filled, so estimates already on the plot are kept.
            if (_plot.PlotCrop.EstimatedSowingDate == null)
             {
                _plot.PlotCrop.EstimatedSowingDate = _defaultDates.SowingDate;
            }

            if (_plot.PlotCrop.EstimatedHarvestingDate == null)
             {
                _plot.PlotCrop.EstimatedHarvestingDate = _defaultDates.HarvestingDate;
            }
        }

        private void InitializeSecondaryPlotKindDates()
         {
            // Finds the main plot by its Id; if it is not in CurrentPlots the secondary plot is
            // left unchanged.
            var allDatas = CurrentPlots.Cast<PlotView>().Where(item => item.Id == _plot.PlotCrop.MainPlotId).Select(item => item.PlotCrop);
            if (!allDatas.Any())
             {
                return;
            }

            var data = allDatas.First();
            // The main plot's actual sowing date is preferred over its estimate; date.Value
            // requires that at least one of them is set.
            var date = data.SowingDate == null ? data.EstimatedSowingDate : data.SowingDate;

            // With MonthsDifference 2 and DaysDifference 10, a main sowing on the 15th of month M
            // gives a sowing estimate on the 5th of month M-2 and a harvest estimate on the 5th of
            // month M.
            _plot.PlotCrop.EstimatedSowingDate = date.Value.AddMonths(-_defaultDates.MonthsDifference).AddDays(-_defaultDates.DaysDifference);
            _plot.PlotCrop.EstimatedHarvestingDate = date.Value.AddDays(-_defaultDates.DaysDifference);

            // Clamps to the timeline start and moves harvest to start plus MonthsDifference,
            // keeping the month span.
            if (DateHelper.IsLessThan(_plot.PlotCrop.EstimatedSowingDate, TimeLineStartDate))
             {
                _plot.PlotCrop.EstimatedSowingDate = TimeLineStartDate;
                _plot.PlotCrop.EstimatedHarvestingDate = TimeLineStartDate.AddMonths(_defaultDates.MonthsDifference);
            }
        }

        private void InitializePreviousUndersownPlotKindDates()
         {
            // Looks at the other plots under the same main plot and takes the one with the
            // earliest StartDate. Undersown crops are destroyed rather than harvested, so the end
            // date goes to EstimatedDestructionDate.
            var allDatas = CurrentPlots.Cast<PlotView>().Where(item => item.PlotCrop.MainPlotId == _plot.PlotCrop.MainPlotId && item.Id != _plot.Id).OrderBy(item => item.StartDate).Select(item => item.PlotCrop);
            if (!allDatas.Any())
             {
                return;
            }

            var data = allDatas.First();
            var date = data.SowingDate == null ? data.EstimatedSowingDate : data.SowingDate;

            _plot.PlotCrop.EstimatedSowingDate = date.Value.AddMonths(-_defaultDates.MonthsDifference).AddDays(-_defaultDates.DaysDifference);
            _plot.PlotCrop.EstimatedDestructionDate = date.Value.AddDays(-_defaultDates.DaysDifference);

            if (DateHelper.IsLessThan(_plot.PlotCrop.EstimatedSowingDate, TimeLineStartDate))
             {
                _plot.PlotCrop.EstimatedSowingDate = TimeLineStartDate;
                _plot.PlotCrop.EstimatedDestructionDate = TimeLineStartDate.AddMonths(_defaultDates.MonthsDifference);
            }
        }

        /// <summary>
        /// A catalogue harvest estimate gives an actual date. Otherwise main plots take the
        /// default, secondary plots take sowing plus MonthsDifference, and both undersown kinds get
        /// a destruction estimate.
        /// </summary>
        private void UpdateHarvestingDates()
         {
            if (_estimatedHarvestingDate != null)
             {
                ComputeHarvestingDate();
            }
            else
             {
                if (PVPlotKind == PVPlotKinds.Main)
                 {
                    _plot.PlotCrop.EstimatedHarvestingDate = _defaultDates.HarvestingDate;
                }
                else
                 {
                    if (PVPlotKind == PVPlotKinds.Secondary)
                     {
                        InitializeSecondaryPlotKindHarvestingDate();
                    }
                    else
                     {
                        InitializeHarvestingDate();
                    }
                }
            }
        }

        private void InitializeSowingDates()
         {
            if (PVPlotKind == PVPlotKinds.Main)
             {
                _plot.PlotCrop.EstimatedSowingDate = _defaultDates.SowingDate;
            }
            else if (PVPlotKind == PVPlotKinds.Secondary)
             {
                InitializeSecondaryPlotKindSowingDate();
            }
            else if (PVPlotKind == PVPlotKinds.PreviousUndersown)
             {
                InitializePreviousUndersownSowingDate();
            }
            else if (PVPlotKind == PVPlotKinds.NextUndersown)
             {
                InitializeNextUndersownPlotKindSowingDate();
            }
        }

        private void InitializeEstimatedDates()
         {
            // CropId.Value is only reached from Execute's branch where the crop id is neither null
            // nor empty.
            var dataProvider = _inputPlotModule.LookupCropDataProvider;
            var crop = dataProvider.GetEntity(_plot.PlotCrop.CropId.Value);

            // Cleared before the lookup so a missing crop does not leave the previous plot's
            // estimates in place.
            _estimatedSowingDate = null;
            _estimatedHarvestingDate = null;

            if (crop != null)
             {
                _estimatedSowingDate = crop.EstimatedSowingDate;
                _estimatedHarvestingDate = crop.EstimatedHarvestDate;
            }
        }

        /// <summary>
        /// Main and secondary plots end with a harvest and undersown plots with a destruction, so
        /// the date of the other kind is cleared.
        /// </summary>
        private void ResetDates()
         {
            if (PVPlotKind == PVPlotKinds.Main || PVPlotKind == PVPlotKinds.Secondary)
             {
                _plot.PlotCrop.EstimatedDestructionDate = null;
                _plot.PlotCrop.DestructionDate = null;
            }

            if (PVPlotKind == PVPlotKinds.PreviousUndersown || PVPlotKind == PVPlotKinds.NextUndersown)
             {
                _plot.PlotCrop.EstimatedHarvestingDate = null;
                _plot.PlotCrop.HarvestingDate = null;
            }
        }

        private void ComputeSowingDate()
         {
            // The catalogue month and day are placed in HarvestYear. For example, day 1 of month
            // 10 with harvest year Y gives day 1 of month 10 in year Y. A previous undersown crop
            // is moved to year Y-1, because it is sown before the main crop's season.
            DateTime? sowingDate = PlotRule.ConvertDate(HarvestYear, _estimatedSowingDate.Value.Month, _estimatedSowingDate.Value.Day);

            if (PVPlotKind == PVPlotKinds.PreviousUndersown)
             {
                sowingDate = sowingDate.Value.AddYears(-1);
            }
            _plot.PlotCrop.SowingDate = sowingDate;
        }

        private void InitializeSecondaryPlotKindSowingDate()
         {
            // Searches CurrentPlots first, then CurrentItems. The main plot must be in one of
            // them, because plotCrop is dereferenced below.
            var plotCrop = (from item in CurrentPlots.Cast<PlotView>().Where(item => item.Id == _plot.PlotCrop.MainPlotId)
                            select item.PlotCrop).FirstOrDefault();

            if (plotCrop == null)
             {
                plotCrop = (from item in CurrentItems.Cast<PlotView>().Where(item => item.Id == _plot.PlotCrop.MainPlotId)
                            select item.PlotCrop).FirstOrDefault();
            }
            var date = plotCrop.SowingDate == null ? plotCrop.EstimatedSowingDate : plotCrop.SowingDate;

            _plot.PlotCrop.EstimatedSowingDate = date.Value.AddMonths(-_defaultDates.MonthsDifference).AddDays(-_defaultDates.DaysDifference);
            if (DateHelper.IsLessThan(_plot.PlotCrop.EstimatedSowingDate, TimeLineStartDate))
             {
                _plot.PlotCrop.EstimatedSowingDate = TimeLineStartDate;
                // On clamping, this method sets the destruction estimate, whereas
                // InitializeSecondaryPlotKindDates sets the harvest estimate in the same case.
                _plot.PlotCrop.EstimatedDestructionDate = TimeLineStartDate.AddMonths(_defaultDates.MonthsDifference);
            }
        }

        private void InitializePreviousUndersownSowingDate()
         {
            // Same lookup as InitializePreviousUndersownPlotKindDates, with CurrentItems as the
            // second source; a match must exist in one of the two.
            var plotCrop = (from item in CurrentPlots.Cast<PlotView>().Where(item => item.PlotCrop.MainPlotId == _plot.PlotCrop.MainPlotId && item.Id != _plot.Id).OrderBy(item => item.StartDate)
                            select item.PlotCrop).FirstOrDefault();

            if (plotCrop == null)
             {
                plotCrop = (from item in CurrentItems.Cast<PlotView>().Where(item => item.PlotCrop.MainPlotId == _plot.PlotCrop.MainPlotId && item.Id != _plot.Id).OrderBy(item => item.StartDate)
                            select item.PlotCrop).FirstOrDefault();
            }

            var date = plotCrop.SowingDate == null ? plotCrop.EstimatedSowingDate : plotCrop.SowingDate;

            _plot.PlotCrop.EstimatedSowingDate = date.Value.AddMonths(-_defaultDates.MonthsDifference).AddDays(-_defaultDates.DaysDifference);
            if (DateHelper.IsLessThan(_plot.PlotCrop.EstimatedSowingDate, TimeLineStartDate))
             {
                _plot.PlotCrop.EstimatedSowingDate = TimeLineStartDate;
                _plot.PlotCrop.EstimatedDestructionDate = TimeLineStartDate.AddMonths(_defaultDates.MonthsDifference);
            }
        }

        private void InitializeNextUndersownPlotKindSowingDate()
         {
            // Ordering by EndDate and taking Last selects the other plot that ends latest,
            // whatever its main plot. Last requires at least one other plot in CurrentPlots.
            var plotCrop = CurrentPlots.Cast<PlotView>().Where(item => item.Id != _plot.Id).OrderBy(item => item.EndDate).Select(item => item.PlotCrop).Last();

            DateTime? date = null;
            // A harvest date is preferred over a destruction date, and an actual date over an
            // estimate.
            if (plotCrop.HarvestingDate != null || plotCrop.EstimatedHarvestingDate != null)
             {
                date = plotCrop.HarvestingDate == null ? plotCrop.EstimatedHarvestingDate : plotCrop.HarvestingDate;
            }
            else if (plotCrop.DestructionDate != null || plotCrop.EstimatedDestructionDate != null)
             {
                date = plotCrop.DestructionDate == null ? plotCrop.EstimatedDestructionDate : plotCrop.DestructionDate;
            }

            if (date != null)
             {
                // Sowing is estimated DaysDifference days after the preceding crop ends; with no
                // end date found, nothing is set.
                _plot.PlotCrop.EstimatedSowingDate = date.Value.AddDays(_defaultDates.DaysDifference);
            }
        }

        private void ComputeHarvestingDate()
         {
            DateTime? harvestingDate = PlotRule.ConvertDate(HarvestYear, _estimatedHarvestingDate.Value.Month, _estimatedHarvestingDate.Value.Day);
            if (PVPlotKind == PVPlotKinds.PreviousUndersown)
             {
                harvestingDate = harvestingDate.Value.AddYears(-1);
            }

            // Handles a missing sowing date, or a harvest that would not come after sowing. For
            // example, with sowing in month 10 of year Y and catalogue harvest in month 7, sowing
            // is not before harvest.
            if (_plot.PlotCrop.SowingDate == null || DateHelper.IsGreaterThanOrEqualTo(_plot.PlotCrop.SowingDate, harvestingDate))
             {
                // Undersown kinds move harvest one year later. If there is no actual sowing date,
                // the sowing estimate is set MonthsDifference months before that harvest.
                if (PVPlotKind == PVPlotKinds.PreviousUndersown || PVPlotKind == PVPlotKinds.NextUndersown)
                 {
                    harvestingDate = harvestingDate.Value.AddYears(1);

                    if (_plot.PlotCrop.SowingDate == null)
                     {
                        _plot.PlotCrop.EstimatedSowingDate = harvestingDate.Value.AddMonths(-_defaultDates.MonthsDifference);
                    }
                }
                else if (_plot.PlotCrop.SowingDate != null)
                 {
                    // Main and secondary plots keep the harvest in HarvestYear and move sowing one
                    // year earlier instead, so in the example sowing becomes month 10 of year Y-1.
                    _plot.PlotCrop.SowingDate = _plot.PlotCrop.SowingDate.Value.AddYears(-1);
                }
            }
            // Undersown kinds store the computed date as their destruction date, matching
            // ResetDates.
            if ((PVPlotKind == PVPlotKinds.Main) || (PVPlotKind == PVPlotKinds.Secondary))
             {
                _plot.PlotCrop.HarvestingDate = harvestingDate;
            }
            else
             {
                _plot.PlotCrop.DestructionDate = harvestingDate;
            }
        }

        private void InitializeSecondaryPlotKindHarvestingDate()
         {
            // A perennial crop keeps its destruction estimate; any other secondary crop has it
            // cleared.
            if (_plot.PlotCrop.IsCropPerennial == 0)
             {
                _plot.PlotCrop.EstimatedDestructionDate = null;
            }

            if (_plot.PlotCrop.SowingDate != null)
             {
                _plot.PlotCrop.EstimatedHarvestingDate = _plot.PlotCrop.SowingDate.Value.AddMonths(_defaultDates.MonthsDifference);
            }
            else
             {
                // Without an actual sowing date, EstimatedSowingDate must be set here, since
                // .Value is read.
                _plot.PlotCrop.EstimatedHarvestingDate = _plot.PlotCrop.EstimatedSowingDate.Value.AddMonths(_defaultDates.MonthsDifference);
            }
        }

        private void InitializeHarvestingDate()
         {
            // Undersown plots are never harvested, so the actual harvest date is cleared and the
            // end goes into the destruction estimate.
            _plot.PlotCrop.HarvestingDate = null;
            if (_plot.PlotCrop.SowingDate != null)
             {
                _plot.PlotCrop.EstimatedDestructionDate = _plot.PlotCrop.SowingDate.Value.AddMonths(_defaultDates.MonthsDifference);
            }
            else
             {
                _plot.PlotCrop.EstimatedDestructionDate = _plot.PlotCrop.EstimatedSowingDate.Value.AddMonths(_defaultDates.MonthsDifference);
            }

            // If destruction would fall after the timeline end, it is pinned to the end, and
            // sowing moves MonthsDifference months earlier to keep the span.
            if (DateHelper.IsGreaterThan(_plot.PlotCrop.EstimatedDestructionDate, TimeLineEndDate))
             {
                _plot.PlotCrop.EstimatedSowingDate = TimeLineEndDate.AddMonths(-_defaultDates.MonthsDifference);
                _plot.PlotCrop.EstimatedDestructionDate = TimeLineEndDate;
            }
        }
    }
}
