/*
 * Fills in default values for a new action and its child lines (plots, equipment, harvests,
 * supplies, thirds, documents), and keeps action detail in step when plots are added or removed.
 * The action defaults come from SetDefaultOperation, which picks the operation;
 * ActionViewInstance_SetDefaultValues then derives support kind, motivation and drench volume from
 * that operation and hands everything to ActionRule. The plot preview handlers store the current
 * support ids in SupportIdsBeforeChange before the list changes, and reload detail from that
 * snapshot. When the selected production-fact line changes, the support row of the line being left
 * is deselected. The class also logs specification diagnosis answer counts when the form closes,
 * and builds change-notification arguments from whichever child collections are loaded.
 */
namespace Lanlavik.PV.Core.Action
{
    using Lanlavik.ComponentModel;
    using Lanlavik.Data;
    using Lanlavik.Diagnostics;
    using Lanlavik.Diagnostics.Tracing;
    using Lanlavik.PV.Common;
    using Lanlavik.PV.Common.Action;
    using Lanlavik.PV.Common.Action.Support;
    using Lanlavik.PV.Common.Advice;
    using Lanlavik.PV.Common.BusinessFilter;
    using Lanlavik.PV.Common.Contracts;
    using Lanlavik.PV.Common.Diagnosis;
    using Lanlavik.PV.Common.List.Crop;
    using Lanlavik.PV.Common.List.HarvestYear;
    using Lanlavik.PV.Common.List.Motivation;
    using Lanlavik.PV.Common.List.Operation;
    using Lanlavik.PV.Core.Action.InputAction;
    using Lanlavik.PV.Core.List.Operation;
    using Lanlavik.PV.Core.UI;
    using Lanlavik.PV.Core.UIEntityForm;
    using Lanlavik.PV.Engine.Diagnosis;
    using Lanlavik.Windows;
    using Lanlavik.Windows.Data;
    using Lanlavik.Windows.Data.PropertyDescription;
    using Lanlavik.Windows.Rights;
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Diagnostics;
    using System.Diagnostics.CodeAnalysis;
    using System.Linq;

    /// <summary>
    /// Implements the Action input module.
    /// </summary>
    public partial class InputActionModule : PVModule<Common.Action.Action, ActionView>, ICropProvider
    {
        #region Methods

        /// <summary>
        /// Builds one flag set from the child collections that are still null, then loads them all
        /// in a single LoadData call. For example, if only ActionPlots and ActionDocuments are
        /// null, it loads ActionPlots | ActionDocuments.
        /// </summary>
        private void LoadMissingData(ActionView view)
        {
            var actionInfoLeveltoLoads = ActionInfoLevels.None;

            if (view.ActionPlots == null) actionInfoLeveltoLoads = actionInfoLeveltoLoads | ActionInfoLevels.ActionPlots;
            if (view.ActionEquipments == null) actionInfoLeveltoLoads = actionInfoLeveltoLoads | ActionInfoLevels.ActionEquipments;
            if (view.ActionHarvests == null) actionInfoLeveltoLoads = actionInfoLeveltoLoads | ActionInfoLevels.ActionHarvests;
            if (view.ActionSupplies == null) actionInfoLeveltoLoads = actionInfoLeveltoLoads | ActionInfoLevels.ActionSupplies;
            if (view.ActionThirds == null) actionInfoLeveltoLoads = actionInfoLeveltoLoads | ActionInfoLevels.ActionThirds;
            if (view.ActionDocuments == null) actionInfoLeveltoLoads = actionInfoLeveltoLoads | ActionInfoLevels.ActionDocuments;

            // When every collection is already present, no load is made.
            if (actionInfoLeveltoLoads != ActionInfoLevels.None) LoadData(actionInfoLeveltoLoads, null, view);
        }

        /// <summary>
        /// Resolves the default operation, reads support kind, motivation and drench volume from
        /// it, chooses a status and passes everything to ActionRule.InitializeActionDefaultValues.
        /// Violations from the operation lookup are thrown only after the new entity has been
        /// initialized.
        /// </summary>
        private void ActionViewInstance_SetDefaultValues(object sender, EntityInstancePropertySetDefaultValuesEventArgs<PV.Common.Action.Action, ActionView> e)
        {
            var businessResult = new BusinessResult();
            int supportKindId = 0;
            Guid? motivationId = null;
            var operationId = Guid.Empty;
            decimal DrenchVolumeByHa = 0;
            Guid? adviceId = null;
            LookupOperation operationSelected = null;
            // The crop name and growth stage dictionary is cleared each time a new action gets its
            // defaults.
            this.CropNameGrowthStageDictionary = null;

            // operationId stays Guid.Empty when no operation can be chosen; the lookup inside may
            // replace businessResult with its own result.
            this.SetDefaultOperation(ref businessResult, ref operationId);
            if (operationId != Guid.Empty)
            {
                operationSelected = this.LookupOperationDataProviderDescription.GetEntity(operationId);

                if (operationSelected != null)
                {
                    supportKindId = operationSelected.SupportKindId;
                    motivationId = operationSelected.MotivationId;
                    // The drench volume is taken only when the operation's display flag is 1 and a
                    // volume is set. For example, flag 1 with volume 250 gives 250; flag 0 with
                    // volume 250 leaves 0.
                    if (operationSelected.DisplayDrenchVolume == 1)
                    {
                        if (operationSelected.DrenchVolume.HasValue)
                        {
                            DrenchVolumeByHa = operationSelected.DrenchVolume.Value;
                        }
                    }
                }
            }

            int statusId;
            // When opened from FertiPlot, the status is forced to ToConfirm and the operation is
            // kept only if its kind is ApplyFertilizerProduct or ApplySoilMulcher.
            if (States.IsActive(CommonStates.OpenFromFertiPlot))
            {
                statusId = int.Parse(EnumHelperPV.StringValueOf(ActionStatuses.ToConfirm));

                if (operationSelected != null && operationSelected.OperationKindId != int.Parse(EnumHelper.GetDataValue(OperationKinds.ApplyFertilizerProduct))
                    && operationSelected.OperationKindId != int.Parse(EnumHelper.GetDataValue(OperationKinds.ApplySoilMulcher)))
                    operationId = Guid.Empty;
            }
            else
            {
                // Outside FertiPlot, the new action reuses the status held in _lastActionStatusId.
                statusId = _lastActionStatusId;
            }

            if (this.Advice != null)
            {
                adviceId = this.Advice.Id;
            }

            // HasCuadernoData is true only when function "303" exists and its right type is not
            // None.
            var actionInitializeDefaultValues = new ActionInitializeDefaultValues
            { 
                OperationId = operationId,
                DrenchVolumeByHa = DrenchVolumeByHa,
                SupportKindId = supportKindId,
                StartingDate = DefaultStartingDate(),
                StatusId = statusId,
                MotivationId = motivationId,
                HarvestYearId = this.ActionFilter.DefaultFilterSettings.HarvestYearId,
                AdviceId = adviceId,
                HasCuadernoData = FunctionManager.Instance.GetFunction("303") != null && FunctionManager.Instance.GetFunction("303").RightType != Lanlavik.Rights.RightTypes.None
            };
            ActionRule.InitializeActionDefaultValues(e.NewEntity, actionInitializeDefaultValues);

            // Violations are thrown here, after InitializeActionDefaultValues has already run on
            // the new entity.
            if (businessResult.HasViolations())
            {
                this.ThrowBusinessResult(businessResult);
            }
        }

        /// <summary>
        /// When the module was not opened from a support, the last operation used wins. Otherwise
        /// it uses DefaultOperationId, looking that up first if it is empty. When opened from a
        /// support, only an already set DefaultOperationId is used; no lookup is made and
        /// _lastOperationId is ignored. If nothing is found, operationId is left as the caller
        /// passed it.
        /// </summary>
        private void SetDefaultOperation(ref BusinessResult businessResult, ref Guid operationId)
        {
            if (!this._openFromSupport)
            {
                if (!GuidHelper.IsNullOrEmpty(this._lastOperationId))
                    {
                        operationId = this._lastOperationId;
                    }
                else
                {
                    // Get default operation id depending on setup
                    if(GuidHelper.IsNullOrEmpty(this.DefaultOperationId))
                    {
                        // The lookup asks for simulation operations on plot supports, with linked
                        // loading and the main, ITK node and crop information levels.
                        var lookupOperationFilter = new LookupOperationFilter { LoadingLevel = PV.Common.LoadingLevel.Linked, DataKinds = DataKinds.Simulation, SupportKindId = (int)SupportKinds.Plot, OperationInfoLevels = OperationInfoLevels.Main | OperationInfoLevels.OperationItkNode | OperationInfoLevels.OperationCrops };
                        IEnumerable<LookupOperation> lookupOperationViews = this.LookupOperationDataProviderDescription.GetEntities(lookupOperationFilter, out businessResult);
                        // A default is stored only when exactly one operation matches. With zero
                        // or two matches, DefaultOperationId stays empty and a later call repeats
                        // the lookup.
                        if (lookupOperationViews != null && lookupOperationViews.Count() == 1)
                        {
                            this.DefaultOperationId = lookupOperationViews.First().Id;
                        }
                    }

                    if(!GuidHelper.IsNullOrEmpty(this.DefaultOperationId))
                    {
                        operationId = (Guid)this.DefaultOperationId;
                    }
                }
            }
            else if(!GuidHelper.IsNullOrEmpty(this.DefaultOperationId))
            {
                // Get default operation id depending on setup
                operationId = (Guid)this.DefaultOperationId;
            }
        }

        #endregion

        #region Events

        /// <summary>
        /// Before a plot is added, stores the support ids of the current plots and reloads action
        /// detail for them. If the reload reports violations, the addition is cancelled without
        /// showing the error.
        /// </summary>
        private void ActionPlotsProperty_PreviewAddItem(object sender, PreviewAddItemEventArgs<ActionPlotView> e)
        {
            var bR = new BusinessResult();
            // This snapshot is taken before the new line joins ActionPlots, so it holds only the
            // plots that existed before.
            this.SupportIdsBeforeChange = this.CurrentItems.CurrentItem.ActionPlots.Select(item => item.SupportId).ToList();
            this.LoadActionDetail(this.CurrentItems.CurrentItem, ActionInfoLevels.None, this.SupportIdsBeforeChange, bR);
            if (bR.HasViolations())
            {
                e.Handled = true;
                return;
            }

            // Update action if prod facts are detailed or not
            this.CurrentItems.CurrentItem.SaveActionProdFactsIsDetailedValues();
        }

        /// <summary>
        /// Union When deleting a plot
        /// </summary>
        /// <param name="sender">Event sender.</param>
        /// <param name="e">Preview delete items event args.</param>
        private void ActionPlotsProperty_PreviewDeleteItems(object sender, PreviewDeleteItemsEventArgs<ActionPlotView> e)
        {
            // Lines still being added are ended with EndEdit before they are deleted.
            foreach (var actionPlotView in e.DeleteItems)
            {
                if (actionPlotView.IsAdding) // EditCancel has no effect on InfoPath table
                {
                    actionPlotView.EndEdit();
                }
            }

            // Store plot Ids before change to have all second stage spray product informations.
            this.SupportIdsBeforeChange = this.CurrentItems.CurrentItem.ActionPlots.Select(item => item.SupportId).ToList();
            // Deleted lines without a support id are not counted.
            List<Guid> deleteItems = e.DeleteItems.Where(actionPlotView => actionPlotView.SupportId != Guid.Empty).Select(actionPlotView => actionPlotView.SupportId).ToList();

            var bR = new BusinessResult();
            // Detail is reloaded only when the snapshot holds more ids than are deleted. For
            // example, with 3 plots, deleting 1 reloads and deleting all 3 does not.
            if (this.SupportIdsBeforeChange.Count > deleteItems.Count)
            {
                this.LoadActionDetail(this.CurrentItems.CurrentItem, ActionInfoLevels.None, this.SupportIdsBeforeChange, bR);
            }

            // bR can hold violations only if the reload ran. In that case the deletion is
            // cancelled and the error is raised.
            if (bR.HasViolations())
            {
                e.Handled = true;
                this.ThrowBusinessResult(bR);
                return;
            }

            // Update action if prod facts are detailed or not
            this.CurrentItems.CurrentItem.SaveActionProdFactsIsDetailedValues();
        }

        /// <summary>
        /// Runs after plots are removed. It records the deleted plot ids for the current harvest
        /// year, reloads the remaining detail, and drops the per-plot values of deleted lines that
        /// have a support id. It then flags the drench volume for recalculation. The BELLATRO preco flag
        /// is refreshed only when a deleted line had a support id.
        /// </summary>
        private void ActionPlotsProperty_DeleteItems(object sender, DeleteItemsEventArgs<ActionPlotView> e)
        {
            // The plot id of every deleted line is recorded, including lines without a support id.
            // The harvest year id may be null.
            this._mileosUIHelper.AddPlotIds(e.DeleteItems.Select(i => i.PlotId), this.CurrentHarvestYear?.YearId);

            List<Guid> deleteItems = e.DeleteItems.Select(item => item.SupportId).Where(item => !GuidHelper.IsNullOrEmpty(item)).ToList();
            BusinessResult businessResult = new BusinessResult();

            // Load remaining plots
            this.LoadActionDetail(this.CurrentItems.CurrentItem, ActionInfoLevels.None, null, businessResult);
            // Errors from reloading the remaining plots are handled before the support production
            // facts are updated.
            this.CheckBusinessResult(businessResult);
            // Only deleted lines that have a support id are passed to
            // UpdateActionSupportProdFacts.
            this.CurrentItems.CurrentItem.UpdateActionSupportProdFacts(null, null, e.DeleteItems.Where(item => !GuidHelper.IsNullOrEmpty(item.SupportId)).ToList());
            this.CurrentItems.CurrentItem.ActionDescription.NeedCalculateDrenchVolume = true;
            if (deleteItems.Count > 0)
            {
                this.UpdateActionIsBellatroPreco();
            }
        }

        private void ActionPlotViewInstance_SetDefaultValues(object sender, EntityInstancePropertySetDefaultValuesEventArgs<PV.Common.Action.ActionPlot, ActionPlotView> e)
        {
            // The parent view is cast directly to ActionView to supply the action id to the new
            // plot line.
            new ActionRule().InitializeActionPlotDefaultValues(e.NewEntity, ((ActionView)e.EntityView.ParentView).Id);
        }

        private void ActionPlotViewInstance_Initialized(object sender, EntityInstancePropertyInitializedEventArgs<PV.Common.Action.ActionPlot, ActionPlotView> e)
        {
            // Initializations that come from setting calculated values are skipped. For other
            // initializations, the fertilizer ceiling right is recalculated for this one plot,
            // unless the owning action is in deferred refresh or is not an ActionView.
            if (e.Trigger == EntityInstancePropertyInitializedTrigger.SetCalculatedValue) return;
            ActionView actionView = e.EntityView.Owner.Owner as ActionView;
            if (actionView != null && !actionView.IsDeferredRefresh)
            {
                CalcFertiCeilingCellRightType(new List<Guid>() { e.EntityView.PlotId });
            }
        }

        /// <summary>
        /// A new child line gets the current action's id; when there is no current action, ActionId
        /// is left untouched. The equipment, document and third handlers below follow the same
        /// rule.
        /// </summary>
        private void ActionHarvestViewInstance_SetDefaultValues(object sender, EntityInstancePropertySetDefaultValuesEventArgs<PV.Common.Action.ActionHarvest, ActionHarvestView> e)
        {
            if (this.CurrentItems != null && this.CurrentItems.CurrentItem != null)
            {
                e.NewEntity.ActionId = this.CurrentItems.CurrentItem.Id;
            }
        }

        private void ActionEquipementViewInstance_SetDefaultValues(object sender, EntityInstancePropertySetDefaultValuesEventArgs<PV.Common.Action.ActionEquipment, ActionEquipmentView> e)
        {
            if (this.CurrentItems != null && this.CurrentItems.CurrentItem != null)
            {
                e.NewEntity.ActionId = this.CurrentItems.CurrentItem.Id;
            }
        }

        private void ActionDocumentViewInstance_SetDefaultValues(object sender, EntityInstancePropertySetDefaultValuesEventArgs<PV.Common.Action.ActionDocument, ActionDocumentView> e)
        {
            if (this.CurrentItems != null && this.CurrentItems.CurrentItem != null)
            {
                e.NewEntity.ActionId = this.CurrentItems.CurrentItem.Id;
            }
        }

        /// <summary>
        /// Besides the action id, when the Cuaderno right is held, an unset SludgeApplication is
        /// defaulted to false. An existing true or false value is kept.
        /// </summary>
        private void ActionSupplyViewInstance_SetDefaultValues(object sender, EntityInstancePropertySetDefaultValuesEventArgs<ActionSupply, ActionSupplyView> e)
        {
            if (this.CurrentItems?.CurrentItem != null) e.NewEntity.ActionId = this.CurrentItems.CurrentItem.Id;

            // Cuaderno
            if (InputActionModule.HasCuadernoRight)
            {
                if(!e.NewEntity.SludgeApplication.HasValue)
                {
                    e.NewEntity.SludgeApplication = false;
                }
            }
        }

        private void ActionThirdViewInstance_SetDefaultValues(object sender, EntityInstancePropertySetDefaultValuesEventArgs<ActionThird, ActionThirdView> e)
        {
            if (this.CurrentItems != null && this.CurrentItems.CurrentItem != null)
            {
                e.NewEntity.ActionId = this.CurrentItems.CurrentItem.Id;
            }
        }

        /// <summary>
        /// The four CurrentItemChange handlers pass the line being left, together with its list, to
        /// the shared generic helper.
        /// </summary>
        private void ActionEquipmentsProperty_CurrentItemChange(object sender, CurrentItemChangeEventArgs<ActionEquipmentView> e)
        {
            ActionProdFactProperty_CurrentItemChange(e.OldCurrentItem, e.ListView);
        }

        private void ActionHarvestsProperty_CurrentItemChange(object sender, CurrentItemChangeEventArgs<ActionHarvestView> e)
        {
            ActionProdFactProperty_CurrentItemChange(e.OldCurrentItem, e.ListView);
        }

        private void ActionSuppliesProperty_CurrentItemChange(object sender, CurrentItemChangeEventArgs<ActionSupplyView> e)
        {
            ActionProdFactProperty_CurrentItemChange(e.OldCurrentItem, e.ListView);
        }

        private void ActionThirdsProperty_CurrentItemChange(object sender, CurrentItemChangeEventArgs<ActionThirdView> e)
        {
            ActionProdFactProperty_CurrentItemChange(e.OldCurrentItem, e.ListView);
        }

        /// <summary>
        /// Moves the support production facts of the line being left to position -1, so none of its
        /// support rows remains current. Nothing happens when the list is empty or when the old
        /// line has no support facts.
        /// </summary>
        private static void ActionProdFactProperty_CurrentItemChange<TEntity, TEntityView, TSupportEntity, TSupportEntityView>(ActionProdFactView<TEntity, TEntityView, TSupportEntity, TSupportEntityView> oldActionProdFactView, ListView<TEntityView> listView)
            where TEntity : ActionProdFact<TSupportEntity>
            where TEntityView : ActionProdFactView<TEntity, TEntityView, TSupportEntity, TSupportEntityView>
            where TSupportEntity : ActionSupportProdFact, new()
            where TSupportEntityView : ActionSupportProdFactView<TSupportEntity, TSupportEntityView>
        {
            if (listView != null && listView.Count == 0) return;  // Do not move current action product fact if there're no action product fact
            if (oldActionProdFactView != null && oldActionProdFactView.ActionSupportProdFacts != null && oldActionProdFactView.ActionSupportProdFacts.Any())
            {
                if (oldActionProdFactView.ParentView != null)
                {
                    var actionView = (ActionView)oldActionProdFactView.ParentView;
                    // When the parent action has a warning set to True, the current support row is
                    // kept.
                    if (actionView.HasWarning.Equals(DiagnosisInfoLevel.True)) return;
                }
                oldActionProdFactView.ActionSupportProdFacts.MoveCurrentToPosition(-1);
            }
        }
        #endregion

        #region Specification diagnosis

        /// <summary>
        /// Specification diagnosis 'No' answers number.
        /// </summary>
        public int SpecificationDiagNoAnswersNumber { get; set; }

        /// <summary>
        /// Specification diagnosis 'Yes' answers number.
        /// </summary>
        public int SpecificationDiagYesAnswersNumber { get; set; }

        /// <summary>
        /// Form closing event handler.
        /// </summary>
        internal void InputActionFormClosing()
        {
            // Log information on specification diagnosis number of answers
            this.LogAppInsightInfos();
        }

        /// <summary>
        /// Sends one metric whose value is the total number of answers, with the yes and no counts
        /// attached as string properties. For example, 2 yes and 3 no answers give the value 5.
        /// Nothing is sent when both counts are zero.
        /// </summary>
        private void LogAppInsightInfos()
        {
            // Log specification diagnosis infos only if events happen
            if (this.SpecificationDiagYesAnswersNumber > 0 || this.SpecificationDiagNoAnswersNumber > 0)
            {
                var metricInfo = new TraceMetricParameters();
                metricInfo.SetProperty("Réponse Oui", this.SpecificationDiagYesAnswersNumber.ToString());
                metricInfo.SetProperty("Réponse Non", this.SpecificationDiagNoAnswersNumber.ToString());

                Lanlavik.Diagnostics.Trace.TrackMetric("PV_SpecificationDiagnosisAnswers", this.SpecificationDiagNoAnswersNumber + this.SpecificationDiagYesAnswersNumber, metricInfo);
            }
        }

        #endregion Specification diagnosis

        /// <summary>
        /// Any errors returned by the diagnosis run are passed to CheckBusinessResult.
        /// </summary>
        public void LaunchMileosDiagnosisAndSendDatas()
        {
            this.CheckBusinessResult(this._mileosUIHelper.LaunchDiagnosisAndSendDatas());
        }

        /// <summary>
        /// If an info level is given, it is returned unchanged. Otherwise the levels are built from
        /// the action's non-null equipments, harvests, supplies, thirds and weather; plots and
        /// documents are not checked. For example, if only supplies and weather are loaded, the
        /// result is ActionSupplies | ActionWeather.
        /// </summary>
        private static ActionBusinessFilterNotifierEventArgs NotifyActionChanged(StateContextInfoLevel stateContextInfoLevel, PV.Common.Action.Action action, ActionInfoLevels actionInfoLevel)
        {
            var eventArgs = new ActionBusinessFilterNotifierEventArgs
            {
                Action = stateContextInfoLevel,
            };
            if (actionInfoLevel != ActionInfoLevels.None)
            {
                eventArgs.ActionInfoLevels = actionInfoLevel;
                return eventArgs;
            }

            // With a null action and no info level given, ActionInfoLevels keeps the value set by
            // the event args constructor.
            if (action != null)
            {
                if (action.ActionEquipments != null)
                {
                    eventArgs.ActionInfoLevels |= ActionInfoLevels.ActionEquipments;
                }

                if (action.ActionHarvests != null)
                {
                    eventArgs.ActionInfoLevels |= ActionInfoLevels.ActionHarvests;
                }

                if (action.ActionSupplies != null)
                {
                    eventArgs.ActionInfoLevels |= ActionInfoLevels.ActionSupplies;
                }

                if (action.ActionThirds != null)
                {
                    eventArgs.ActionInfoLevels |= ActionInfoLevels.ActionThirds;
                }

                if (action.ActionWeather != null)
                {
                    eventArgs.ActionInfoLevels |= ActionInfoLevels.ActionWeather;
                }
            }

            return eventArgs;
        }
    }

}
