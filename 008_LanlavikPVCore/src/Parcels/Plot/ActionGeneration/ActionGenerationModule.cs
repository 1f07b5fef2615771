/*
 * Copies the actions of a chosen reference plot onto the plots selected in an InputPlotModule. The
 * constructor builds the parameter entity from the selected plot ids, fills the lookup caches, and
 * attaches the lookup-filter and property-change handlers. The fields are filled in order: harvest
 * year, then farm, then reference plot. A change to any of them calls Clear to reset the fields
 * that depend on it, and choosing a reference plot loads that plot's action summaries and proposes
 * a shifted starting date. Changing the starting date recomputes a day offset that moves every
 * reference action. On save, the selected action ids go to the generation service in batches of
 * 50, and the merged result is traced and reported to the user.
 */
using Lanlavik.Data;
using Lanlavik.Diagnostics.Tracing;
using Lanlavik.IC.Common.Linq;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Action.Generation;
using Lanlavik.PV.Common.List.HarvestYear;
using Lanlavik.PV.Common.List.Operation;
using Lanlavik.PV.Common.List.Unit;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.PV.Common.Supply;
using Lanlavik.PV.Common.Third.Farm;
using Lanlavik.PV.Core.Action;
using Lanlavik.PV.Core.List.HarvestYear;
using Lanlavik.PV.Core.List.Operation;
using Lanlavik.PV.Core.List.Unit;
using Lanlavik.PV.Core.Parcels.Plot.InputPlot;
using Lanlavik.PV.Core.Supply;
using Lanlavik.PV.Core.Third.Farm;
using Lanlavik.Rights;
using Lanlavik.ServiceModel;
using Lanlavik.Windows;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.PropertyDescription;
using Lanlavik.Windows.Input;
using Lanlavik.Windows.Lookups;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;

namespace Lanlavik.PV.Core.Parcels.Plot.ActionGeneration
{
    /// <summary>
    /// Module de gestion de la view <see cref="ActionGenerationParameterView">ActionGenerationParameterView</see>
    /// </summary>
    public class ActionGenerationModule : UIItemModule<ActionGenerationParameter, ActionGenerationParameterView>
    {
        #region Variables

        /// <summary>
        /// Input plot module whose selected plots are the targets of generation. Several helpers
        /// read SelectedItems.First(), so they assume at least one plot is selected.
        /// </summary>
        private readonly InputPlotModule _inputPlotModule;

        #endregion

        #region Properties

        /// <summary>
        /// Returns Update once a starting date exists and Read while it is null. Before a reference
        /// plot with actions has been loaded, the date stays read-only.
        /// </summary>
        [DependOn("CurrentItem.StartingActionDate")]
        public RightType StartingActionDateOverrideRightType
        {
            get
            {
                if (CurrentItem.StartingActionDate.HasValue)
                    return RightType.Update;

                return RightType.Read;
            }
        }

        #endregion

        #region Constructors
        /// <summary>
        /// Constructeur de <see cref="ActionGenerationModule"/>
        /// </summary>
        public ActionGenerationModule(InputPlotModule module)
        {
            _inputPlotModule = module;
            InitializeCaches();

            var currentItem = new ActionGenerationParameter();
            // The ids of the selected plots are stored as SrcPlotIds. On save they are passed to
            // HasAction and to Generate as the plots that receive the actions.
            currentItem.SrcPlotIds = _inputPlotModule.CurrentItems.SelectedItems.Select(i => i.Id).ToList();
            // Each lookup gets its filter from one of the Initialize handlers below, so the
            // harvest year, farm and plot lists are narrowed to the current selection.
            LookupHarvestYearModule.LookupEvents[ActionGenerationParameterView.HarvestYearIdProperty].Initialize += ActionGenerationModule_InitializeLookupHarvestYear;
            LookupFarmModule.LookupEvents[ActionGenerationParameterView.FarmIdProperty].Initialize += ActionGenerationModule_InitializeLookupFarm;
            LookupPlotModule.LookupEvents[ActionGenerationParameterView.ReferencePlotIdProperty].Initialize += ActionGenerationModule_InitializeLookupPlot;
            // These Changed handlers form the cascade. Each one clears the fields that depend on
            // the edited one before it recomputes anything.
            ActionGenerationParameterView.HarvestYearIdProperty.Changed += HarvestYearIdProperty_Changed;
            ActionGenerationParameterView.FarmIdProperty.Changed += FarmIdProperty_Changed;            
            ActionGenerationParameterView.ReferencePlotIdProperty.Changed += ReferencePlotIdProperty_Changed;  
            ActionGenerationParameterView.StartingActionDateProperty.Changed += StartingActionDateProperty_Changed;
            // Save runs the generation, and PreviewCommandCanExecute keeps Ok disabled until some
            // reference action is selected.
            Manager.SaveExecuted += Manager_SaveExecuted;
            Manager.PreviewCommandCanExecute += Manager_PreviewCommandCanExecute;
            // The entity is assigned only after every handler has been attached.
            CurrentEntity = currentItem;
        }

        /// <summary>
        /// Preloads harvest years (visible only), the farms of the first selected plot's farm
        /// group, project operations, and project and user units, all at maximum loading level. The
        /// results are merged into a local BusinessResult.
        /// </summary>
        private void InitializeCaches()
        {
            var result = new BusinessResult();
            result.Merge(InstanceFor<LookupHarvestYearDataProvider>(LookupHarvestYearDataProvider.ApplicationDescription).GetEntities(new LookupHarvestYearFilter { GetOnlyVisible = true, LoadingLevel = LoadingLevel.Max}));
            result.Merge(InstanceFor<LookupFarmDataProvider>(LookupFarmDataProvider.Description).GetEntities(new LookupFarmFilter { FarmGroupIds = GetFarmGroupIds(), LoadingLevel = LoadingLevel.Max }));
            result.Merge(InstanceFor<LookupOperationDataProvider>(LookupOperationDataProvider.Description).GetEntities(new LookupOperationFilter { LoadingLevel = LoadingLevel.Max, DataKinds = DataKinds.IsisProject }));
            result.Merge(InstanceFor<LookupUnitDataProvider>(LookupUnitDataProvider.ApplicationDescription).GetEntities(new LookupUnitFilter { LoadingLevel = LoadingLevel.Max, DataKinds = DataKinds.IsisProject | DataKinds.User }));
        }

        /// <summary>
        /// Clear(..., true) first resets the day offset to 0. If the date did not actually change,
        /// the method returns there and the offset stays 0.
        /// </summary>
        private void StartingActionDateProperty_Changed(object sender, UpdatablePropertyChangedEventArgs<ActionGenerationParameter, ActionGenerationParameterView, DateTime?> e)
        {
            Clear(false, false, false, false, true);

            if (e.CurrentValue == e.OldValue)
                return;

            // Recomputes only when reference actions are loaded and both the new starting date and
            // the earliest reference date are known.
            if (CurrentItem.ReferenceActions != null && CurrentItem.ReferenceActions.Any()
                && CurrentItem.StartingActionDate.HasValue && CurrentItem.StartingDateFirstAction.HasValue)
            {
                // The offset is a fractional day count. For example, a new date ten days after the
                // earliest reference action gives 10, and every action's NewStartingDate then
                // moves 10 days.
                CurrentItem.OffsetStartingDateAction = (CurrentItem.StartingActionDate.Value - CurrentItem.StartingDateFirstAction.Value).TotalDays;

                foreach (var i in CurrentItem.ReferenceActions)
                {
                    i.NewStartingDate = i.StartingDate.AddDays(CurrentItem.OffsetStartingDateAction);
                }

                // A Set trigger shows the first listed action's new date in semibold; any other
                // trigger shows it in normal weight. The first listed action is not necessarily
                // the earliest one.
                if (e.PropertyChangeTrigger == PropertyChangeTrigger.Set)
                {
                    CurrentItem.ReferenceActions.First().NewStartingDateFontWeight = FontWeights.SemiBold;
                }
                else
                {
                    CurrentItem.ReferenceActions.First().NewStartingDateFontWeight = FontWeights.Normal;
                }
            }
        }

        /// <summary>
        /// Clears the loaded actions, both dates and the day offset before anything else. Nothing
        /// is loaded unless a plot, a harvest year and a farm are all set.
        /// </summary>
        private void ReferencePlotIdProperty_Changed(object sender, UpdatablePropertyChangedEventArgs<ActionGenerationParameter, ActionGenerationParameterView, Guid> e)
        {
            Clear(false, false, false, true, true);

            if (GuidHelper.IsNullOrEmpty(e.CurrentValue))
                return;

            if (GuidHelper.IsNullOrEmpty(CurrentItem.HarvestYearId) || GuidHelper.IsNullOrEmpty(CurrentItem.FarmId))
                return;

            List<ActionSummary> referenceActions = null;

            // Users with rights on all actions get every action of the plot. Other users get only
            // the actions tied to their current third-user id.
            if (InputActionModule.GetHasRightOnAllActions())
            {
                referenceActions = ServiceProviderHelper<ILoadParcelsService>.Instance.LoadActionSummaries(
                e.CurrentValue, CurrentItem.HarvestYearId, null).Value.ToList();
            }
            else
            {
                referenceActions = ServiceProviderHelper<ILoadParcelsService>.Instance.LoadActionSummaries(
                e.CurrentValue, CurrentItem.HarvestYearId, PVContextManager.GetCurrentThirdUserId()).Value.ToList();
            }

            if (referenceActions != null && referenceActions.Any())
            {
                // Supplies referenced by the loaded actions are fetched by id into the supply
                // lookup, limited to four categories and to project data. Any errors go through
                // CheckBusinessResult.
                if (referenceActions.Any(i => i.Supplies != null))
                {
                    var filter = new LookupSupplyFilter
                    {
                        IdsToLoad = new HashSet<Guid>(referenceActions.Where(i => i.Supplies != null).SelectMany(i => i.Supplies).Select(i => i.SupplyId)),
                        LoadingLevel = LoadingLevel.Basic, DataKinds = DataKinds.IsisProject,
                        SupplyCategories = SupplyCategories.Brancement| SupplyCategories.Fertilizer | SupplyCategories.FermentedManure | SupplyCategories.SeedTreatment,
                    };
                    var lookupSupplyResult = InstanceFor<LookupSupplyDataProvider>(LookupSupplyDataProvider.Description).GetEntities(filter);
                    CheckBusinessResult(lookupSupplyResult);
                }

                // The list is stored without flagging an edit, and every action starts selected.
                // This satisfies the Ok-enabling rule at once.
                CurrentItem.SetValueWithoutEdit(ActionGenerationParameterView.ReferenceActionsProperty, referenceActions);
                CurrentItem.ReferenceActions.SelectAll();

                // Both dates come from the earliest action by StartingDate. The proposed starting
                // date adds OfftSetHarvestYear whole years, so an offset of 1 moves the earliest
                // date to the same day one year later.
                CurrentItem.StartingDateFirstAction = referenceActions.OrderBy(i => i.StartingDate).First().StartingDate;
                CurrentItem.StartingActionDate = referenceActions.OrderBy(i => i.StartingDate).First().StartingDate.AddYears(CurrentItem.OfftSetHarvestYear);
            }
        }

        /// <summary>
        /// A new farm invalidates the reference plot, its actions and the day offset. The
        /// harvest-year offset is kept because it does not depend on the farm.
        /// </summary>
        private void FarmIdProperty_Changed(object sender, UpdatablePropertyChangedEventArgs<ActionGenerationParameter, ActionGenerationParameterView, Guid> e)
        {
            Clear(false, false, true, true, true);
        }

        /// <summary>
        /// A new harvest year resets its year offset and everything downstream. When the new id is
        /// empty, no new offset is computed.
        /// </summary>
        private void HarvestYearIdProperty_Changed(object sender, UpdatablePropertyChangedEventArgs<ActionGenerationParameter, ActionGenerationParameterView, Guid> e)
        {
            Clear(true, false, true, true, true);

            if (GuidHelper.IsNullOrEmpty(e.CurrentValue))
                return;

            // The year offset is the destination YearId (the first selected plot's harvest year)
            // minus the chosen source YearId. A destination one year after the source gives 1.
            CurrentItem.OfftSetHarvestYear = InstanceFor<LookupHarvestYearDataProvider>(LookupHarvestYearDataProvider.ApplicationDescription).GetEntity(_inputPlotModule.CurrentItems.SelectedItems.First().PlotDescription.HarvestYearId).YearId - InstanceFor<LookupHarvestYearDataProvider>(LookupHarvestYearDataProvider.ApplicationDescription).GetEntity(CurrentItem.HarvestYearId).YearId;
        }

        private void ActionGenerationModule_InitializeLookupHarvestYear(object sender, InitializeLookupModuleEventArgs<LookupHarvestYearFilter> e)
        {
            // Limits the harvest-year lookup to visible years, matching the cache preload in
            // InitializeCaches.
            e.Params.LoadingLevel = LoadingLevel.Max;
            e.Params.GetOnlyVisible = true;
        }

        private void ActionGenerationModule_InitializeLookupFarm(object sender, InitializeLookupModuleEventArgs<LookupFarmFilter> e)
        {
            // Limits the farm lookup to the farm group of the first selected plot.
            e.Params.FarmGroupIds = GetFarmGroupIds();          
            e.Params.LoadingLevel = LoadingLevel.Max;
        }


        /// <summary>
        /// Reference plot candidates come from the chosen harvest year and include logical and
        /// physical plots. When the first selected plot's crop has a species, candidates are also
        /// limited to that botanical species.
        /// </summary>
        private void ActionGenerationModule_InitializeLookupPlot(object sender, InitializeLookupModuleEventArgs<LookupPlotFilter> e)
        {
            e.Params.FarmIds = GetFarmIds();
            e.Params.HarvestYearIds = new List<Guid> { CurrentItem.HarvestYearId };
            e.Params.LoadingLevel = LoadingLevel.Max;
            e.Params.PVPlotKinds = PVPlotKinds.LogicalPlot | PVPlotKinds.PhysicalPlot;

            if (GetBotanicalSpecyId().HasValue)
            {
                e.Params.BotanicalSpeciesIds = new List<Int32> { GetBotanicalSpecyId().Value };
            }

            e.Params.DisplayPlotKindColumn = true;
            e.Params.DisplayIsletNameColumn = false;
            e.Params.DisplayIsletCodeColumn = true;
            e.Params.DisplayIsletCodeRoColumn = false;
            e.Params.DisplayCropNameColumn = true;
            e.Params.DisplaySoilKindColumn = true;
            e.Params.DisplayVarietyNameColumn = true;
            // This later assignment replaces the list from GetFarmIds, so the lookup shows only
            // plots of the chosen farm.
            e.Params.FarmIds = new List<Guid> { CurrentItem.FarmId };
        }

        /// <summary>
        /// Each flag clears one group of fields. The referenceActions flag also nulls both dates
        /// and zeroes the day offset, while startingDate zeroes only the day offset.
        /// </summary>
        private void Clear(bool harvestYear, bool farm, bool referencePlot, bool referenceActions, bool startingDate)
        {
            if (harvestYear)
                CurrentItem.OfftSetHarvestYear = 0;

            if (farm)
                CurrentItem.FarmId = Guid.Empty;

            if (referencePlot)
                CurrentItem.ReferencePlotId = Guid.Empty;

            if (referenceActions)
            {
                CurrentItem.SetValueWithoutEdit(ActionGenerationParameterView.ReferenceActionsProperty, null);
                CurrentItem.StartingDateFirstAction = null;
                CurrentItem.StartingActionDate = null;
                CurrentItem.OffsetStartingDateAction = 0;
            }


            if (startingDate)
                CurrentItem.OffsetStartingDateAction = 0;
        }

        /// <summary>
        /// Returns the botanical species of the first selected plot's crop. A null result means the
        /// plot lookup applies no species filter.
        /// </summary>
        private int? GetBotanicalSpecyId()
        {
            return _inputPlotModule.CurrentItems.SelectedItems.First().PlotCrop.BotanicalSpeciesId;
        }

        private List<Guid> GetFarmIds()
        {
            // Distinct farm ids across all selected plots, so several plots of one farm give a
            // single id.
            return _inputPlotModule.CurrentItems.SelectedItems.Select(i => i.PlotDescription.FarmId).Distinct().ToList();
        }

        private List<Guid> GetFarmGroupIds()
        {
            // Only the first selected plot's farm group is used, even when several plots are
            // selected.
            return new List<Guid>() { _inputPlotModule.CurrentItems.SelectedItems.First().FarmGroupId };
        }

        private void Manager_PreviewCommandCanExecute(object sender, PreviewCommandEventArgs e)
        {
            // Only the Ok command is affected. It needs a current item with a loaded action list
            // that has at least one selected action.
            if (e.Command.Equals(UICommands.Ok))
            {
                e.CanExecute = true;

                if (CurrentItem == null || CurrentItem.ReferenceActions == null || CurrentItem.ReferenceActions.SelectedItems.Count == 0)
                {
                    e.CanExecute = false;
                }
            }
        }

        /// <summary>
        /// When the target plots already have actions, the user is asked before anything runs.
        /// Answering No reports success and generates nothing.
        /// </summary>
        private void Manager_SaveExecuted(object sender, ExecutedEventArgs e)
        {
            if (ServiceProviderHelper<ILoadParcelsService>.Instance.HasAction(CurrentItem.SrcPlotIds).Value)
            { 
                 var msg = DialogBox.ShowMessage(ApplicationResources.Instance.GetString("Core.Parcels.Plot.ActionGeneration.PlotsHaveAlreadyActions"), MessageBoxButton.YesNo);

                if (msg == MessageBoxResult.No)
                {
                    e.Success = true;
                    return;
                }
            }

            // The accumulator starts with an empty error list so that each batch's error ids can
            // be appended.
            var cBusinessResult = new BusinessResult<ActionGenerationResult>();
            cBusinessResult.Value = new ActionGenerationResult();
            cBusinessResult.Value.ErrorActionIds = new List<Guid>();

            // Selected ids are sent 50 per call with the same plots and day offset. For example,
            // 120 selected actions make three calls, of 50, 50 and 20 ids.
            foreach (var batch in CurrentItem.ReferenceActions.SelectedItems.Select(i => i.Id).Batch(50))
            {
                var businessResult = ServiceProviderHelper<IInputActionService>.Instance.Generate(CurrentItem.SrcPlotIds, CurrentItem.ReferencePlotId, batch.ToList(), CurrentItem.OffsetStartingDateAction);

                cBusinessResult.Merge(businessResult);
                cBusinessResult.Value.ErrorActionIds.AddRange(businessResult.Value.ErrorActionIds);

                // HasCut is accumulated as a logical OR, so one batch reporting a cut marks the
                // whole run.
                if (businessResult.Value.HasCut)
                {
                    cBusinessResult.Value.HasCut = cBusinessResult.Value.HasCut || businessResult.Value.HasCut;
                }
            }

            CheckBusinessResult(cBusinessResult);

            #region Tracking

            // The trace is sent whether or not generation succeeded.
            SendTrace();

            #endregion

            if (cBusinessResult.IsSuccess)
            {
                var sb = new StringBuilder();
                sb.AppendLine(ApplicationResources.Instance.GetString("Core.Parcels.Plot.ActionGeneration.CuttingActionFinish"));


                // The cut and error notices are appended only when they apply, after the
                // completion line.
                if (cBusinessResult.Value.HasCut || cBusinessResult.Value.ErrorActionIds.Any())
                {
                    if (cBusinessResult.Value.HasCut)
                    {
                        sb.AppendLine(ApplicationResources.Instance.GetString("Core.Parcels.Plot.ActionGeneration.CuttingAction"));
                    }

                    if (cBusinessResult.Value.ErrorActionIds.Any())
                    {
                        sb.AppendLine(ApplicationResources.Instance.GetString("Core.Parcels.Plot.ActionGeneration.CuttingActionError"));
                    }

                }

                // Removes the trailing line break added by the last AppendLine, which is two
                // characters ("\r\n") on Windows.
                sb.Remove(sb.Length - 2, 2);
                DialogBox.ShowMessage(sb.ToString(), MessageBoxButton.OK);

                // Sets the Actions property of the input module's current plot to null without
                // flagging an edit.
                _inputPlotModule.CurrentItems.CurrentItem.SetValueWithoutEdit(PlotView.ActionsProperty, null);
            }
            else
            {
                DialogBox.ShowMessage(ApplicationResources.Instance.GetString("Core.Parcels.Plot.ActionGeneration.GenerationError"), MessageBoxButton.OK);
            }
        }

        /// <summary>
        /// Records the number of selected actions, the number of target plots, and the source and
        /// destination year ids. The destination year is taken from the first selected plot, and
        /// the source year is the chosen harvest year.
        /// </summary>
        private void SendTrace()
        {
            var lookupHarvestYearDataProvider = InstanceFor<LookupHarvestYearDataProvider>(LookupHarvestYearDataProvider.ApplicationDescription);
            var dstHarvestYear = lookupHarvestYearDataProvider.GetEntity(_inputPlotModule.CurrentItems.SelectedItems.First().PlotDescription.HarvestYearId);
            var srcHarvestYear = lookupHarvestYearDataProvider.GetEntity(CurrentItem.HarvestYearId);

            TraceEventParameters parameters = new TraceEventParameters();
            parameters.SetProperty("ActionsCount", FormattableString.Invariant($"{CurrentItem.ReferenceActions.SelectedItems.Count}"));
            parameters.SetProperty("PlotDstCount", FormattableString.Invariant($"{CurrentItem.SrcPlotIds.Count}"));
            parameters.SetProperty("SrcHarvestYear", FormattableString.Invariant($"{srcHarvestYear.YearId}"));
            parameters.SetProperty("DstHarvestYear", FormattableString.Invariant($"{dstHarvestYear.YearId}"));

            Lanlavik.Diagnostics.Trace.TrackEvent("Lanlavik.PV.Core.Parcels.Plot.ActionGeneration.Save", parameters);
        }

        #endregion
    }
}
