/*
 * Places business diagnosis violations on the exact nested property of an action view's entity
 * (description, supplies, support quantities or plots) so each warning shows on the right field,
 * and records in a caller-owned index list which panel must be selected (1 for supplies, 0 for
 * plots). AddWarningOnActionProperties is the entry point: it chooses a helper from the
 * violation's error kind and property name, and each helper fills or merges into a BusinessResult.
 * The helpers share instance state: _hasSupplyWarning, the _negativeStockWarnings message set,
 * _isSupplyDiagnosisActive and the _dicDiagnosisBrByAction cache keyed by action id. Results for
 * actions other than CurrentItems.CurrentItem go only into that cache. The rest of the file
 * prepares the plot selector lookup filter from the current action and from plot filter settings.
 */
#region using directives

using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Lanlavik.Data;
using Lanlavik.Data.Internal;
using Lanlavik.PV.Common.Action;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Core.List.Operation;
using Lanlavik.PV.Core.Settings;
using Lanlavik.PV.Core.UIEntityForm;
using Lanlavik.PV.Common;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Lookups;
using System.Windows;
using Lanlavik.Windows.Controls;
using Lanlavik.ServiceModel;

#endregion

namespace Lanlavik.PV.Core.Action
{
    public partial class InputActionModule : PVModule<Common.Action.Action, Core.Action.InputAction.ActionView>, ICropProvider
    {
        #region Methods

        #region Private

        /// <summary>
        /// Orders the collection by the order of the view's action plots
        /// </summary>
        /// <param name="entityChildRef">a collection of Entity<see cref="EntityRef"/> elements</param>
        /// <param name="view">the view</param>
        /// <returns>a list of ordered Entity<see cref="EntityRef"/> elements</returns>
        private static IEnumerable<EntityRef> OrberBySupport(EntityRefCollection entityChildRef, Core.Action.InputAction.ActionView view)
        {
            // Reordering happens only when the view has plots and the collection holds a
            // NegativeSupplyStockWarning. In every other case the input comes back untouched,
            // including a null collection.
            if (view?.ActionPlots?.Any() == true && entityChildRef != null)
            {
                if (entityChildRef.AllViolations(BusinessErrorKindsPV.SupplyDiagnosis.NegativeSupplyStockWarning)?.Any() == true)
                {
                    // Each child is ranked by the position of the first view plot whose SupportId
                    // equals its ActionSupportProdFactId key, which must be a Guid. A child with
                    // no matching plot gets a new ActionPlotView that is not in the list, so
                    // IndexOf gives -1 and the child sorts first. With plots [A, B], a child of B
                    // ranks 1 and an unmatched child ranks -1. OrderBy is stable and deferred.
                    return entityChildRef.OrderBy(item => view.ActionPlots.IndexOf(view.ActionPlots.FirstOrDefault(actionPlotView => actionPlotView.SupportId == (Guid)item.IdEntity["ActionSupportProdFactId"]) ?? new Core.Action.InputAction.ActionPlotView()));
                }
            }

            // The same reference is returned, so a null input stays null.
            return entityChildRef;
        }


        /// <summary>
        /// Add negative stock warning in diagnosis and consideration list.
        /// </summary>
        /// <param name="view">the view</param>
        /// <param name="selectedIndexLocalList">index local list</param>
        /// <param name="prodFactId">product factory id</param>
        /// <param name="supportId">support id</param>
        /// <param name="violation">violation</param>
        /// <returns>Business result</returns>
        private BusinessResult GetNegativeSupplyStockWarningBr(Core.Action.InputAction.ActionView view, ref List<int> selectedIndexLocalList, Guid prodFactId, Guid supportId, BusinessViolation violation)
        {
            // A fresh result is built on each call; the caller is expected to merge it.
            BusinessResult violationBusinessResult = new BusinessResult();
            // Precondition: the entity must contain a supply with prodFactId and, inside it, a
            // support with supportId. FindIndex returns -1 otherwise, and the indexers below would
            // then throw.
            int indxSupply = view.Entity.ActionSupplies.FindIndex(item => item.ProdFactId == prodFactId);
            int indxSupplySupport = view.Entity.ActionSupplies[indxSupply].ActionSupportProdFacts.FindIndex(item => item.SupportId == supportId);
            // Generate a new id when the support supply has none.
            if (GuidHelper.IsNullOrEmpty(view.Entity.ActionSupplies[indxSupply].ActionSupportProdFacts[indxSupplySupport].ActionSupportProdFactId))
            {
                // The new id is written into the entity itself, so this call mutates the action,
                // not just the result.
                view.Entity.ActionSupplies[indxSupply].ActionSupportProdFacts[indxSupplySupport].ActionSupportProdFactId = Guid.NewGuid();
            }

            // Supports view is available
            if (ActionSettings.ActionDomainSettings.IsInputByPlotActivated == 1)
            {
                #region SupportViolations
                // The warning goes on the support line's Quantity, reached through Action,
                // ActionSupplies[supply], ActionSupportProdFacts[support]. Only the message is
                // reused; it is re-added at Warning level.
                violationBusinessResult
                   .EntitiesRef[view.Entity]
                   .PropertiesRef["ActionSupplies"]
                   .EntityChildRef[view.Entity.ActionSupplies[indxSupply]]
                   .PropertiesRef["ActionSupportProdFacts"]
                   .EntityChildRef[view.Entity.ActionSupplies[indxSupply].ActionSupportProdFacts[indxSupplySupport]]
                  .PropertiesRef["Quantity"]
                  .Violations.Add(BusinessErrorKindsPV.SupplyDiagnosis.NegativeSupplyStockWarning, BusinessViolationLevel.Warning, violation.Message);
                #endregion
            }

            // Supply consideration
            // Put warnings only once into the list, to get consideration detected.
            if (!_negativeStockWarnings.Contains(violation.Message))
            {
                #region ActionSupplyViolations
                // The same message is mirrored on the supply's TotalActionQuantity. Because
                // _negativeStockWarnings is a field, the dedupe spans calls: two supports
                // producing the same message put one supply-level entry.
                violationBusinessResult
                        .EntitiesRef[view.Entity]
                        .PropertiesRef["ActionSupplies"]
                        .EntityChildRef[view.Entity.ActionSupplies[indxSupply]]
                        .PropertiesRef["TotalActionQuantity"]
                        .Violations.Add(BusinessErrorKindsPV.SupplyDiagnosis.NegativeSupplyStockWarning, BusinessViolationLevel.Warning, violation.Message);
                // The message is recorded after adding, so later calls with an identical message
                // skip this block.
                _negativeStockWarnings.Add(violation.Message);
                #endregion
            }

            // Magic number to activate supply consideration panel.
            if (!selectedIndexLocalList.Contains(1))
            {
                // The list is only appended to, never replaced, so the caller sees the panel index
                // even though it is passed by ref.
                selectedIndexLocalList.Add(1);
            }

            return violationBusinessResult;
        }

        /// <summary>
        /// Adds Action Warning.
        /// </summary>
        /// <param name="view">Action View</param>
        /// <param name="selectedIndexLocalList">index local list</param>
        /// <param name="entityChildPropertyRef">EntityRef</param>
        /// <param name="violation">Business Violation</param>
        /// <returns>Businesss result</returns>
        internal BusinessResult AddWarningOnActionProperties(
            Core.Action.InputAction.ActionView view, ref List<int> selectedIndexLocalList,
            PropertyRef entityChildPropertyRef, BusinessViolation violation)
        {
            // Starts empty. If the property name matches none of the branches below and the
            // setting check fails, an empty result is returned.
            BusinessResult businessResult = new BusinessResult();
            // An action-without-supply warning is handled on its own and returns at once, whatever
            // property the violation points at.
            if (violation.ErrorKind == BusinessErrorKindsPV.SupplyDiagnosis.ActionWithoutSupplyWarning)
            {
                AddActionWithoutSupplyViolation(view, violation, businessResult);
                return businessResult;
            }

            // OperationId gets a violation only when specification diagnostics are enabled. No
            // later branch matches OperationId, so nothing else is added for it.
            if (NeedAddSpecificationDiagnosisAlert(entityChildPropertyRef))
            {
                #region OperationId
                businessResult
                        .EntitiesRef[view.Entity]
                        .PropertiesRef["ActionDescription"]
                        .EntityChildRef[view.Entity.ActionDescription]
                        .PropertiesRef["OperationId"]
                        .Violations.Add(violation);
                #endregion
            }

            // Both date properties sit on ActionDescription and receive the violation as is, under
            // their own property name.
            if (entityChildPropertyRef.PropertyName.Equals(nameof(PV.Common.Action.ActionDescription.EndingDate)))
            {
                #region Ending Date
                businessResult
                        .EntitiesRef[view.Entity]
                        .PropertiesRef["ActionDescription"]
                        .EntityChildRef[view.Entity.ActionDescription]
                        .PropertiesRef[entityChildPropertyRef.PropertyName]
                        .Violations.Add(violation);
                #endregion
            }
            else if (entityChildPropertyRef.PropertyName.Equals(nameof(PV.Common.Action.ActionDescription.StartingDate)))
            {
                #region Starting Date
                businessResult
                        .EntitiesRef[view.Entity]
                        .PropertiesRef["ActionDescription"]
                        .EntityChildRef[view.Entity.ActionDescription]
                        .PropertiesRef[entityChildPropertyRef.PropertyName]
                        .Violations.Add(violation);
                #endregion
            }
            else if (entityChildPropertyRef.PropertyName.Equals(nameof(ActionDescription.BurryingModeId)) ||
                entityChildPropertyRef.PropertyName.Equals(nameof(ActionDescription.BurryingDelayId)) ||
                entityChildPropertyRef.PropertyName.Equals(nameof(ActionDescription.DrenchVolumeByHa)))
            {
                #region Burrying
                // Adds the violation unless one with the same ErrorKind is already on that
                // property, so each kind appears at most once per burying field.
                if (businessResult.EntitiesRef[view.Entity].PropertiesRef["ActionDescription"].EntityChildRef[view.Entity.ActionDescription].PropertiesRef[entityChildPropertyRef.PropertyName].Violations.FirstOrDefault(x => x.ErrorKind == violation.ErrorKind) == null)
                    businessResult
                            .EntitiesRef[view.Entity]
                            .PropertiesRef["ActionDescription"]
                            .EntityChildRef[view.Entity.ActionDescription]
                            .PropertiesRef[entityChildPropertyRef.PropertyName]
                            .Violations.Add(violation);
                #endregion
            }
            else if (entityChildPropertyRef.PropertyName.Equals("ProdFactId"))
            {
                // Product violations also mark the supply panel and may load supply data.
                AddProdFactViolation(view, ref selectedIndexLocalList, violation, businessResult);
            }
            else if (entityChildPropertyRef.PropertyName.Equals(nameof(ActionSupply.ActionSupplyTargetId)))
            {
                // Target violations follow the same path as product violations, on a different
                // property.
                AddActionSupplyTargetViolation(view, ref selectedIndexLocalList, violation, businessResult);
            }
            else if (entityChildPropertyRef.PropertyName.Equals(nameof(ActionPlot.GrowthStageId))
                || entityChildPropertyRef.PropertyName.Equals(nameof(Core.Action.InputAction.ActionPlotView.WorkedSurface))
                || entityChildPropertyRef.PropertyName.Equals(nameof(Core.Action.InputAction.ActionPlotView.ConvertedWorkedSurface))
                || entityChildPropertyRef.PropertyName.Equals(nameof(Core.Action.InputAction.ActionPlotView.PlotId)))
            {
                // Plot-level properties go to the plot helper, which selects panel 0 instead of 1.
                AddActionPlotDiagnosisViolation(view, ref selectedIndexLocalList, violation, entityChildPropertyRef.PropertyName, businessResult);
            }

            // Holds only what this call added; cached results for other actions are not included.
            return businessResult;
        }

        private static bool NeedAddSpecificationDiagnosisAlert(PropertyRef entityChildPropertyRef)
        {
            // Settings are read on each call, so a change to the diagnosis setting applies to the
            // next violation.
            return entityChildPropertyRef.PropertyName == nameof(ActionDescription.OperationId) && SettingsManager.GetSettings<DiagnosisSettings>().DiagnosisDomainSettings.IsSpecificationDiagnosticsChecked;
        }

        /// <summary>
        /// Adds product factory violation.
        /// </summary>
        /// <param name="view"></param>
        /// <param name="selectedIndexLocalList"></param>
        /// <param name="violation"></param>
        /// <param name="coreBusinessResult"></param>
        private void AddProdFactViolation(Core.Action.InputAction.ActionView view, ref List<int> selectedIndexLocalList, BusinessViolation violation, BusinessResult coreBusinessResult)
        {
            // Raised before any lookup, so it is set even when no matching supply is found.
            _hasSupplyWarning = true;
            if (view.Entity.ActionSupplies == null)
            {
                // Supplies are loaded on demand at the product level when the entity does not have
                // them yet.
                LoadData(ActionInfoLevels.ProductAction, null, view);
            }
            // Magic number to activate supply panel.
            if (!selectedIndexLocalList.Contains(1))
            {
                selectedIndexLocalList.Add(1);
            }

            // The supply is matched by the ProdFactId key of the violation, which must be a Guid.
            // If the supplies are still null, supplyIndex is null. A null or -1 index makes the
            // test below false, so nothing is added.
            int? supplyIndex = view.Entity.ActionSupplies?.FindIndex(item => item.ProdFactId == (Guid)violation.EntityRefKey[nameof(ActionSupply.ProdFactId)]);
            if (supplyIndex >= 0)
            {
                // A missing-dose warning is shown on the supply's TotalActionRatio, in a separate
                // result so that it can be cached per action.
                if (violation.ErrorKind == BusinessErrorKindsPV.SupplyDiagnosis.ActionSupplyWithoutDoseWarning)
                {
                    BusinessResult supplyRemanetBr = new BusinessResult();

                    supplyRemanetBr
                    .EntitiesRef[view.Entity]
                    .PropertiesRef["ActionSupplies"]
                    .EntityChildRef[view.Entity.ActionSupplies[supplyIndex.Value]]
                    .PropertiesRef[nameof(InputAction.ActionSupplyView.TotalActionRatio)]
                    .Violations.Add(violation);

                    // That result reaches the caller only for the action currently displayed; for
                    // other actions it lives only in the cache.
                    if (GuidHelper.IsEqual(view.Id, CurrentItems.CurrentItem.Id))
                    {
                        coreBusinessResult.Merge(supplyRemanetBr);
                    }

                    // Only the first cached result per action id is kept; later dose warnings for
                    // the same action are not stored.
                    if (_isSupplyDiagnosisActive && !_dicDiagnosisBrByAction.ContainsKey(view.Entity.Id))
                    {
                        _dicDiagnosisBrByAction.Add(view.Entity.Id, supplyRemanetBr);
                    }
                }
                else
                {
                    #region ProdFactId
                    // Any other product error kind is placed directly on the supply's ProdFactId.
                    coreBusinessResult
                    .EntitiesRef[view.Entity]
                    .PropertiesRef["ActionSupplies"]
                    .EntityChildRef[view.Entity.ActionSupplies[supplyIndex.Value]]
                    .PropertiesRef[nameof(ActionSupply.ProdFactId)]
                    .Violations.Add(violation);
                    #endregion
                }
            }
        }

        private void AddActionSupplyTargetViolation(Core.Action.InputAction.ActionView view, ref List<int> selectedIndexLocalList, BusinessViolation violation, BusinessResult coreBusinessResult)
        {
            // Same flow as AddProdFactViolation, but every matched violation lands on
            // ActionSupplyTargetId, with no per-action caching.
            _hasSupplyWarning = true;
            if (view.Entity.ActionSupplies == null)
            {
                LoadData(ActionInfoLevels.ProductAction, null, view);
            }
            // Magic number to activate supply panel.
            if (!selectedIndexLocalList.Contains(1))
            {
                selectedIndexLocalList.Add(1);
            }

            // Matching uses the violation's ProdFactId key; a missing supply adds nothing.
            int? supplyIndex = view.Entity.ActionSupplies?.FindIndex(item => item.ProdFactId == (Guid)violation.EntityRefKey[nameof(ActionSupply.ProdFactId)]);
            if (supplyIndex >= 0)
            {
                #region ActionSupplyTargetId
                coreBusinessResult
                .EntitiesRef[view.Entity]
                .PropertiesRef["ActionSupplies"]
                .EntityChildRef[view.Entity.ActionSupplies[supplyIndex.Value]]
                .PropertiesRef[nameof(ActionSupply.ActionSupplyTargetId)]
                .Violations.Add(violation);
                #endregion
            }
        }

        private  void AddActionWithoutSupplyViolation(Core.Action.InputAction.ActionView view, BusinessViolation violation, BusinessResult coreBusinessResult)
        {
            // The warning is attached to the description's OperationId, in its own result so that
            // it can be cached.
            BusinessResult actionWithoutSupplyBr = new BusinessResult();
            actionWithoutSupplyBr
            .EntitiesRef[view.Entity]
            .PropertiesRef[nameof(Common.Action.Action.ActionDescription)]
            .EntityChildRef[view.Entity.ActionDescription]
            .PropertiesRef[nameof(ActionDescription.OperationId)]
            .Violations.Add(violation);

            // It is merged only when this view is the current item.
            if (GuidHelper.IsEqual(view.Id, CurrentItems.CurrentItem.Id))
            {
                coreBusinessResult.Merge(actionWithoutSupplyBr);
            }

            if (_isSupplyDiagnosisActive)
            {
                // Dictionary.Add throws on a duplicate key, so this path expects each action id to
                // reach it once while supply diagnosis is active.
                _dicDiagnosisBrByAction.Add(view.Entity.Id, actionWithoutSupplyBr);
            }
        }
        private void AddActionPlotDiagnosisViolation(Core.Action.InputAction.ActionView view, ref List<int> selectedIndexLocalList, BusinessViolation violation, string actionPlotProperty, BusinessResult coreBusinessResult)
        {
            // Plot data is loaded on demand at the assigned-parcels level when the entity has
            // none.
            if (view.Entity.ActionPlots == null)
            {
                LoadData(ActionInfoLevels.ReaderParcelsAssigned, null, view);
            }

            // Magic number to activate grid panel.
            if (!selectedIndexLocalList.Contains(0))
            {
                // Index 0 selects the grid panel and is added at most once.
                selectedIndexLocalList.Add(0);
            }

            // A plot matches if its PlotId equals either the violation's ActionSupportId key or
            // its PlotId key. Both keys must be present as Guids for the casts to succeed.
            ActionPlot actionPlot = view.Entity.ActionPlots?.FirstOrDefault(item => item.PlotId == (Guid)violation.EntityRefKey[nameof(ActionPlot.ActionSupportId)] || item.PlotId == (Guid)violation.EntityRefKey[nameof(ActionPlot.PlotId)]);
            if (actionPlotProperty.Equals(nameof(Core.Action.InputAction.ActionPlotView.ConvertedWorkedSurface)))
            {
                if (violation.ErrorKind.Equals(BusinessErrorKindsPV.PhytoDiagnosis.ZNT_G))
                {
                    // The last violation argument is parsed with the invariant culture, so "12.5"
                    // becomes 12.5m whatever the user's locale.
                    decimal znt_g = Convert.ToDecimal(violation.Arguments[violation.Arguments.Length - 1], CultureInfo.InvariantCulture);
                    // The flag is set on the view's plot row, not the entity's plot, using the
                    // same matching rule.
                    Core.Action.InputAction.ActionPlotView viewActionPlot = view.ActionPlots.FirstOrDefault(item => item.PlotId == (Guid)violation.EntityRefKey[nameof(ActionPlot.ActionSupportId)] || item.PlotId == (Guid)violation.EntityRefKey[nameof(ActionPlot.PlotId)]);
                    if (viewActionPlot != null)
                    {
                        // The two assignments are made inside one BeginEdit/EndEdit pair.
                        viewActionPlot.BeginEdit();
                        viewActionPlot.HasZNTWarning = true;
                        viewActionPlot.WorkableSurfaceZNTWarning = znt_g;
                        viewActionPlot.EndEdit();
                    }
                }
            }

            if (actionPlot != null)
            {
                // WorkedSurface violations are shown on the ConvertedWorkedSurface column instead
                // of their own property.
                if (actionPlotProperty.Equals(nameof(Core.Action.InputAction.ActionPlotView.WorkedSurface)))
                {
                    #region ConvertedWorkedSurface
                    coreBusinessResult
                    .EntitiesRef[view.Entity]
                    .PropertiesRef["ActionPlots"]
                    .EntityChildRef[actionPlot]
                    .PropertiesRef[nameof(Core.Action.InputAction.ActionPlotView.ConvertedWorkedSurface)]
                    .Violations.Add(violation);
                    #endregion
                }
                else
                {
                    #region actionPlotProperty
                    // All other plot properties, ConvertedWorkedSurface included, receive the
                    // violation under their own name.
                    coreBusinessResult
                    .EntitiesRef[view.Entity]
                    .PropertiesRef["ActionPlots"]
                    .EntityChildRef[actionPlot]
                    .PropertiesRef[actionPlotProperty]
                    .Violations.Add(violation);
                    #endregion
                }
            }
        }

        #region Event

        #region Lookup

        /// <summary>
        /// Called when launching the plot selector lookup to filter according to the type of dossier and action chosen.
        /// </summary>
        private void InitializeLookupPlot_Selector(object sender, InitializeLookupModuleEventArgs<Common.Parcels.Plot.LookupPlotFilter> e)
        {
            // Fills the lookup filter for the plot selector before it opens, using
            // CurrentItems.CurrentItem.
            e.Params.DataKinds = Common.DataKinds.Production;
            e.Params.LoadingLevel = Common.LoadingLevel.Max;
            // An action with Advised status turns the lookup into the fertilisation plot selector.
            e.Params.IsFertiActionSelector = CurrentItems.CurrentItem.ActionDescription.ActionStatusId == (int)ActionStatus.Advised;
            //In context with Farms, default filter farms used.
            if (ActionFilter.DefaultFilterSettings.FarmIds != null && ActionFilter.DefaultFilterSettings.FarmIds.Any())
                e.Params.FarmIds = new List<Guid>(ActionFilter.DefaultFilterSettings.FarmIds);
            else
                e.Params.FarmIds = new List<Guid>() { Guid.Empty };
            // When no default farms exist, the list set just above holds the single value
            // Guid.Empty.
            e.Params.IsFilterShown = true;
            e.Params.HarvestYearIds = new List<Guid>() { CurrentItems.CurrentItem.ActionDescription.HarvestYearId };
            e.Params.InputKind = Lanlavik.PV.Common.Lookup.InputKinds.ActionDescription;
            // Plot kind flags come from the saved plot filter, and any error in loading them is
            // checked at once.
            BusinessResult coreBusinessResult = InitPVPlotKinds(e.Params);
            CheckBusinessResult(coreBusinessResult);
            // The crop and variety lists are made non-null so the lookup can use them without
            // checks.
            if (e.Params.CropIds == null) e.Params.CropIds = new List<Guid>();
            if (e.Params.VarietyIds == null) e.Params.VarietyIds = new List<Guid>();
            if (CurrentItems.CurrentItem != null)
            {
                // The harvest parcel selector mode depends on the operation's IsHarvestVisible
                // flag being 1.
                var operationDescription = this.LookupOperationDataProviderDescription.GetEntity(this.CurrentItems.CurrentItem.ActionDescription.OperationId);
                if (operationDescription != null && operationDescription.IsHarvestVisible == 1)
                {
                    e.Params.IsActionHarvestParcelsSelector = true;
                }
                // Plots already on the action are preselected; the HashSet keeps a repeated PlotId
                // only once.
                e.Params.SelectedKeys = new HashSet<Guid>();
                foreach (var plot in CurrentItems.CurrentItem.ActionPlots)
                    e.Params.SelectedKeys.Add(plot.PlotId);
            }
            e.Params.PlotInfoLevels = Common.Parcels.Plot.PlotInfoLevels.Attribute;
            // For advised actions, PVPlotKinds is assigned rather than combined, so flags set from
            // settings are replaced. An UnderSown flag enabled there, for example, is dropped.
            if (IsCurrentActionAdvised)
            {
                if (e.Params.FertiPlotCropIds == null) e.Params.FertiPlotCropIds = new List<Guid>();
                if (e.Params.FertiVarietyIds == null) e.Params.FertiVarietyIds = new List<Guid>();
                e.Params.PVPlotKinds = Common.Parcels.Plot.PVPlotKinds.Main | Common.Parcels.Plot.PVPlotKinds.Secondary;
                e.Params.IsFertiPlotRequired = true;
                e.Params.DisplayFertiCrop = true;
            }
            // The column choices are fixed and do not depend on the action.
            e.Params.DisplayPlotKindColumn = true;
            e.Params.DisplayIsletNameColumn = true;
            e.Params.DisplayIsletCodeColumn = true;
            e.Params.DisplayIsletCodeRoColumn = false;
            e.Params.DisplayCropNameColumn = true;
            e.Params.DisplaySoilKindColumn = false;
            e.Params.DisplayVarietyNameColumn = false;
        }

        /// <summary>
        /// Adds plot kind flags with OR and never clears any, so flags the filter already holds
        /// stay set. Main=1, Secondary=0, Undersown=1 adds Main and UnderSown. It returns the
        /// settings service result for the caller to check.
        /// </summary>
        internal static BusinessResult InitPVPlotKinds(Lanlavik.PV.Common.Parcels.Plot.LookupPlotFilter lookupPlotFilter)
        {

            BusinessResult coreBusinessResult;

            // The settings are loaded for all context levels. The returned object is used without
            // a null check, so the service must always return one.
            Common.Parcels.Plot.PlotFilterSettings plotFilterSettings = ServiceProviderHelper<Lanlavik.PV.Core.Settings.ISettingsService>.Instance.LoadPlotFilter(Common.Settings.PVContextLevel.All, out coreBusinessResult);

            if (plotFilterSettings.IsMainPlotVisible == 1)
            {
                lookupPlotFilter.PVPlotKinds |= Common.Parcels.Plot.PVPlotKinds.Main;
            }
            if (plotFilterSettings.IsSecondaryPlotVisible == 1)
            {
                lookupPlotFilter.PVPlotKinds |= Common.Parcels.Plot.PVPlotKinds.Secondary;
            }
            if (plotFilterSettings.IsUndersownPlotVisible == 1)
            {
                lookupPlotFilter.PVPlotKinds |= Common.Parcels.Plot.PVPlotKinds.UnderSown;
            }
            return coreBusinessResult;
        }

        #endregion
        #endregion

        #endregion

        #endregion
    }
}
