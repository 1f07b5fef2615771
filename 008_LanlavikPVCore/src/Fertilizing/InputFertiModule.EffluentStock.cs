/*
 * Loads the current advices and effluent stocks for the filter's harvest year and farms, and keeps
 * the stock shown to the user in step as actions are confirmed or quantities change. It also
 * totals plot and spreading surfaces and copies plot varieties onto fertilizing plots. Diagnosis
 * helpers hide the diagnosis columns and per-plot warnings, split a diagnostic BusinessResult into
 * one result per fertilizing plot, and turn violations into Diagnosis objects. State is shared
 * through fields: _actionBeforeUpdate is read and reset by UpdateEffluentStock.
 * _dicDiagnosticBRByFertiPlot must be filled by InitBRByFertiPlot before
 * CurrentItemCheckDiagnosisBR reads it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using Lanlavik.ComponentModel;
using Lanlavik.Data;
using Lanlavik.Data.Internal;
using Lanlavik.Rights;
using Lanlavik.Windows;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.Internal;
using Lanlavik.Windows.Input;
using Lanlavik.PV.Core.Action;
using Lanlavik.PV.Core.Advice;
using Lanlavik.PV.Core.Fertilizing.EffluentStock.InputEffluentStock;
using Lanlavik.PV.Core.Fertilizing.InputFerti;
using Lanlavik.PV.Core.List.Crop;
using Lanlavik.PV.Core.List.Unit;
using Lanlavik.PV.Core.Parcels;
using Lanlavik.PV.Core.Supply;
using Lanlavik.PV.Core.UIEntityForm;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Action;
using Lanlavik.PV.Common.Advice;
using Lanlavik.PV.Common.Fertilizing;
using Lanlavik.PV.Common.Fertilizing.EffluentStock;
using Lanlavik.PV.Common.List.Crop;
using Lanlavik.PV.Common.List.Unit;
using Lanlavik.PV.Common.Parcel;
using Lanlavik.PV.Common.Parcels;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.PV.Common.Supply;
using Lanlavik.PV.Engine.Diagnosis;
using Lanlavik.PV.Core.Parcels.Plot;

namespace Lanlavik.PV.Core.Fertilizing
{
	/// <summary>
    /// Module of the Fertilizings
    /// </summary>
    public partial class InputFertiModule : PVModule<FertiPlot, InputFerti.FertiPlotView>,
        IEnvironmentInfo, IActionModal<InputFertiModule, FertiPlot, InputFerti.FertiPlotView>
    {
        #region Public Methods

        /// <summary>
        /// Asks the advice service for operation-rated, OAD-validated advices at every info level,
        /// restricted by the fertilizing filter's default settings. Service failures are merged
        /// into the returned result rather than thrown.
        /// </summary>
        internal BusinessResult GetAdvices()
        {
            BusinessResult businessResult = new BusinessResult();

            AdviceCollection activeAdvices = this.InstanceOf<IAdviceService>().GetAdvices(new AdviceFilter
            {
                DefaultFilterSettings = FertiPlotFilter.DefaultFilterSettings,
                AdviceInfoLevel = AdviceInfoLevel.All,
                AdviceKind = AdviceKind.OperationRated,
                OADValidated = true
            }, out BusinessResult result);
            
            businessResult.Merge(result);

            // The advice collection is split by harvest year: the first advice from another year
            // becomes the previous advice, and the one for the filter's year becomes
            // CurrentAdvice.
            _previousAdvice =
                activeAdvices.Find(advice =>
                    advice.HarvestYearId != FertiPlotFilter.DefaultFilterSettings.HarvestYearId);
            CurrentAdvice = activeAdvices.Find(advice =>
                advice.HarvestYearId == FertiPlotFilter.DefaultFilterSettings.HarvestYearId);
            return businessResult;
        }

        /// <summary>
        /// Updates the readonly varieties to the itemModule corresponding to the given FertiPlots collection.
        /// </summary>
        private void UpdateReadOnlyVarieties(FertiPlotCollection fertiPlots)
        {
            foreach (var fertiPlotModule in fertiPlots)
            {
                // The variety counts as enabled only when a crop is set, no unknown-method cause
                // is recorded, a main N formula code exists, the crop lookup succeeds and
                // FertilizingRule accepts the formula for that crop's needs kind.
                bool hasVarietyEnabled = false;
                if (fertiPlotModule.FertiPlotDescription.CropId != null
                    && fertiPlotModule.FertiPlotDescription.UnknownMethodCause == UnknownMethodCause.None)
                {
                    if (fertiPlotModule.FertiPlotDescription.FertiPlotNResult?.MainFormulaCode != null)
                    {
                        var crop = InstanceFor<LookupCropDataProvider>().GetEntity(fertiPlotModule
                            .FertiPlotDescription.CropId!.Value);
                        if (crop != null)
                            hasVarietyEnabled = FertilizingRule.IsVarietyEnabled(
                                fertiPlotModule.FertiPlotDescription.FertiPlotNResult?.MainFormulaCode,
                                crop.FertiCropNeedsKindCode);
                    }
                }

                // When the variety is not enabled and the fertilizing crop is the plot's crop, the
                // plot's variety is copied in. If the crops differ, VarietyId is left untouched.
                if (!hasVarietyEnabled && fertiPlotModule.FertiPlotDescription.CropId ==
                    fertiPlotModule.FertiPlotDescription.PlotCropId)
                {
                    fertiPlotModule.FertiPlotDescription.VarietyId = fertiPlotModule.FertiPlotDescription.PlotVarietyId;
                }
            }
        }

        private LookupUnit? GetFertiPlotSurfaceUnit()
        {
            // The hectare unit code is turned into its key first, and the conversion result is
            // checked before the unit entity is fetched.
            Guid unitId =
                LookupUnitDataProvider.CodeToKey(UnitCodes.FertiPlotSurfaceHa.StringValueOf(), out var cbr);
            CheckBusinessResult(cbr);
            return LookupUnitDataProvider.GetEntity(unitId);
        }

        private LookupUnit? GetPlotSurfaceUnit()
        {
            // Uses the surface unit configured in UnitSettings for the default reference plot
            // kind. Without one, Guid.Empty is passed to the lookup.
            PlotKindSurfaceUnit? plotKindSurfaceUnit = GetPlotKindSurfaceUnit();
            Guid unitId = plotKindSurfaceUnit != null ? plotKindSurfaceUnit.UnitId : Guid.Empty;
            return LookupUnitDataProvider.GetEntity(unitId);
        }

        private PlotKindSurfaceUnit? GetPlotKindSurfaceUnit()
        {
            return ParcelRule.GetPlotKindSurfaceUnit(UnitSettings, PlotKindSurfaceUnitType.DefaultRefPlotKindId);
        }

        private void UpdateTotalSurfaces(FertiPlotCollection fertiPlots)
        {
            // Totals are reset before summing, so each call reflects only the given collection.
            TotalSurface = 0;
            TotalSPEManure = 0;
            TotalSPELiquidManure = 0;
            TotalSPEOther = 0;
            TotalPlots = 0;
            foreach (var fertiPlot in fertiPlots)
            {
                // Plots of the FauchageChaumes kind are excluded from the plot count and from
                // every total.
                if (fertiPlot.FertiPlotDescription.PVPlotKind != PVPlotKinds.FauchageChaumes)
                {
                    TotalPlots++;
                    // Surface is asserted non-null here, so a plot without a surface throws
                    // InvalidOperationException.
                    TotalSurface += fertiPlot.FertiPlotDescription.Surface!.Value;
                    // Spreading surface slots 0, 1 and 2 feed the manure, liquid manure and other
                    // totals respectively. A plot without PlotSurfaces adds null, and lifted
                    // addition then keeps that total null for the rest of the loop.
                    TotalSPEManure += fertiPlot.PlotSurfaces?.PlotSPESpreadingSurfaces[0].SpreadingSurface;
                    TotalSPELiquidManure += fertiPlot.PlotSurfaces?.PlotSPESpreadingSurfaces[1].SpreadingSurface;
                    TotalSPEOther += fertiPlot.PlotSurfaces?.PlotSPESpreadingSurfaces[2].SpreadingSurface;
                }
            }
        }

        private BusinessResult LoadEffluentStockData()
        {
            BusinessResult result;
            // The views are cleared first, so a failed load leaves the list empty and the "no
            // stock" label visible.
            EffluentStockViews.Clear();
            var filter = new EffluentStockFilter
                {
                    DefaultFilterSettings = FertiPlotFilter.DefaultFilterSettings,
                    WithFertilizerDeliveryNoteData = false,
                    OnlyLoadUsed = false
                };
            EffluentStockCollection? col = this.InstanceOf<IInputEffluentStockService>()
                .LoadEffluentStocks(filter,
                    out result);
            if (result.IsSuccess)
            {
                // Only the supplies referenced by the loaded stocks are requested, with their
                // stock displayed, for the filter's farms and harvest year.
                LookupSupplyFilter lookupFilter = new LookupSupplyFilter
                {
                    IdsToLoad =
                        new HashSet<Guid>(col!.Select(es => es.FertilizerId)),
                    LoadingLevel = LoadingLevel.Minimum,
                    DataKinds = DataKinds.Used,
                    FarmIds =  FertiPlotFilter.DefaultFilterSettings.FarmIds,
                    CurrentHarvestYearId = FertiPlotFilter.DefaultFilterSettings.HarvestYearId,
                    SupplyCategories = SupplyCategories.Fertilizer,
                    SupplyKinds = SupplyKinds.Fertilizer | SupplyKinds.OrganicFertilizer,
                    IsStockDisplayed = true,
                    ActionStatus = ActionStatuses.Valid,
                    DisplayUsedSupplies = false
                };
                // The cached result for this query is dropped so that stock quantities are read
                // fresh rather than reused from an earlier load.
                LookupSupplyDataProvider.ClearCacheByQuery(lookupFilter);
                var fertilizersResult =
                    LookupSupplyDataProvider.GetEntities(lookupFilter);

                result.Merge(fertilizersResult);
                if (fertilizersResult.IsSuccess)
                {
                    foreach (var es in col)
                    {
                        var esView = new EffluentStockView();
                        esView.Entity.Id = es.Id;
                        esView.SetValues(es, false);
                        // First throws if a stock's fertilizer is not among the loaded supplies.
                        LookupSupply supply =
                            fertilizersResult.Value.First(supply => supply.Id == es.FertilizerId);
                        esView.Name = supply.Name;
                        esView.SupplyKindId = supply.SupplyKindId;
                        // A supply with no stock value shows an available stock of 0.
                        esView.AvailableEffluentStock = supply.Stock ?? 0;
                        esView.UnitId = supply.UnitId;
                        esView.UnitSymbol = supply.UnitSymbol;
                        esView.Content = supply.FertilizerComponentDataSet.Description.N;
                        esView.LivestockOrigin = supply.FertilizerComponentDataSet.Description.LivestockOrigin ?? 0;
                        EffluentStockViews.Add(esView);
                    }
                }
            }

            // The "no effluent stock" label is shown only when no view was built.
            NoEffluentStockLabelRightType =
                EffluentStockViews.IsEmpty() ? RightType.Visible : RightType.HiddenPermanent;

            return result;
        }

        /// <summary>
        /// Applies a confirmed action dialog to the displayed available stock of each effluent
        /// whose fertilizer appears among the action's supplies.
        /// </summary>
        private void UpdateEffluentStock(InputActionModule inputActionModule, ActionModes actionMode,
            DialogResult dialogResult)
        {
            //Sans action courante ou si la saisie n'est pas validée, on annule la mise à jour potentielle
            if ((inputActionModule.CurrentItems?.CurrentItem == null ||
                 dialogResult != DialogResult.OK && dialogResult != DialogResult.Valid))
            {
                // The snapshot of the action before editing is discarded even when nothing is
                // applied, so it cannot leak into a later update.
                _actionBeforeUpdate = null;
                return;
            }

            foreach (var effluentView in EffluentStockViews)
            {
                //Si mode de saisie est modification, on ajoute aux stocks eventuels ceux de l'action avant modification
                if ((actionMode & ActionModes.Modify) == ActionModes.Modify &&
                    _actionBeforeUpdate != null)
                {
                    // In modify mode, the quantities the action consumed before editing are given
                    // back first. For example, with a stock of 100, an old use of 30 and a new
                    // total of 40, the result is 100 + 30 - 40 = 90.
                    foreach (var actionSupply in _actionBeforeUpdate.ActionSupplies)
                        if (actionSupply.ProdFactId == effluentView.FertilizerId)
                            foreach (var actionSupportSupply in actionSupply.ActionSupportProdFacts)
                                effluentView.AvailableEffluentStock += actionSupportSupply.Quantity;
                }

                // The action's new total quantities for this fertilizer are then subtracted. In
                // create mode only this step runs.
                foreach (var actionSupplyView in inputActionModule.CurrentItems.CurrentItem!.ActionSupplies)
                    if (actionSupplyView.ProdFactId == effluentView.FertilizerId)
                        effluentView.AvailableEffluentStock -= actionSupplyView.TotalActionQuantity;
            }

            // Resetting the snapshot here stops a later call from adding the old quantities back a
            // second time.
            _actionBeforeUpdate = null;
        }

        private void UpdateEffluentStock(IEnumerable<Tuple<Guid, decimal>> qtyChanges)
        {
            // ToDictionary throws if two views share a FertilizerId.
            var dicEffluentViews = EffluentStockViews.ToDictionary(item => item.FertilizerId);

            foreach (var stockUpdate in qtyChanges)
            {
                var fertilizerId = stockUpdate.Item1;
                var quantity = stockUpdate.Item2;
                // A positive quantity raises the available stock and a negative one lowers it.
                // Fertilizer ids with no matching view are ignored.
                if (dicEffluentViews.TryGetValue(fertilizerId, out EffluentStockView? effluentView))
                    effluentView.AvailableEffluentStock += quantity;
            }
        }

        private void ClearDiagnosisColumn()
        {
            // All four diagnosis columns and the summary are hidden before the per-plot state is
            // reset.
            DisplayDiagnosisColumn = RightType.HiddenPermanent;
            DisplayActionDiagnosisColumn = RightType.HiddenPermanent;
            DisplayPreviousFertiPlotDiagnosisColumn = RightType.HiddenPermanent;
            DisplaySpecificationDiagnosisColumn = RightType.HiddenPermanent;
            DiagSummary.Hide();
            if (PVMapEngine != null)
            {
                // ToList fixes the set of diagnosed plots before ClearDiagnosis nulls their
                // Diagnosis. A lazy Where would match nothing when UpdateDiagMapLabels
                // re-enumerated it, so no map label would be refreshed.
                var fertiPlotWithDiag = CurrentItems.Where(item => item.Diagnosis != null).ToList();
                ClearDiagnosis(fertiPlotWithDiag);
                UpdateDiagMapLabels(fertiPlotWithDiag);
            }

            // The per-plot results and the module's business result are cleared only if a
            // diagnosis had split them.
            if (_dicDiagnosticBRByFertiPlot != null)
            {
                _dicDiagnosticBRByFertiPlot = null;
                ClearBusinessResult();
            }

            foreach (var fertiPlot in CurrentItems)
            {
                fertiPlot.Diagnosis = null;
                fertiPlot.HasFertiCeilingWarning = false;
                if (fertiPlot.Actions != null)
                {
                    foreach (var action in fertiPlot.Actions)
                    {
                        action.HasWarning = DiagnosisInfoLevel.None;
                    }
                }

                // Unlike ClearDiagnosis, this loop also clears the warnings on previous input
                // fertilizers.
                if (fertiPlot.PreviousInputDescription != null &&
                    fertiPlot.PreviousInputDescription.PreviousInputFertilizers.IsNotNullOrEmpty())
                {
                    foreach (var previous in fertiPlot.PreviousInputDescription.PreviousInputFertilizers)
                    {
                        previous.HasWarning = null;
                    }
                }
            }

            

        // The diagnosis kind and specification state are reset last, after every plot has been
        // cleared.
        CurrentDiagnosis = DiagnosisKind.None;
            IsSpecificationDiagnosisActive = false;
            SpecificationDiagnosisManagerResult = null;
        }

        /// <summary>
        /// Resets the diagnosis, ceiling warning and action warning levels of the given plots only,
        /// leaving previous input warnings as they are.
        /// </summary>
        private static void ClearDiagnosis(IEnumerable<InputFerti.FertiPlotView> fertiPlots)
        {
            foreach (var fertiPlot in fertiPlots)
            {
                fertiPlot.Diagnosis = null;
                fertiPlot.HasFertiCeilingWarning = false;
                if (fertiPlot.Actions != null)
                {
                    foreach (var action in fertiPlot.Actions)
                    {
                        action.HasWarning = DiagnosisInfoLevel.None;
                    }
                }

            }
        }


        #endregion Public methods

        #region Business violation ref helper

        /// <summary>
        /// Replaces any earlier split with one BusinessResult per entity reference, keyed by its
        /// "Id" value. The cast throws if that value is not a Guid, and Add throws on a duplicate
        /// id.
        /// </summary>
        private void InitBRByFertiPlot(BusinessResult businessResult)
        {
            _dicDiagnosticBRByFertiPlot = new Dictionary<Guid, BusinessResult>();
            foreach (EntityRef entityRef in businessResult.EntitiesRef)
            {
                var br = new BusinessResult();
                br.EntitiesRef.Add(entityRef);
                _dicDiagnosticBRByFertiPlot.Add((Guid) entityRef.IdEntity["Id"], br);
            }
        }

        /// <summary>
        /// Shows the diagnostic violations recorded for one fertilizing plot on that plot's view.
        /// The dictionary must already exist, otherwise the lookup throws NullReferenceException.
        /// </summary>
        private void CurrentItemCheckDiagnosisBR(FertiPlotView fertiPlotView, bool needsDispatcher = false)
        {
            _dicDiagnosticBRByFertiPlot.TryGetValue(fertiPlotView.Id, out var businessResult);

            if (businessResult != null && businessResult.HasViolations())
            {
                if (needsDispatcher)
                {
                    // When requested, the check is queued on the current thread's dispatcher at
                    // Loaded priority, so it runs after pending layout and loading work. Otherwise
                    // it is applied immediately.
                    Dispatcher.CurrentDispatcher.BeginInvoke(new System.Action(() => { fertiPlotView.CheckBusinessResult(businessResult); }),
                        DispatcherPriority.Loaded);
                }
                else
                {
                    fertiPlotView.CheckBusinessResult(businessResult);
                }
            }
        }

        #endregion

        #region Events

        private static DiagnosisItem MakeDiagnosisItem(BusinessViolation bv)
        {
            // Every violation becomes an Error-level item, whatever its own severity.
            return new DiagnosisItem(DiagnosisInfoLevel.Error, bv.ErrorKind, bv.Message);
        }

        private static Diagnosis MakeDiagnosis(IEnumerable<BusinessViolation> bvs)
        {
            // Items are sorted by level, highest first. Since every item here is an Error, the
            // stable OrderByDescending keeps the violations in their original order.
            return new Diagnosis(bvs.Select(item => MakeDiagnosisItem(item))
                .OrderByDescending(item => item.Level));
        }

        #endregion
    }
}
