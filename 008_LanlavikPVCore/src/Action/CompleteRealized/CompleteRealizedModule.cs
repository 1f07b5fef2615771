/*
 * Fills the empty sections of realized actions from a chosen planned or advised action, and can
 * then strip the realized plots from that plan. LoadData fetches every visible action for the
 * realized actions' harvest year and farm groups, and keeps both lists sorted by starting date.
 * UpdatePlanned then filters the candidates through CompleteRealizedMatcher, and runs again
 * whenever either show-all flag changes. Complete copies a section only when the realized one is
 * empty and the planned one is not, scaling quantities by the worked-surface ratio. It edits
 * either inside the parent module's open edit or in a modal editor. The Id sets and counters
 * record what changed since the last LoadData, for the caller to read.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Lanlavik.ComponentModel;
using Lanlavik.Data;
using Lanlavik.IC.Common.Linq;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Action;
using Lanlavik.PV.Common.Action.Cuaderno;
using Lanlavik.PV.Common.List.Target;
using Lanlavik.PV.Common.List.Unit;
using Lanlavik.PV.Core.Action.InputAction;
using Lanlavik.PV.Core.List.Operation;
using Lanlavik.PV.Core.List.Target;
using Lanlavik.PV.Core.List.Unit;
using Lanlavik.ServiceModel;
using Lanlavik.Windows.Data;
using Lanlavik.PV.Core.Action.SelectedPlot;

namespace Lanlavik.PV.Core.Action.CompleteRealized
{
    public class CompleteRealizedModule : UIItemModule<CompleteRealizedActions, CompleteRealizedActionsView>
    {
        public static readonly ObjectDescription<CompleteRealizedModule> Description = new ObjectDescription<CompleteRealizedModule>(ObjectScope.Instance);
        private LookupUnit _plotUnit;
        private string _allDecimalsSurfaceFormat;
        /// <summary>
        /// Realized actions still waiting to be completed, sorted by starting date; Complete
        /// removes each one once it has been handled.
        /// </summary>
        private List<Common.Action.Action> _realizeds;
        /// <summary>
        /// Every candidate loaded by LoadData, not only the visible ones; UpdatePlanned derives the
        /// shown list from it, and Complete replaces or removes an entry after editing that plan's
        /// plots.
        /// </summary>
        private List<Common.Action.Action> _allPlanneds;

        public LookupUnit PlotUnit
        {
            get
            {
                if (_plotUnit == null)
                {
                    // Computed on first read and cached; a null result is not cached, so the
                    // helper is asked again on the next read.
                    _plotUnit = ActionSelectedPlotsHelper.GetPlotUnit(this);
                }
                return _plotUnit;
            }
        }

        public string AllDecimalsSurfaceFormat
        {
            get
            {
                if (_allDecimalsSurfaceFormat == null)
                {
                    // Same lazy caching as PlotUnit: a null value is fetched again on each read.
                    _allDecimalsSurfaceFormat = ActionSelectedPlotsHelper.AllDecimalsSurfaceFormat;
                }
                return _allDecimalsSurfaceFormat;
            }
        }

        /// <summary>
        /// Must be set before LoadData or Complete, because both call into it without a null check.
        /// </summary>
        public InputActionModule ParentModule { get; set; }

        /// <summary>
        /// Ids of realized actions passed through Complete since the last LoadData, which clears
        /// all three sets.
        /// </summary>
        public HashSet<Guid> RealizedUpdatedIds { get; private set; }

        /// <summary>
        /// Plans that kept some plots after removal; an Id leaves this set and moves to
        /// PlannedDeletedIds if a later completion deletes the same plan.
        /// </summary>
        public HashSet<Guid> PlannedUpdatedIds { get; private set; }

        public HashSet<Guid> PlannedDeletedIds { get; private set; }

        /// <summary>
        /// Number of completions that went through to the end since LoadData; each per-section
        /// counter below counts the completions that copied that section, so none can exceed this
        /// one.
        /// </summary>
        public int CompletionCount { get; private set; }

        public int MainCompletedCount { get; private set; }

        public int MotivationCompletedCount { get; private set; }

        public int WeatherCompletedCount { get; private set; }

        public int DocumentsCompletedCount { get; private set; }

        public int SuppliesCompletedCount { get; private set; }

        public int ThirdsCompletedCount { get; private set; }

        public int EquipmentsCompletedCount { get; private set; }

        public int HarvestsCompletedCount { get; private set; }

        public CompleteRealizedModule() : base(UIModuleBaseOptions.NotNotifyEditing)
        {
            // Any change to either show-all flag rebuilds the visible candidate list through
            // UpdatePlanned.
            CompleteRealizedActionsView.ShowAllPlannedProperty.Changed += ShowAllPlannedProperty_Changed;
            CompleteRealizedActionsView.ShowAllAdvisedProperty.Changed += ShowAllAdvisedProperty_Changed;
            RealizedUpdatedIds = new HashSet<Guid>();
            PlannedUpdatedIds = new HashSet<Guid>();
            PlannedDeletedIds = new HashSet<Guid>();
        }

        private void ShowAllPlannedProperty_Changed(object sender, Windows.Data.PropertyDescription.UpdatablePropertyChangedEventArgs<CompleteRealizedActions, CompleteRealizedActionsView, bool> e)
        {
            UpdatePlanned();
        }

        private void ShowAllAdvisedProperty_Changed(object sender, Windows.Data.PropertyDescription.UpdatablePropertyChangedEventArgs<CompleteRealizedActions, CompleteRealizedActionsView, bool> e)
        {
            UpdatePlanned();
        }

        /// <summary>
        /// The realized list must not be empty, because First throws on an empty sequence. The
        /// harvest year comes from the first realized action only, while the farm groups are the
        /// distinct groups of all of them. When the service call fails, its result is returned and
        /// no state of the module changes.
        /// </summary>
        public BusinessResult LoadData(IReadOnlyList<Common.Action.Action> realizeds)
        {
            var filter = new ActionFilter
            {
                WithDiagnosisInfo = false,
                LoadOnlyVisibleActions = true,
                LoadingLevel = LoadingLevel.List,
                ActionInfoLevel = InputActionModule.AllLoadingInfoLevels,
                ActionFilterSettings = new ActionFilterSettings
                {
                    ActionStatuses = ActionStatuses.All
                },
                DefaultFilterSettings = new Common.Settings.DefaultFilterSettings
                {
                    HarvestYearId = realizeds.Select(item => item.ActionDescription.HarvestYearId).First(),
                    FarmGroupIds = realizeds.Select(item => item.ActionDescription.FarmGroupId).Distinct().ToList()
                }
            };
            // A user without rights on all actions only gets the actions tied to their own third.
            if (!InputActionModule.GetHasRightOnAllActions())
            {
                filter.ThirdIds = PVContextManager.GetCurrentThirdUserId().Yield().ToList();
            }

            filter.RespectThreshold = false;
            var businessResult = ServiceProviderHelper<IInputActionService>.Instance.LoadData(filter);
            if (!businessResult.IsSuccess)
            {
                return businessResult;
            }

            var result = new BusinessResult();
            // The parent's lookups are initialized over the realized and loaded actions together,
            // before any view is built on them; CheckBusinessResult handles any error reported
            // into result.
            ParentModule.InitializeActionLookups(realizeds.Concat(businessResult.Value).ToList(), result);
            CheckBusinessResult(result);

            _realizeds = realizeds.ToList();
            _allPlanneds = businessResult.Value;
            // Both sorts read StartingDate.Value, so an action without a starting date makes the
            // comparer throw.
            _realizeds.Sort(new ActionDateComparer());
            _allPlanneds.Sort(new ActionDateComparer());

            // CurrentEntity must exist before UpdatePlanned, which reads its RealizedActions and
            // the show-all flags.
            CurrentEntity = new CompleteRealizedActions
            {
                RealizedActions = _realizeds
            };
            UpdatePlanned();
            ResetStats();

            // Cleared after the reload so that the sets describe only the new session.
            RealizedUpdatedIds.Clear();
            PlannedUpdatedIds.Clear();
            PlannedDeletedIds.Clear();

            // Returns the service load result, not the lookup result, which CheckBusinessResult
            // has already handled.
            return businessResult;
        }

        /// <summary>
        /// Both lists need a current item; otherwise the answer is false without asking the
        /// matcher.
        /// </summary>
        public bool CanAssociate()
        {
            if (CurrentItem.RealizedActions.CurrentItem == null)
            {
                return false;
            }
            if (CurrentItem.PlannedActions.CurrentItem == null)
            {
                return false;
            }

            return CompleteRealizedMatcher.AreAssociable(CurrentItem.RealizedActions.CurrentItem.Entity, CurrentItem.PlannedActions.CurrentItem.Entity);
        }

        private void UpdatePlanned()
        {
            // The flags let the matcher accept any planned or any advised action instead of only
            // the close matches.
            var matcher = new CompleteRealizedMatcher
            {
                AnyPlanned = CurrentItem.ShowAllPlanned,
                AnyAdvised = CurrentItem.ShowAllAdvised
            };
            if (!InputActionModule.GetHasRightOnAllActions())
            {
                matcher.ThirdId = PVContextManager.GetCurrentThirdUserId();
            }

            matcher.Operations = InstanceFor<LookupOperationDataProvider>(LookupOperationDataProvider.Description);
            // The matcher judges each planned action against the realized views still in the list.
            matcher.Realizeds = CurrentEntity.RealizedActions;

            var list = _allPlanneds.Where(item => matcher.Match(item)).ToList();
            // The selected Id is captured before SetPlannedActionsWithoutEdit replaces the list,
            // so the selection can be restored by Id. For example, a selection at position 3 that
            // now sits at position 1 moves to 1; if it was filtered out, the position is left as
            // the new list sets it.
            var selectedId = CurrentItem.PlannedActions?.CurrentItem?.Id;
            CurrentItem.SetPlannedActionsWithoutEdit(list);

            if (selectedId != null)
            {
                var index = list.FindIndex(item => item.Id == selectedId);
                if (index != -1)
                {
                    CurrentItem.PlannedActions.MoveCurrentToPosition(index);
                }
            }
        }

        /// <summary>
        /// Both current items must be set, as CanAssociate checks. The method returns false only
        /// when the modal editor is cancelled, and true otherwise.
        /// </summary>
        public bool Complete()
        {
            var realizedId = CurrentItem.RealizedActions.CurrentItem.Id;
            var planned = CurrentItem.PlannedActions.CurrentItem.Entity;
            // Modifying means the parent is already editing this very realized action, so the
            // copied values go into that open edit instead of a separate modal.
            var modifying = ParentModule.IsEditing && ParentModule.CurrentItems.CurrentItem.IsEditing && ParentModule.CurrentItems.CurrentItem.Id == realizedId;

            InputActionModule module;
            CompleteRealizedModule.ActionParts parts;
            ActionView realized;

            if (modifying)
            {
                module = ParentModule;
                realized = module.CurrentItems.CurrentItem;
            }
            else
            {
                // Otherwise the realized action is reloaded at edition level, with diagnosis info,
                // into a new modal module instance.
                module = InstanceFor<InputActionModule>(InputActionModule.ModaleDescription);
                var filter = new ActionFilter { WithDiagnosisInfo = true };
                var realizedFromService = ServiceProviderHelper<IInputActionService>.Instance.LoadActions(realizedId.Yield().ToList(), LoadingLevel.Edition, InputActionModule.AllLoadingInfoLevels, filter, out BusinessResult getResult);
                CheckBusinessResult(getResult);
                module.LoadData(InputActionModule.AllLoadingInfoLevels, realizedFromService);
                realized = module.CurrentItems.CurrentItem;
            }

            // Sections are copied before the modal opens, so the user sees and can change the
            // prefilled values.
            parts = Complete(realized, planned);
            UpdateParentLookups(realized);
            // The Id is added before the dialog is shown, so it stays in the set even when the
            // dialog is cancelled.
            RealizedUpdatedIds.Add(realized.Id);

            if (!modifying)
            {
                var detailControl = new InputActionDetailControl
                {
                    DataContext = module.CurrentItems,
                    Module = module
                };
                using (var modalForm = new Common.UIModalForm(module, detailControl, Lanlavik.ApplicationResources.Instance.GetString("Core.Action.InputActionForm.ModificationActionTitle")))
                {
                    // On cancel the plan keeps its plots, the realized action stays in the list
                    // and the stats are unchanged.
                    if (modalForm.ShowDialog(false) == Windows.DialogResult.Cancel)
                    {
                        return false;
                    }
                }
            }

            // Plots are removed only when the user asked for it and the plan is still in Planned
            // status.
            if (CurrentItem.RemovePlannedPlots && planned.ActionDescription.ActionStatusId == ActionStatus.Planned)
            {
                var plannedIndex = _allPlanneds.FindIndex(item => item.Id == planned.Id);
                var realizedIndex = _realizeds.FindIndex(item => item.Id == realized.Id);
                // Supports of the realized action as loaded into _realizeds, not as edited in the
                // view.
                var realizedPlotIds = new HashSet<Guid>(_realizeds[realizedIndex].ActionPlots.Select(item => item.SupportId));
                if (modifying)
                {
                    // In the parent's edit the removal is deferred to the parent's
                    // CompleteRealized, and the candidate list is not refreshed here.
                    ParentModule.CompleteRealized.DelayPlannedPlotsRemoval(planned, realizedPlotIds);
                }
                else
                {
                    var updatedPlanned = RemovePlannedPlots(module, planned, realizedPlotIds);
                    // Null means the plan had no plot left and was deleted; it is also dropped
                    // from PlannedUpdatedIds in case an earlier completion had added it.
                    if (updatedPlanned == null)
                    {
                        PlannedUpdatedIds.Remove(planned.Id);
                        PlannedDeletedIds.Add(planned.Id);
                        _allPlanneds.RemoveAt(plannedIndex);
                    }
                    else
                    {
                        PlannedUpdatedIds.Add(planned.Id);
                        _allPlanneds[plannedIndex] = updatedPlanned;
                    }

                    // Refreshed because _allPlanneds has just changed.
                    UpdatePlanned();
                }
            }

            RemoveRealized(realized);
            UpdateStats(parts);

            return true;
        }

        private void RemoveRealized(ActionView realized)
        {
            var realizedIndex = _realizeds.FindIndex(item => item.Id == realized.Id);
            _realizeds.RemoveAt(realizedIndex);
            // A new list is handed to the view, so the view does not hold _realizeds itself.
            CurrentItem.SetRealizedActionsWithoutEdit(_realizeds.ToList());
        }

        private void UpdateParentLookups(ActionView realized)
        {
            var businessResult = new BusinessResult();
            // Uses the edited entity, so that values copied from the plan resolve in the parent's
            // lookups.
            ParentModule.InitializeActionLookups(realized.UpdatingEntity.Yield().ToList(), businessResult);
            CheckBusinessResult(businessResult);
        }

        private void ResetStats()
        {
            CompletionCount = 0;
            MainCompletedCount = 0;
            MotivationCompletedCount = 0;
            WeatherCompletedCount = 0;
            DocumentsCompletedCount = 0;
            EquipmentsCompletedCount = 0;
            ThirdsCompletedCount = 0;
            SuppliesCompletedCount = 0;
            HarvestsCompletedCount = 0;
        }

        /// <summary>
        /// Each set flag raises its own counter. For example, parts = Main | Supplies (0x80 | 0x20
        /// = 0xA0) raises CompletionCount, MainCompletedCount and SuppliesCompletedCount.
        /// </summary>
        private void UpdateStats(ActionParts parts)
        {
            CompletionCount++;
            if ((parts & ActionParts.Main) != ActionParts.None)
            {
                MainCompletedCount++;
            }
            if ((parts & ActionParts.Motivation) != ActionParts.None)
            {
                MotivationCompletedCount++;
            }
            if ((parts & ActionParts.Weather) != ActionParts.None)
            {
                WeatherCompletedCount++;
            }
            if ((parts & ActionParts.Documents) != ActionParts.None)
            {
                DocumentsCompletedCount++;
            }
            if ((parts & ActionParts.Equipments) != ActionParts.None)
            {
                EquipmentsCompletedCount++;
            }
            if ((parts & ActionParts.Thirds) != ActionParts.None)
            {
                ThirdsCompletedCount++;
            }
            if ((parts & ActionParts.Supplies) != ActionParts.None)
            {
                SuppliesCompletedCount++;
            }
            if ((parts & ActionParts.Harvests) != ActionParts.None)
            {
                HarvestsCompletedCount++;
            }
        }

        /// <summary>
        /// Empty only when every motivation field of the description is unset and each Cuaderno
        /// field is unset or false; a missing CuadernoAction counts as empty.
        /// </summary>
        private static bool IsMotivationEmpty(Common.Action.Action a)
        {
            return a.ActionDescription.MotivationId.IsNullOrEmpty() &&
                string.IsNullOrEmpty(a.ActionDescription.MotivationComment) &&
                a.ActionDescription.AgronomistThirdId.IsNullOrEmpty() &&
                string.IsNullOrEmpty(a.ActionDescription.AgronomicJustification) &&
                a.ActionDescription.EfficiencyId == null &&
                (a.CuadernoAction?.Validation != true) &&
                (a.CuadernoAction?.ValidationConfirmation != true) &&
                (a.CuadernoAction?.ContractValidation != true) &&
                (a.CuadernoAction?.GoodPracticeIds?.Count ?? 0) == 0 &&
                (a.CuadernoAction?.ValidationDate == null) &&
                string.IsNullOrEmpty(a.CuadernoAction?.ValidationComment);
        }

        private static bool IsEquipmentsEmpty(Common.Action.Action a)
        {
            return a.ActionEquipments.Count == 0;
        }

        private static bool IsThirdsEmpty(Common.Action.Action a)
        {
            return a.ActionThirds.Count == 0;
        }

        private static bool IsSuppliesEmpty(Common.Action.Action a)
        {
            // Drench volume belongs to this section, because CompleteSupplies copies it together
            // with the supply lines.
            return a.ActionSupplies.Count == 0 && a.ActionDescription.DrenchVolume == 0;
        }

        private static bool IsHarvestsEmpty(Common.Action.Action a)
        {
            return a.ActionHarvests.Count == 0;
        }

        private static bool IsDocumentsEmpty(Common.Action.Action a)
        {
            return a.ActionDocuments.Count == 0;
        }

        private static bool IsWeatherEmpty(Common.Action.Action a)
        {
            // Empty only when all six weather values are null.
            return a.ActionWeather.Hygrometry == null &&
                a.ActionWeather.Temperature == null &&
                a.ActionWeather.ThreeDaysPrecipitation == null &&
                a.ActionWeather.WeatherKindId == null &&
                a.ActionWeather.WindDirection == null &&
                a.ActionWeather.WindSpeed == null;
        }

        private static bool IsMainEmpty(Common.Action.Action a)
        {
            return string.IsNullOrEmpty(a.ActionDescription.Comment);
        }

        private ActionParts Complete(ActionView view, Common.Action.Action planned)
        {
            // Scales planned quantities to the realized surface. For example, a realized surface
            // of 6 against planned plots of 4 + 4 = 8 gives 0.75, so a planned 10 becomes 7.5. A
            // planned sum of zero makes this division throw.
            var surfRatio = view.TotalWorkedSurface / planned.ActionPlots.Sum(item => item.WorkedSurface);
            var realized = view.Entity;
            var parts = ActionParts.None;

            // Each helper checks its own section, so any combination of flags can come back,
            // including None.
            if (CompleteMain(view, planned, realized))
            {
                parts |= ActionParts.Main;
            }
            if (CompleteMotivation(view, planned, realized))
            {
                parts |= ActionParts.Motivation;
            }
            if (CompleteWeather(view, planned, realized))
            {
                parts |= ActionParts.Weather;
            }
            if (CompleteDocuments(view, planned, realized))
            {
                parts |= ActionParts.Documents;
            }
            if (CompleteEquipments(view, planned, realized, surfRatio))
            {
                parts |= ActionParts.Equipments;
            }
            if (CompleteThirds(view, planned, realized, surfRatio))
            {
                parts |= ActionParts.Thirds;
            }
            if (CompleteSupplies(view, planned, realized, surfRatio))
            {
                parts |= ActionParts.Supplies;
            }
            if (CompleteHarvests(view, planned, realized, surfRatio))
            {
                parts |= ActionParts.Harvests;
            }

            return parts;
        }

        private static bool CompleteMain(ActionView view, Common.Action.Action planned, Common.Action.Action realized)
        {
            // The rule shared by every Complete helper: copy only into an empty realized section,
            // and only from a non-empty planned one.
            if (!IsMainEmpty(realized) || IsMainEmpty(planned))
            {
                return false;
            }

            view.ActionDescription.BeginEdit();
            view.ActionDescription.Comment = planned.ActionDescription.Comment;

            return true;
        }

        private static bool CompleteDocuments(ActionView view, Common.Action.Action planned, Common.Action.Action realized)
        {
            if (!IsDocumentsEmpty(realized) || IsDocumentsEmpty(planned))
            {
                return false;
            }

            view.ActionDocuments.BeginEdit();
            foreach (var srcDocument in planned.ActionDocuments)
            {
                // Each document is cloned and given a new Id and the realized action's Id, so the
                // plan's rows are not reused.
                var dstDoc = srcDocument.Clone();
                dstDoc.ActionId = view.Id;
                dstDoc.Id = Guid.NewGuid();
                view.ActionDocuments.AddEntity(dstDoc);
            }

            return true;
        }

        private static bool CompleteWeather(ActionView view, Common.Action.Action planned, Common.Action.Action realized)
        {
            if (!IsWeatherEmpty(realized) || IsWeatherEmpty(planned))
            {
                return false;
            }

            view.ActionWeather.BeginEdit();
            view.ActionWeather.Hygrometry = planned.ActionWeather.Hygrometry;
            view.ActionWeather.Temperature = planned.ActionWeather.Temperature;
            view.ActionWeather.ThreeDaysPrecipitation = planned.ActionWeather.ThreeDaysPrecipitation;
            view.ActionWeather.WeatherKindId = planned.ActionWeather.WeatherKindId;
            view.ActionWeather.WindDirection = planned.ActionWeather.WindDirection;
            view.ActionWeather.WindSpeed = planned.ActionWeather.WindSpeed;

            return true;
        }

        private static bool CompleteMotivation(ActionView view, Common.Action.Action planned, Common.Action.Action realized)
        {
            if (!IsMotivationEmpty(realized) || IsMotivationEmpty(planned))
            {
                return false;
            }

            view.ActionDescription.BeginEdit();
            view.ActionDescription.MotivationId = planned.ActionDescription.MotivationId;
            view.ActionDescription.MotivationComment = planned.ActionDescription.MotivationComment;
            view.ActionDescription.AgronomistThirdId = planned.ActionDescription.AgronomistThirdId;
            view.ActionDescription.AgronomicJustification = planned.ActionDescription.AgronomicJustification;
            view.ActionDescription.EfficiencyId = planned.ActionDescription.EfficiencyId;

            // The Cuaderno fields are copied only when the realized action has them. They are
            // left unset when the plan has no CuadernoAction.
            if (view.CuadernoAction != null && planned.CuadernoAction != null)
            {
                view.CuadernoAction.BeginEdit();
                view.CuadernoAction.Validation = planned.CuadernoAction.Validation;
                view.CuadernoAction.ValidationConfirmation = planned.CuadernoAction.ValidationConfirmation;
                view.CuadernoAction.ContractValidation = planned.CuadernoAction.ContractValidation;
                view.CuadernoAction.GoodPracticeIds = planned.CuadernoAction.GoodPracticeIds?.ToList();
                view.CuadernoAction.ValidationDate = planned.CuadernoAction.ValidationDate;
                view.CuadernoAction.ValidationComment = planned.CuadernoAction.ValidationComment;
            }

            return true;
        }

        private static bool CompleteThirds(ActionView view, Common.Action.Action planned, Common.Action.Action realized, decimal surfRatio)
        {
            if (!IsThirdsEmpty(realized) || IsThirdsEmpty(planned))
            {
                return false;
            }

            view.ActionThirds.BeginEdit();
            foreach (var planAT in planned.ActionThirds)
            {
                // One realized line per planned line. Its quantity is the sum of the planned
                // support quantities times the ratio; a zero result leaves the new line's quantity
                // at its default.
                var realAT = view.ActionThirds.Add();
                realAT.BeginEdit();
                realAT.ProdFactId = planAT.ProdFactId;
                var surface = planAT.ActionSupportProdFacts.Sum(item => item.Quantity) * surfRatio;
                if (surface != 0)
                {
                    realAT.TotalActionQuantity = surface;
                }
                realAT.EndEdit();
            }

            return true;
        }

        private static bool CompleteEquipments(ActionView view, Common.Action.Action planned, Common.Action.Action realized, decimal surfRatio)
        {
            if (!IsEquipmentsEmpty(realized) || IsEquipmentsEmpty(planned))
            {
                return false;
            }

            view.ActionEquipments.BeginEdit();
            foreach (var planAE in planned.ActionEquipments)
            {
                // Same scheme as CompleteThirds, applied to equipment lines.
                var realAE = view.ActionEquipments.Add();
                realAE.BeginEdit();
                realAE.ProdFactId = planAE.ProdFactId;
                var surface = planAE.ActionSupportProdFacts.Sum(item => item.Quantity) * surfRatio;
                if (surface != 0)
                {
                    realAE.TotalActionQuantity = surface;
                }
                realAE.EndEdit();
            }

            return true;
        }

        private bool CompleteSupplies(ActionView view, Common.Action.Action planned, Common.Action.Action realized, decimal surfRatio)
        {
            if (!IsSuppliesEmpty(realized) || IsSuppliesEmpty(planned))
            {
                return false;
            }

            view.ActionDescription.BeginEdit();
            // Only the drench volume is scaled; the burying mode and delay are copied as they are.
            view.ActionDescription.DrenchVolume = planned.ActionDescription.DrenchVolume * surfRatio;
            view.ActionDescription.BurryingModeId = planned.ActionDescription.BurryingModeId;
            view.ActionDescription.BurryingDelayId = planned.ActionDescription.BurryingDelayId;

            view.ActionSupplies.BeginEdit();
            foreach (var srcSupply in planned.ActionSupplies)
            {
                var dstSupply = view.ActionSupplies.Add();
                dstSupply.BeginEdit();
                dstSupply.ProdFactId = srcSupply.ProdFactId;

                dstSupply.BeginEdit();
                // Targets are looked up for the realized crops and date, limited to approved ones.
                var filter = new LookupActionSupplyTargetFilter
                {
                    DataKinds = DataKinds.Approved,
                    LoadingLevel = LoadingLevel.List,
                    DisplayUnapprovedTargets = false,
                    CropIds = view.ActionCropHarvestIds,
                    PhytoId = srcSupply.ProdFactId,
                    ActionDate = view.ActionDescription.StartingDate
                };
                var supplyTargets = InstanceFor<LookupActionSupplyTargetDataProvider>(LookupActionSupplyTargetDataProvider.Description).GetEntities(filter, out BusinessResult businessResult);
                CheckBusinessResult(businessResult);
                // The plan's target is kept only when its target and treatment-kind pair is found
                // there, otherwise the target stays null; missing planned Ids compare as default
                // values.
                var actionSupplyTarget = supplyTargets.FirstOrDefault(item => item.TargetId == srcSupply.TargetId.GetValueOrDefault() && item.TreatmentKindId == srcSupply.TreatmentKindId.GetValueOrDefault());

                dstSupply.ActionSupplyTargetId = actionSupplyTarget?.ActionSupplyTargetId;
                dstSupply.Comment = srcSupply.Comment;
                dstSupply.TotalActionQuantity = srcSupply.ActionSupportProdFacts.Sum(item => item.Quantity) * surfRatio;
                dstSupply.Pmg = srcSupply.Pmg;
                dstSupply.ActionSupplyBatchNumberIds = srcSupply.ActionSupplyBatchNumberIds.ToList();
                // Built from each support's persistence, with a missing value taken as 0, and the
                // planned plots' worked surfaces.
                var persistence = ActionRule.ComputeGlobalPersistence(
                    srcSupply.ActionSupportProdFacts.Select(item => Tuple.Create(item.SupportId, item.Persistence.GetValueOrDefault())),
                    planned.ActionPlots.Select(item => Tuple.Create(item.SupportId, item.WorkedSurface)));
                if (persistence != null)
                {
                    // Rounded down to a whole number, so 12.7 becomes 12; a null result stays
                    // null.
                    persistence = Math.Floor(persistence.Value);
                }

                dstSupply.GlobalPersistence = persistence;

                dstSupply.EndEdit();
            }

            return true;
        }

        private bool CompleteHarvests(ActionView view, Common.Action.Action planned, Common.Action.Action realized, decimal surfRatio)
        {
            if (!IsHarvestsEmpty(realized) || IsHarvestsEmpty(planned))
            {
                return false;
            }
            // Harvests are copied only when the view's harvest tab override right is exactly Read;
            // any other value skips them, and the section is not counted.
            if (view.HarvestTabItemOverrideRightType != Rights.RightType.Read)
            {
                return false;
            }

            view.ActionHarvests.BeginEdit();
            foreach (var planAH in planned.ActionHarvests)
            {
                var realAH = view.ActionHarvests.Add();
                realAH.BeginEdit();
                realAH.ProdFactId = planAH.ProdFactId;
                realAH.UnitId = planAH.UnitId;
                var unit = InstanceFor<LookupUnitDataProvider>(LookupUnitDataProvider.ApplicationDescription).GetEntity(planAH.UnitId);
                // The scaled quantity is divided by the unit's conversion. For example, a sum of
                // 20 with ratio 0.5 and conversion 10 gives 1.
                realAH.TotalActionQuantity = planAH.ActionSupportProdFacts.Sum(item => item.Quantity) * surfRatio / unit.Conversion;
                realAH.EndEdit();
            }

            return true;
        }

        /// <summary>
        /// Loads a clone of the plan into the given module, then saves it. A plan whose plots all
        /// lie on realized supports is deleted and null is returned; otherwise only the matching
        /// plots are removed and the edited entity is returned. A plan with no plots satisfies All,
        /// so it is deleted.
        /// </summary>
        public static Common.Action.Action RemovePlannedPlots(InputActionModule module, Common.Action.Action planned, HashSet<Guid> realizedSupportIds)
        {
            module.LoadData(
                InputActionModule.AllLoadingInfoLevels,
                new ActionCollection { planned.Clone() });

            if (planned.ActionPlots.All(item => realizedSupportIds.Contains(item.SupportId)))
            {
                module.CurrentItems.RemoveCurrentItem();
                module.Manager.SaveExecutedDefault(module);
                return null;
            }

            foreach (var realizedSupportId in realizedSupportIds)
            {
                // Realized supports that have no plot in the plan are skipped.
                var plannedPlot = module.CurrentItems.CurrentItem.ActionPlots.FirstOrDefault(item => item.SupportId == realizedSupportId);
                if (plannedPlot != null)
                {
                    module.CurrentItems.CurrentItem.ActionPlots.MoveCurrentTo(plannedPlot);
                    module.CurrentItems.CurrentItem.ActionPlots.RemoveCurrentItem();
                }
            }

            module.Manager.SaveExecutedDefault(module);

            return module.CurrentItems.CurrentItem.Entity;
        }

        private class ActionDateComparer : IComparer<Common.Action.Action>
        {
            public int Compare(Common.Action.Action x, Common.Action.Action y)
            {
                // Reads StartingDate.Value on both sides, so a missing date throws instead of
                // sorting first or last.
                return DateTime.Compare(x.ActionDescription.StartingDate.Value, y.ActionDescription.StartingDate.Value);
            }
        }

        /// <summary>
        /// One bit per section copied by Complete; UpdateStats turns the combination into counter
        /// increments.
        /// </summary>
        [Flags]
        private enum ActionParts
        {
            None = 0x0,
            Motivation = 0x1,
            Weather = 0x2,
            Documents = 0x4,
            Equipments = 0x8,
            Thirds = 0x10,
            Supplies = 0x20,
            Harvests = 0x40,
            Main = 0x80
        }
    }
}
