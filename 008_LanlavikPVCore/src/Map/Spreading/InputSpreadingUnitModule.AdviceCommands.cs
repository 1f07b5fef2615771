/*
 * Manages the farm spreading advices behind the spreading unit input form and the commands that
 * depend on them. UpdateAdvice loads the spreading advices for the filter's farms into
 * _advicesByFarmId, chooses which close/unclose buttons are enabled, counts the open advices, then
 * re-evaluates input rights and refreshes the editing commands. The close and unclose commands
 * save pending edits first, update the first advice through the advice service and then call
 * UpdateAdvice again so the rights and counts match the new state. The same part also builds SPE
 * spreading surfaces from cached SPE kinds, opens the grouped input dialog for the current
 * selection and supplies printing rights and ids.
 */
namespace Lanlavik.PV.Core.Map.Spreading
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Globalization;
    using System.Linq;
    using System.Windows;
    using System.Windows.Threading;
    using Lanlavik;
    using Lanlavik.Data;
    using Lanlavik.IC.Common.Linq;
    using Lanlavik.PV.Common;
    using Lanlavik.PV.Common.Advice;
    using Lanlavik.PV.Common.BusinessFilter;
    using Lanlavik.PV.Common.List.Crop;
    using Lanlavik.PV.Common.List.Unit;
    using Lanlavik.PV.Common.Map.Config.Sheet;
    using Lanlavik.PV.Common.Map.Spreading;
    using Lanlavik.PV.Common.Parcels;
    using Lanlavik.PV.Common.Parcels.Plot;
    using Lanlavik.PV.Common.Right;
    using Lanlavik.PV.Common.Settings;
    using Lanlavik.PV.Common.Third.Farm;
    using Lanlavik.PV.Core.Advice;
    using Advice = Lanlavik.PV.Common.Advice.Advice;
    using Lanlavik.PV.Core.Map.Spreading.InputSpreadingUnit;
    using Lanlavik.PV.Core.Map.UIMapForm;
    using Lanlavik.PV.Core.Parcels.Plot;
    using Lanlavik.PV.Core.Settings;
    using Lanlavik.PV.Core.UIEntityForm;
    using Lanlavik.Rights;
    using Lanlavik.ServiceModel;
    using Lanlavik.Windows;
    using Lanlavik.Windows.Data;
    using Lanlavik.Windows.Data.PropertyDescription;
    using Lanlavik.Windows.Input;
    using Lanlavik.Windows.Rights;
    using FunctionManager = global::Lanlavik.Windows.Rights.FunctionManager;

    /// <summary>
    /// Input form of <see cref = "Lanlavik.PV.Common.Map.Spreading.SpreadingUnit"/>.
    /// </summary>
    public partial class InputSpreadingUnitModule : PVModule<SpreadingUnit, SpreadingUnitView>
    {
        #region Methods

        /// <summary>
        /// Appends one managed SPE spreading surface per SPE kind to the view, in the order of
        /// _speKinds, each starting with the view's Surface value. The kinds are loaded on the
        /// first call and kept in _speKinds for later calls.
        /// </summary>
        private void InitSPESpreadingSurfaces(SpreadingUnitView spreadingUnitView)
        {
            // Order is 1-based and follows the kind list: with three kinds the surfaces get 1, 2
            // and 3.
            int order = 1;

            if (_speKinds == null)
            {
                BusinessResult businessResult;
                _speKinds = ServiceProviderHelper<IInputPlotService>.Instance.LoadSPEKinds(out businessResult);
                spreadingUnitView.CheckBusinessResult(businessResult);
                // A null load leaves _speKinds null, so nothing is added now and the next call
                // tries the load again.
                if (_speKinds == null)
                {
                    return;
                }
            }

            foreach (var speKind in _speKinds)
            {
                var speSpreadingSurface = new SPESpreadingSurface();
                speSpreadingSurface.SPEKindName = speKind.Name;
                speSpreadingSurface.Order = order;
                speSpreadingSurface.SpreadingSurface = spreadingUnitView.Surface.Value;
                speSpreadingSurface.IsManaged = (short)YesNo.Yes;
                order++;

                spreadingUnitView.SPESpreadingSurfaces.AddEntity(speSpreadingSurface);
            }
        }

        /// <inheritdoc />
        protected override void IsMapModeChanged()
        {
            // Surface totals are recomputed only after the base class has handled the mode switch.
            base.IsMapModeChanged();
            InitializeSurfaceTotals();
        }

        /// <inheritdoc />
        public override void AfterModifyMapObject()
        {
            // Only units in CurrentItems whose map object is among ModifiedMapObjectIds are passed
            // on, and the SPE surfaces are updated for those units before the base processing
            // runs.
            var ids = CurrentItems.Where((spreadingUnit) => ModifiedMapObjectIds.Contains(spreadingUnit.MapObjectId)).ToList();
            _speSpreadingSurface.GeometryModified(ids);

            base.AfterModifyMapObject();
        }
        #endregion

        #region Properties

        /// <summary>
        /// Is the button "Compute the spreading plan" active.
        /// </summary>
        public static RightType ComputeSpreadingPlanRightType
        {
            // Depends only on whether the spreading plan tool is available: None when it is not,
            // Modification otherwise.
            get
            {
                if (!SpeToolHelper.IsSpreadingPlanToolAvailable())
                {
                    return RightType.None;
                }

                return RightType.Modification;
            }
        }

        /// <summary>
        /// Is the button "Update plot content" active.
        /// </summary>
        public static RightType UpdatePlotSpeRightType
        {
            // Depends only on whether the update plot SPE tool is available: None when it is not,
            // Modification otherwise.
            get
            {
                if (!SpeToolHelper.IsUpdatePlotSpeToolAvailable())
                {
                    return RightType.None;
                }

                return RightType.Modification;
            }
        }
        #endregion

        /// <summary>
        /// Gets or sets a value indicating whether the close advice button is enabled.
        /// </summary>
        public RightType CloseAdviceRightType
        {
            get
            {
                // Set by UpdateAdvice to Modification only when exactly one farm is loaded and its
                // advice is open or missing.
                return this.GetValue(CloseAdviceRightTypeProperty);
            }

            set
            {
                this.SetValue(CloseAdviceRightTypeProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the uncloseAdvice button is enabled.
        /// </summary>
        public RightType UncloseAdviceRightType
        {
            get
            {
                // Set by UpdateAdvice to Modification only when exactly one farm is loaded and its
                // advice exists and is closed.
                return this.GetValue(UncloseAdviceRightTypeProperty);
            }

            set
            {
                this.SetValue(UncloseAdviceRightTypeProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the closeUncloseAdvice button is enabled.
        /// </summary>
        public RightType CloseUncloseAdviceRightType
        {
            get
            {
                // Set by UpdateAdvice to Modification whenever the number of loaded farms is not
                // one, including zero.
                return this.GetValue(CloseUncloseAdviceRightTypeProperty);
            }

            set
            {
                this.SetValue(CloseUncloseAdviceRightTypeProperty, value);
            }
        }

        /// <summary>
        /// Indicates whether all of the active working sheets's farm spreading advice are open.
        /// </summary>
        public bool AreSpreadingAdvicesAllOpened
        {
            get
            {
                // Uses the count stored by the last UpdateAdvice, where a farm without an advice
                // counts as open. With no farms both this and AreSpreadingAdvicesAllClosed are
                // true, since 0 equals 0.
                return _advicesOpenedCount == _advicesByFarmId.Count;
            }
        }

        /// <summary>
        /// Indicates whether all of the active working sheets's farm spreading advice are closed.
        /// </summary>
        public bool AreSpreadingAdvicesAllClosed
        {
            get
            {
                // With two farms, one open and one closed, the count is 1, so neither this nor
                // AreSpreadingAdvicesAllOpened is true.
                return _advicesOpenedCount == 0;
            }
        }

        /// <summary>
        /// Gets whether the advice is opened for the specified farm.
        /// </summary>
        /// <param name="farmId">Farm identifier</param>
        /// <returns>True if the advice is opened, otherwise false.</returns>
        public bool IsAdviceOpen(Guid farmId)
        {
            Advice advice;
            // A farm absent from the dictionary, or present with a null advice, counts as open;
            // only an existing advice whose IsClosed is not No counts as closed.
            if (!_advicesByFarmId.TryGetValue(farmId, out advice))
            {
                // !!! The advice is not loaded... This sheet is not associated to a farm.
                return true;
            }
            else
            {
                return advice == null || advice.IsClosed == (short)YesNo.No;
            }
        }

        /// <summary>
        /// Updates the global spreading advice
        /// </summary>
        private void UpdateAdvice()
        {
            // Cleared first so that farms no longer in the filter do not stay in the dictionary.
            _advicesByFarmId.Clear();

            AdviceFilter advicesFilter = new AdviceFilter();

            // Advice of Spreading
            advicesFilter.AdviceKind = AdviceKind.SpreadingAdvice;

            // Active farms
            advicesFilter.DefaultFilterSettings = new DefaultFilterSettings();
            advicesFilter.DefaultFilterSettings.FarmIds = DefaultFilter.FarmIds;

            var advice = ServiceProviderHelper<IAdviceService>.Instance.LoadAdvices(advicesFilter);
            this.CheckBusinessResult(advice);

            AdviceCollection spreadingAdvices = advice.Value;
            // ToDictionary needs each loaded advice to have a distinct FarmId; a duplicate raises
            // an exception.
            Dictionary<Guid, Advice> advicesByFarmId = spreadingAdvices.ToDictionary(item => item.FarmId);

            // Each farm id of the filter is added with its loaded advice, or with null when the
            // service returned none for it.
            foreach (Guid farmId in DefaultFilter.FarmIds)
            {
                Advice farmAdvice;
                advicesByFarmId.TryGetValue(farmId, out farmAdvice);
                _advicesByFarmId.Add(farmId, farmAdvice);
            }

            // One farm gets the separate close and unclose buttons; any other count gets only the
            // combined button. For example, two farms give CloseUncloseAdviceRightType
            // Modification and None for the other two.
            if (_advicesByFarmId.Count == 1)
            {
                CloseUncloseAdviceRightType = RightType.None;
                Advice spreadingAdvice = _advicesByFarmId.Values.First();
                if ((spreadingAdvice == null) || spreadingAdvice.IsClosed == (short)YesNo.No)
                {
                    CloseAdviceRightType = RightType.Modification;
                    UncloseAdviceRightType = RightType.None;
                }
                else
                {
                    CloseAdviceRightType = RightType.None;
                    UncloseAdviceRightType = RightType.Modification;
                }
            }
            else
            {
                CloseUncloseAdviceRightType = RightType.Modification;
                CloseAdviceRightType = RightType.None;
                UncloseAdviceRightType = RightType.None;
            }

            // Counted after the dictionary is rebuilt, with IsAdviceOpen treating null advices as
            // open.
            _advicesOpenedCount = _advicesByFarmId.Keys.Count(farmId => IsAdviceOpen(farmId));
            // Rights are evaluated after the dictionary and open count are rebuilt, and the
            // commands are refreshed last so they pick up the new rights.
            InputRightType = EvalInputRightType();
            GroupedInputRightType = EvalGroupedSpreadingUnitRightType();
            RefreshCommands();
        }

        /// <summary>
        /// Refreshes the map editing, delete and grouped input commands.
        /// </summary>
        private void RefreshCommands()
        {
            DeleteCommand.Refresh();
            AddMapObjectCommand.Refresh();
            CreateHoleCommand.Refresh();
            CutCommand.Refresh();
            DeleteHoleCommand.Refresh();
            MergeCommand.Refresh();
            ModifyMapObjectCommand.Refresh();
            MoveCommand.Refresh();
            GroupedInputCommand.Refresh();
        }

        #region  CloseAdviceCommand

        /// <summary>
        /// The command to close the current active farm spreading advice (who are be associated to active sheets).
        /// </summary>
        public ViewCommand CloseAdviceCommand
        {
            get
            {
                return this.GetValue(CloseAdviceCommandProperty);
            }
        }

        /// <summary>
        /// Saves pending edits first and stops if the save fails. The first dictionary entry is
        /// used, matching UpdateAdvice, which enables this button only when one farm is loaded.
        /// </summary>
        private static void CloseAdviceCommandProperty_Execute(object sender, ViewCommandExecutedEventArgs<InputSpreadingUnitModule> e)
        {
            InputSpreadingUnitModule spreadingUnitController = e.EntityView;

            // Saving before close advice
            if (!spreadingUnitController.Save(false))
            {
                // Problem during the save.
                return;
            }

            // First requires the dictionary to be non-empty.
            Advice advice = spreadingUnitController._advicesByFarmId.Values.First();
            // A farm without an advice only gets a warning; no advice is created here.
            if (advice == null)
            {
                DialogBox.Warning("Core.Map.Spreading.SpreadingUnit.CloseWarning");
                return;
            }

            LookupFarm farm = spreadingUnitController.GetLookupFarm(advice.FarmId);

            if (DialogBox.Confirm("Core.Map.Spreading.SpreadingUnit.CloseConfirm", farm.Name) == MessageBoxResult.OK)
            {
                try
                {
                    Hourglass.StartWait();

                    // The result is checked before UpdateAdvice reloads the advice state, rights
                    // and command states.
                    spreadingUnitController.CheckBusinessResult(CloseAdvice(advice));
                    spreadingUnitController.UpdateAdvice();
                }
                finally
                {
                    // Runs in finally so the wait cursor is cleared even when closing or reloading
                    // throws.
                    Hourglass.StopWait();
                }
            }
        }

        /// <summary>
        /// Close a spreading advice
        /// </summary>
        private static BusinessResult CloseAdvice(Advice advice)
        {
            // Changes the given Advice object in place before sending it: local current time as
            // closing date, closed flag set, and the current user's ThirdId. It is sent as a
            // one-item collection at AdviceOnly level.
            advice.ClosingDate = DateTime.Now;
            advice.IsClosed = (int)YesNo.Yes;
            advice.ThirdId = ((UserInfoFunction)FunctionManager.Instance.GetFunction("UserInfos")).ThirdId;
            return ServiceProviderHelper<IAdviceService>.Instance.UpdateAdvice(new AdviceCollection { advice }, AdviceInfoLevel.AdviceOnly);
        }

        #endregion

        #region  UncloseAdviceCommand

        /// <summary>
        /// The command to Unclose the active farm spreading advice (who are be associated to active sheets).
        /// </summary>
        public ViewCommand UncloseAdviceCommand
        {
            get
            {
                return this.GetValue(UncloseAdviceCommandProperty);
            }
        }

        /// <summary>
        /// Same order as the close command: save, change the first advice, check the result, then
        /// reload through UpdateAdvice. UpdateAdvice enables this button only when one farm is
        /// loaded and its advice exists and is closed.
        /// </summary>
        private static void UncloseAdviceCommandProperty_Execute(object sender, ViewCommandExecutedEventArgs<InputSpreadingUnitModule> e)
        {
            InputSpreadingUnitModule spreadingUnitController = e.EntityView;

            // Saving before unclose advice
            if (!spreadingUnitController.Save(false))
            {
                // Problem during the save.
                return;
            }

            Advice advice = spreadingUnitController._advicesByFarmId.Values.First();

            try
            {
                Hourglass.StartWait();

                spreadingUnitController.CheckBusinessResult(UncloseAdvice(advice));
                spreadingUnitController.UpdateAdvice();
            }
            finally
            {
                // Runs in finally so the wait cursor is cleared even when the update throws.
                Hourglass.StopWait();
            }
        }

        /// <summary>
        /// unclose a spreading advice.
        /// </summary>
        private static BusinessResult UncloseAdvice(Advice advice)
        {
            // Clears the closing date and resets the closed flag; ThirdId keeps whatever value it
            // had.
            advice.ClosingDate = null;

            advice.IsClosed = (int)YesNo.No;
            return ServiceProviderHelper<IAdviceService>.Instance.UpdateAdvice(new AdviceCollection { advice }, AdviceInfoLevel.AdviceOnly);
        }

        #endregion

        #region CloseUncloseAdviceCommand

        /// <summary>
        /// The commad to close a unclose advice
        /// </summary>
        public ViewCommand CloseUncloseAdviceCommand
        {
            get
            {
                return this.GetValue(CloseUncloseAdviceCommandProperty);
            }
        }

        /// <summary>
        /// Only shows a warning; no advice is changed by this command.
        /// </summary>
        private static void CloseUncloseAdviceCommandProperty_Execute(object sender, ViewCommandExecutedEventArgs<InputSpreadingUnitModule> e)
        {
            DialogBox.Warning("Core.Map.Spreading.SpreadingUnit.CloseUncloseWarning");
        }
        #endregion

        /// <summary>
        /// Gets the command to open the grouped spreading unit input form.
        /// </summary>
        public ViewCommand GroupedInputCommand
        {
            get
            {
                return this.GetValue(GroupedInputCommandProperty);
            }
        }

        /// <summary>
        /// Builds a filter from the current selection, shows the grouped input dialog modally, and
        /// on OK reloads the active sheet and updates the selection.
        /// </summary>
        private static void GroupedInputCommandProperty_Execute(object sender, ViewCommandExecutedEventArgs<InputSpreadingUnitModule> e)
        {
            GroupedSpreadingUnitFilter filter = new GroupedSpreadingUnitFilter();
            // SelectedIds is also read by the deferred refresh below to pick the items to
            // reselect.
            filter.SelectedIds = new HashSet<Guid>(e.EntityView.CurrentItems.SelectedItems.Select(item => item.Id));
            filter.SpreadingUnitToInitialize = new GroupedSpreadingUnit();

            // The HashSet drops duplicates: three selected units on two farms give two farm ids.
            HashSet<Guid> farmIds = new HashSet<Guid>(e.EntityView.CurrentItems.SelectedItems.Select(item => item.FarmId));
            filter.FarmIds = farmIds;

            // Units with a null or empty city id add nothing to the city set.
            HashSet<string> cityIds = new HashSet<string>(
                e.EntityView.CurrentItems.SelectedItems.Where(item => !StringHelper.IsNullOrEmpty(item.CityId)).Select(item => item.CityId));
            filter.CityIds = cityIds;
            using (var input = new InputGroupedSpreadingUnitForm(filter))
            {
                input.Title = CalculateInputGroupedTitle(e.EntityView.CurrentItems.SelectedItems, ((ISurfaceProvider)e.EntityView.CurrentModule).SurfaceLookupUnit.Symbol);

                if (input.ShowDialog() == DialogResult.OK)
                {
                    // BeginInvoke on the current thread's dispatcher queues the refresh, so it
                    // runs after this handler and the using block have finished.
                    Dispatcher.CurrentDispatcher.BeginInvoke(
                    new Action(() =>
                    {
                        // Reloads data for the active sheet only.
                        e.EntityView.RefreshData(null, e.EntityView.LookupActiveSheet.Yield().ToList(), true, false, false);
                        // Passes the reloaded items whose ids were in the filter's selection, and
                        // the selected items that were not, to UpdateSelection.
                        e.EntityView.CurrentItems.UpdateSelection(
                            e.EntityView.CurrentItems.Where(item => filter.SelectedIds.Contains(item.Id)),
                            e.EntityView.CurrentItems.SelectedItems.Where(item => !filter.SelectedIds.Contains(item.Id)));
                    }));
                }
            }
        }

        /// <summary>
        /// Calculates the input grouped spreading unit form's title.
        /// </summary>
        /// <param name="selectedItems">The selected items.</param>
        /// <param name="surfaceUnitSymbol">The current surface unit symbol.</param>
        /// <returns>A title.</returns>
        private static string CalculateInputGroupedTitle(ReadOnlyObservableCollection<SpreadingUnitView> selectedItems, string surfaceUnitSymbol)
        {
            // Exactly one selected unit uses the singular title key; any other count, zero
            // included, uses the plural key.
            int selectedCount = selectedItems.Count;
            string resourceKey = string.Empty;
            if (selectedCount == 1)
            {
                resourceKey = "Core.Map.Spreading.InputGroupedSpreadingUnitForm.FormTitleSingleSelection";
            }
            else
            {
                resourceKey = "Core.Map.Spreading.InputGroupedSpreadingUnitForm.FormTitle";
            }

            // The title shows the sum of PlanSurface over the selection, rounded to the decimal
            // count configured for the spreading plot kind.
            decimal surface = selectedItems.Sum(item => item.PlanSurface.Value);
            // Finds the surface unit setting whose PlotKindId equals the integer parsed from the
            // spreading plot kind's string value.
            PlotKindSurfaceUnit unit = SettingsManager.GetSettings<UnitSettings>().PlotKindSurfaceUnitCollection.FirstOrDefault(item => item.PlotKindId == Convert.ToInt32(EnumHelperPV.StringValueOf(PlotKindSurfaceUnitType.Spreading), CultureInfo.CurrentCulture));
            // Number of decimals; stays 0 when no matching unit setting exists, so the surface is
            // rounded to a whole number.
            int mask = 0;
            if (unit != null)
            {
                mask = unit.DecimalNumber;
            }

            surface = Lanlavik.Math.Round(Lanlavik.Math.RoundKind.Default, surface, mask);
            // The formatted title is padded with two spaces on each side.
            return "  " + ApplicationResources.Instance.GetString(resourceKey, selectedCount, surface, surfaceUnitSymbol) + "  ";
        }

        #region PrintCommand

        /// <summary>
        /// Gets local spreading unit printing right.
        /// </summary>
        [DependOn("CurrentItems.IsEditing")]
        public RightType SpreadingUnitPrintingRightType
        {
            // Modification while CurrentItems is in any edit state, Consultation otherwise; the
            // DependOn attribute ties change notification to CurrentItems.IsEditing.
            get
            {
                if (this.CurrentItems.EditState != EditState.Nothing)
                {
                    return RightType.Modification;
                }

                return RightType.Consultation;
            }
        }


        #endregion

        /// <summary>
        /// Anticipation of active filter loading.
        /// </summary>
        public void InitializeFilter()
        {
            // The _isFilterLoaded flag makes LoadFilter run at most once per module, so calling
            // this before a load keeps BeforeLoadData from loading the filter again.
            if (!_isFilterLoaded)
            {
                this.BusinessFilterModule.LoadFilter();
                _isFilterLoaded = true;
            }
        }

        /// <inheritdoc />
        protected override void BeforeLoadData()
        {
            base.BeforeLoadData();
            // The filter is loaded after the base preparation has run and before the data itself
            // is loaded.
            InitializeFilter();
        }

        /// <summary>
        /// Gets the selected ids of spreading units. If there is no selection, gets all ids.
        /// </summary>
        /// <returns>The ids.</returns>
        public List<Guid> PrintingSelectedIds()
        {
            // Starts from all items and switches to the selection when it is non-empty. Either
            // way, only items visible in the master list that are not traces are kept: selecting
            // three items, one of them a trace, gives two ids.
            IEnumerable<SpreadingUnitView> data = CurrentItems;
            if (CurrentItems.SelectedItems.Count != 0)
            {
                data = CurrentItems.SelectedItems;
            }

            return data.Where(item => item.IsVisibleInMaster && !item.IsTrace).Select(item => item.Id).ToList();
        }
    }
}
