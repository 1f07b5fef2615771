/*
 * Tracks the "current cycle", which is every plot in CurrentItems whose crop shares the selected
 * plot's MainPlotId. That set is kept in CurrentPlots, and its main and secondary plots are kept
 * in CurrentMainAndSecondaryPlots. When the current item of CurrentPlots changes,
 * CurrentPlots_CurrentChanged syncs the master selection and marks the current plot. If the
 * cycle's size no longer matches the master list, GetCurrentPlots rebuilds both lists in order.
 * The add commands pass through AddSecondaryOrIntermediate, which exposes the requested kind in
 * PVPlotKindToAdd only while the new row is created. Flags such as IsSecondaryDeleting are raised
 * only around the operation they describe.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Lanlavik.Data;
using Lanlavik.PV.Common.Action;
using Lanlavik.PV.Common.Fertilizing;
using Lanlavik.PV.Common.Fertilizing.FertiCeiling;
using Lanlavik.PV.Common.Map;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.PV.Core.Action;
using Lanlavik.PV.Core.Fertilizing.FertiCeiling;
using Lanlavik.PV.Core.Map.UIMapForm;
using Lanlavik.PV.Core.Parcels.Plot.InputPlot;
using Lanlavik.PV.Core.UIEntityForm;
using Lanlavik.Rights;
using Lanlavik.Windows;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Host;
using Lanlavik.Windows.Input;
using ApplicationException = System.ApplicationException;
using NullReferenceException = System.NullReferenceException;
using Lanlavik.Windows.Data.PropertyDescription;

namespace Lanlavik.PV.Core.Parcels.Plot
{
    /// <summary>
    /// Provides the user interface for the plots.
    /// </summary>
    public partial class InputPlotModule : PVModule<Common.Parcels.Plot.Plot, PlotView>, IEnvironmentInfo, IActionModal<InputPlotModule, Common.Parcels.Plot.Plot, PlotView>
    {
        #region Properties

        /// <summary>
        /// Gets the next undersown plot of the current cycle.
        /// </summary>
        [DependOn("CurrentItems.CurrentItem.PlotCrop.MainPlotId")]
        public PlotView CurrentNextUndersownPlot
        {
            // Recomputed on every read: returns the first plot in CurrentPlots order whose crop
            // kind is NextUndersown, or null. Plots without a crop are skipped. The backing field
            // is overwritten on each read, so it only ever holds the result of the last read.
            get
            {
                List<PlotView> myList = null;
                if (CurrentPlots.Count > 0)
                {
                    myList = CurrentPlots.Cast<PlotView>().Where(plot => plot.PlotCrop != null && plot.PlotCrop.PVPlotKind == PVPlotKinds.NextUndersown).ToList();
                    if (myList.Any())
                    {
                        this._currentNextUndersownPlot = myList.First();
                    }
                    else
                    {
                        this._currentNextUndersownPlot = null;
                    }
                }
                else
                {
                    this._currentNextUndersownPlot = null;
                }

                return this._currentNextUndersownPlot;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether next undersown plot is added or not.
        /// </summary>
        public bool IsNextUndersownPlotAdded
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets a value indicating whether undersown plot is deleting or not.
        /// </summary>
        public bool IsUndersownPlotDeleting
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets a value indicating whether secondary plot is deleting or not.
        /// </summary>
        public bool IsSecondaryDeleting
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets a value indicating whether previous undersown is being created or not.
        /// </summary>
        public bool IsPreviousUndersownPlotCreating { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether next undersown is being created or not.
        /// </summary>
        public bool IsNextUndersownPlotCreating { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether next crop is being created or not.
        /// </summary>
        public bool IsNextCropCreating { get; set; }

        /// <summary>
        /// Access to secondary plot
        /// </summary>
        [DependOn("CurrentItems.IsEmpty")]
        [DependOn("CurrentItems.CurrentItem.IsAdding")]
        [DependOn("CurrentItems.CurrentItem.IsModifying")]
        [DependOn("CurrentItems.SelectionState")]
        [DependOn("CurrentItems.CurrentPosition")]
        public ViewCommand AddSecondaryPlotCommand =>
            GetValue(AddSecondaryPlotCommandProperty);

        /// <summary>
        /// Delegates to the instance check, so the enabling rule lives in CanAddSecondaryPlot.
        /// </summary>
        private static void AddSecondaryPlotCommandProperty_CanExecute(object sender, ViewCommandCanExecuteEventArgs<InputPlotModule> e)
        {
            e.CanExecute = e.EntityView.CanAddSecondaryPlot();
        }

        private bool CanAddSecondaryPlot()
        {
            // Disabled when the selection holds more than one item, when there is no current item,
            // or when the current item has full-level violations. It is also disabled when the
            // item is being added without being modified, when its crop is Undetached, or when the
            // list is empty. The null check comes before any dereference, and short-circuiting
            // keeps later tests from running on null. For example, a freshly added row (IsAdding
            // true, IsModifying false) keeps the command disabled.
            if ((base.CurrentItems.SelectedItems.Count > 1) ||
                (this.CurrentItems.CurrentItem == null) ||
                (this.CurrentItems.CurrentItem.HasPropertiesViolation(BusinessViolationLevel.Full)) ||
                ((this.CurrentItems.CurrentItem.IsAdding && !this.CurrentItems.CurrentItem.IsModifying) ||
                 ((this.CurrentItems.CurrentItem.PlotCrop != null && this.CurrentItems.CurrentItem.PlotCrop.AttachmentKind == AttachmentKind.Undetached) ||
                  this.CurrentItems.Count == 0)))
            {
                return false;
            }

            return true;
        }

        private static void AddSecondaryPlotCommandProperty_Execute(object sender, ViewCommandExecutedEventArgs<InputPlotModule> e)
        {
            // True only when the parameter is a MapTool asking for modal display and the module is
            // in map mode. A null or any other parameter gives false.
            bool showModal = e.Parameter is MapTool && ((MapTool)e.Parameter).ShowModal && e.EntityView.IsMapMode;
            e.EntityView.AddSecondaryOrIntermediate(PVPlotKinds.Secondary, showModal);
        }

        /// <summary>
        /// Access to AddPreviousUndersown plot
        /// </summary>
        [DependOn("CurrentItems.IsEmpty")]
        [DependOn("CurrentItems.CurrentItem.IsAdding")]
        [DependOn("CurrentItems.CurrentItem.IsModifying")]
        [DependOn("CurrentItems.SelectionState")]
        [DependOn("CurrentItems.CurrentPosition")]
        public ViewCommand AddPreviousUndersownPlotCommand =>
            GetValue(AddPreviousUndersownPlotCommandProperty);

        private static void AddPreviousUndersownPlotCommandProperty_CanExecute(object sender, ViewCommandCanExecuteEventArgs<InputPlotModule> e)
        {
            e.CanExecute = e.EntityView.CanAddPreviousUndersownPlot();
        }

        private bool CanAddPreviousUndersownPlot()
        {
            // Stricter than the secondary check on selection: exactly one item must be selected,
            // so an empty selection also disables it. There is no violation test here.
            if ((this.CurrentItems.SelectedItems.Count != 1) ||
                (this.CurrentItems.CurrentItem == null) ||
                ((this.CurrentItems.CurrentItem.IsAdding && !this.CurrentItems.CurrentItem.IsModifying) ||
                 ((this.CurrentItems.CurrentItem.PlotCrop != null && this.CurrentItems.CurrentItem.PlotCrop.AttachmentKind == AttachmentKind.Undetached) ||
                  this.CurrentItems.Count == 0)))
            {
                return false;
            }

            // Also disabled when the cycle already holds an owned plot of kind Undersown.
            if (this.CurrentPlots.Cast<PlotView>().ToList().Where(plot => plot.IsOwned && plot.PlotCrop != null && plot.PlotCrop.PVPlotKind == PVPlotKinds.Undersown).Any())
            {
                return false;
            }

            return true;
        }

        private static void AddPreviousUndersownPlotCommandProperty_Execute(object sender, ViewCommandExecutedEventArgs<InputPlotModule> e)
        {
            bool showModal = e.Parameter is MapTool && ((MapTool)e.Parameter).ShowModal && e.EntityView.IsMapMode;
            // Shares the creation path with secondary plots; only the requested kind differs.
            e.EntityView.AddSecondaryOrIntermediate(PVPlotKinds.Undersown, showModal);
        }

        private void AddSecondaryOrIntermediate(PVPlotKinds pvPlotKindToAdd, bool showModal)
        {
            // Trace plots cannot receive secondary or intermediate plots: a full-level business
            // violation is raised and nothing is added.
            if (this.CurrentItems.CurrentItem != null && this.CurrentItems.CurrentItem.IsTrace)
            {
                BusinessResult businessResult = new BusinessResult();
                businessResult.Violations.Add(BusinessErrorKindsPV.Undefined, BusinessViolationLevel.Full, ApplicationResources.Instance.GetString("Core.Parcels.Plot.Message.AddSecondaryIntermediateOnTraceError"));
                this.ThrowBusinessResult(businessResult);
                return;
            }

            // Runs before the new row exists.
            this.Manager.SaveExecutedDefault(this.CurrentItems);

            // Set just before Add or Insert and reset to default just after, so the requested kind
            // is visible only while the new row is being created.
            PVPlotKindToAdd = pvPlotKindToAdd;

            // Lowered while the row is inserted; CurrentPlots_CurrentChanged raises it again when
            // it finishes.
            this.IsCurrentCycleChanged = false;

            // First case: we are adding at the end
            if (this.CurrentItems.CurrentPosition == this.CurrentItems.FilteredCount - 1)
            {
                this.CurrentItems.Add();
            }
            else
            {
                // Second case put it just after the cycle
                int rowIndex = (this.CurrentItems.GroupDescriptions.Count != 0) ? this.CurrentItems.CurrentPosition : this.CurrentItems.CurrentPosition + 1;

                this.CurrentItems.Insert(rowIndex);
            }

            PVPlotKindToAdd = default(PVPlotKinds);

            // The modal opens only after the row has been added, so it shows the new plot.
            if (showModal)
            {
                this.OnShowModale(new ShowModaleEventArgs());
            }
        }

        /// <summary>
        /// Access to DeleteSecondaryPlot plot
        /// </summary>
        [DependOn("CurrentItems.IsEmpty")]
        public ViewCommand DeleteSecondaryPlotCommand =>
            GetValue(DeleteSecondaryPlotCommandProperty);

        private static void DeleteSecondaryPlotCommandProperty_CanExecute(object sender, ViewCommandCanExecuteEventArgs<InputPlotModule> e)
        {
            // Enabled whenever CurrentItems is not empty; the kind of the selected cycle plot is
            // not checked here.
            if (e.EntityView.CurrentItems.Count == 0)
            {
                e.CanExecute = false;
                return;
            }

            e.CanExecute = true;
        }

        private static void DeleteSecondaryPlotCommandProperty_Execute(object sender, ViewCommandExecutedEventArgs<InputPlotModule> e)
        {
            // The flag stays true for the whole DeletePlot call and is reset in finally, even when
            // DeletePlot throws. The plot deleted is the cycle list's current item, not the master
            // current item.
            e.EntityView.IsSecondaryDeleting = true;
            try
            {
                e.EntityView.DeletePlot((PlotView)e.EntityView.CurrentPlots.CurrentItem);
            }
            finally
            {
                e.EntityView.IsSecondaryDeleting = false;
            }
        }

        /// <summary>
        /// Access displayFertiCeilingInfo command.
        /// </summary>
        public ViewCommand DisplayFertiCeilingInfoCommand =>
            GetValue(DisplayFertiCeilingInfoCommandProperty);

        private static void DisplayFertiCeilingInfoCommandProperty_Execute(object sender, ViewCommandExecutedEventArgs<InputPlotModule> e)
        {
            // Opens the fertilizer ceiling summary for the master current plot only, restricted to
            // in-progress actions, with a single OK button.
            UIFormProxy<InputFertiCeilingSummaryFormProxy>.Instance.ShowDialog(true, new FertiCeilingParameters { PlotIds = new HashSet<Guid> { e.EntityView.CurrentItems.CurrentItem.Id }, ActionStatus = ActionStatuses.InProgress }, DialogHostButton.OK);
        }
        #endregion Properties

        #region Methods

        private void CurrentPlots_CurrentChanging(object sender, CurrentChangingEventArgs e)
        {
            // Cancel change CurrentPlots if validation errors.
            if (this.HasPropertiesViolation(BusinessViolationLevel.Full) && e.IsCancelable)
            {
                // Only cancelable changes are blocked; a non-cancelable change proceeds even when
                // full-level violations exist.
                e.Cancel = true;
            }
        }

        /// <summary>
        /// Synchronise the current item of the view with the current item of the list selected.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
        private void CurrentPlots_CurrentChanged(object sender, EventArgs e)
        {
            // Held false for the duration of the handler and set back to true at its end.
            this.IsCurrentCycleChanged = false;
            // FreezeDetailsNavigation blocks re-entry. Moving the master list can raise events
            // that lead back here, and while the flag is set the sync block is skipped. The
            // cycle-size check further down still runs.
            if (!FreezeDetailsNavigation)
            {
                FreezeDetailsNavigation = true;
                // Synchronise the current item of the view with the current item of the list selected.
                if (!this.IsMapModeChangedExec)
                {
                    // Skipped while a map mode change is executing. The master list follows only
                    // plots that are visible in it.
                    if (this.CurrentPlots.CurrentItem != null && this.CurrentPlots.CurrentItem != this.CurrentItems.CurrentItem)
                    {
                        if (((PlotView)this.CurrentPlots.CurrentItem).IsVisibleInMaster)
                        {
                            this.CurrentItems.MoveCurrentTo((PlotView)this.CurrentPlots.CurrentItem);
                        }
                    }
                }

                if (this.CurrentPlots.CurrentItem != null)
                {
                    // Matches by Id rather than by reference, setting the integer flag to 1 for
                    // the current plot and 0 for every other plot in the cycle.
                    foreach (PlotView plot in this.CurrentPlots)
                    {
                        if (plot.Id == ((PlotView)this.CurrentPlots.CurrentItem).Id)
                        {
                            plot.IsCurrentItem = 1;
                        }
                        else
                        {
                            plot.IsCurrentItem = 0;
                        }
                    }
                }

                // Move to main plot or secondary plot of the cycle.
                this.MoveToMainOrSecondaryPlot();
                // Released before the tab-rights property change is raised, so handlers of that
                // notification are not blocked by the guard.
                FreezeDetailsNavigation = false;
                this.RaisePropertyChanged("PACTabItemRightType");
            }

            // When the number of plots sharing the stored main plot id no longer equals
            // CurrentPlots.Count, a plot was added to or removed from the cycle, so the list is
            // rebuilt. Items without a crop are not counted.
            if (this.CurrentItems.Where(plot => plot.PlotCrop != null && plot.PlotCrop.MainPlotId == this._currentMainPlotId).ToList().Count != this.CurrentPlots.Count)
            {
                this.GetCurrentPlots();
            }

            this.IsCurrentCycleChanged = true;
        }

        /// <summary>
        /// Picks the plot to keep current after the rebuild. It takes the master current item when
        /// the cycle list has no PlotView current or the master item is being added, and otherwise
        /// the cycle's current plot.
        /// </summary>
        private void GetCurrentPlots()
        {
            PlotView currentPlot = null;

            if ((!(this.CurrentPlots.CurrentItem is PlotView)) || (this.CurrentItems.CurrentItem != null && this.CurrentItems.CurrentItem.IsAdding))
            {
                currentPlot = this.CurrentItems.CurrentItem;
            }
            else
            {
                currentPlot = this.CurrentPlots.CurrentItem as PlotView;
            }

            this.GetCurrentPlots(currentPlot);
        }

        private void GetCurrentPlots(PlotView newCurrentPlot)
        {
            // With no master current item, the cycle list is emptied and the view is set to null
            // and back to the same instance. This branch returns before newCurrentPlot is used.
            if (this.CurrentItems.CurrentItem == null)
            {
                ((List<PlotView>)this.CurrentPlots.SourceCollection).Clear();

                ExtendedListCollectionView m_CurrentPlots = this.CurrentPlots;
                this.CurrentPlots = null;
                this.CurrentPlots = m_CurrentPlots; 

                return;
            }

            // The cycle is rebuilt only when the master item's crop has a non-empty MainPlotId;
            // otherwise CurrentPlots keeps its previous contents.
            if (this.CurrentItems.CurrentItem.PlotCrop != null && this.CurrentItems.CurrentItem.PlotCrop.MainPlotId != Guid.Empty)
            {
                Guid mainPlotId = this.CurrentItems.CurrentItem.PlotCrop.MainPlotId;

                ((List<PlotView>)this.CurrentPlots.SourceCollection).Clear();
                if (mainPlotId != Guid.Empty)
                {
                    ((List<PlotView>)this.CurrentPlots.SourceCollection).AddRange(this.CurrentItems.Where(plot => plot.PlotCrop != null && plot.PlotCrop.MainPlotId == mainPlotId).OrderBy(plot => plot.PlotCrop.PVPlotKind).ThenBy(plot => plot.StartDate));
                    
                    // Stored for the size comparison in CurrentPlots_CurrentChanged and for
                    // GetMainPlot, which both depend on it matching the rebuilt list.
                    this._currentMainPlotId = mainPlotId;
                }

                // Every plot here has a crop because of the filter above. For perennial crops, a
                // start before the timeline start locks the start date, and an end after the
                // timeline end locks the end date. These flags are only set here, never cleared.
                foreach (PlotView plot in this.CurrentPlots)
                {
                    if (plot.PlotCrop.IsCropPerennial == 1)
                    {
                        if (DateHelper.IsLessThan(plot.StartDate, this.TimeLineStartDate))
                        {
                            plot.IsStartDateLocked = 1;
                        }

                        if (DateHelper.IsGreaterThan(plot.EndDate, this.TimeLineEndDate))
                        {
                            plot.IsEndDateLocked = 1;
                        }
                    }
                }

                // The source list was changed directly, so the view must be refreshed to show the
                // new order and contents.
                this.CurrentPlots.Refresh();
            }

            // The cycle selection moves only if the chosen plot belongs to the rebuilt cycle.
            if (this.CurrentPlots.Contains(newCurrentPlot))
            {
                this.CurrentPlots.MoveCurrentTo(newCurrentPlot);
            }

            // The master list follows only when the plot is visible in it and is not already
            // current there.
            if (newCurrentPlot.IsVisibleInMaster && this.CurrentItems.CurrentItem != newCurrentPlot)
            {
                this.CurrentItems.MoveCurrentTo(newCurrentPlot);
            }

            // Runs last so the sub-list is built from the final cycle contents and selection.
            this.GetCurrentMainAndSecondaryPlots();
        }

        /// <summary>
        /// Builds the main and secondary plots of the stored cycle, ordered by start date. It then
        /// selects the cycle's current plot when that plot is main or secondary, and otherwise the
        /// first main plot. A null current plot, or one without a crop, clears the sub-list. A crop
        /// with an empty MainPlotId leaves the sub-list untouched.
        /// </summary>
        private void GetCurrentMainAndSecondaryPlots()
        {
            List<PlotView> plots = null;
            List<PlotView> myList = null;
            PlotView mainPlot = null;

            if (this.CurrentPlots.CurrentItem != null && ((PlotView)this.CurrentPlots.CurrentItem).PlotCrop != null)
            {
                PlotView selectedPlot = (PlotView)this.CurrentPlots.CurrentItem;

                if (((PlotView)this.CurrentPlots.CurrentItem).PlotCrop.MainPlotId != Guid.Empty)
                {
                    if (this._currentMainPlotId != Guid.Empty)
                    {
                        // Dereferencing PlotCrop here relies on every CurrentPlots entry having
                        // been filtered to a non-null crop.
                        plots = this.CurrentPlots.Cast<PlotView>().Where(currentPlot => currentPlot.PlotCrop.MainPlotId == this._currentMainPlotId
                                                                                                     && (currentPlot.PlotCrop.PVPlotKind == PVPlotKinds.Main
                                                                                                     || currentPlot.PlotCrop.PVPlotKind == PVPlotKinds.Secondary)).OrderBy(currentPlot => currentPlot.StartDate).ToList();
                    }
                    else
                    {
                        plots = null;
                    }

                    ((List<PlotView>)this.CurrentMainAndSecondaryPlots.SourceCollection).Clear();

                    if (plots != null)
                    {
                        ((List<PlotView>)this.CurrentMainAndSecondaryPlots.SourceCollection).AddRange(plots);
                    }

                    if (plots != null && plots.Any())
                    {
                        // Because plots is ordered by StartDate, the main plot chosen is the
                        // earliest-starting plot of kind Main.
                        myList = plots.Where(currentPlot => currentPlot.PlotCrop.PVPlotKind == PVPlotKinds.Main).ToList();

                        if (myList.Any())
                        {
                            mainPlot = myList.First();
                        }

                        this.CurrentMainAndSecondaryPlots.Refresh();

                        if (this.CurrentPlots.CurrentItem != null)
                        {
                            // If the current plot is a main plot or a secondary plot
                            if (((PlotView)this.CurrentPlots.CurrentItem).PlotCrop.PVPlotKind == PVPlotKinds.Main || ((PlotView)this.CurrentPlots.CurrentItem).PlotCrop.PVPlotKind == PVPlotKinds.Secondary)
                            {
                                // Synchronise the current plot and the plot view.
                                if (this.CurrentMainAndSecondaryPlots != null && this.CurrentMainAndSecondaryPlots.Count > 0)
                                {
                                    this.CurrentMainAndSecondaryPlots.MoveCurrentTo(selectedPlot);
                                }

                                // Returning here stops the fallback below from overriding the
                                // user's main or secondary selection with the main plot.
                                return;
                            }
                        }

                        if (mainPlot != null)
                        {
                            this.CurrentMainAndSecondaryPlots.MoveCurrentTo(mainPlot);
                        }
                    }
                }
            }
            else
            {
                ((List<PlotView>)this.CurrentMainAndSecondaryPlots.SourceCollection).Clear();
                this.CurrentMainAndSecondaryPlots.Refresh();
            }
        }

        /// <summary>
        /// Looks up the master plot whose own Id equals the stored main plot id. It returns null
        /// when no id is stored or no such plot is in CurrentItems.
        /// </summary>
        private PlotView GetMainPlot() 
        {
            if (this._currentMainPlotId == Guid.Empty) 
            {
                return null;
            }

            return this.CurrentItems.FirstOrDefault(item => item.Id == this._currentMainPlotId);
        }

        #endregion Methods
    }
}
