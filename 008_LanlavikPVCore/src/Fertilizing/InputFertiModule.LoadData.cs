/*
 * Loads fertilization plots for the input module and keeps the pasture yields of the current plot
 * consistent. LoadData reads the requested info-level flags and runs the matching steps in turn:
 * LoadFertiPlots, effluent stock data and diagnosis actions. It stops as soon as
 * CheckBusinessResult rejects the accumulated result. LoadFertiPlots fetches plots from the ferti
 * service, initializes the ones the service reports as uninitialized in batches through
 * InitFertiPlots, recalculates their main plots, appends linked main plots tracked in
 * _invisiblePlotIds, and loads everything into CurrentEntities under a FertiComputeReentrancy
 * scope. UpdateMeadowFarmingModes rebuilds grazing totals, updating the pastured mode's yield
 * first, then calls Compute.
 */
using Lanlavik.ComponentModel;
using Lanlavik.Data;
using Lanlavik.Diagnostics.Tracing;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Advice;
using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.PV.Common.Fertilizing;
using Lanlavik.PV.Common.List.Unit;
using Lanlavik.PV.Common.Right;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Core.Action;
using Lanlavik.PV.Core.Advice;
using Lanlavik.PV.Core.Fertilizing.InputFerti;
using Lanlavik.PV.Core.List.HarvestYear;
using Lanlavik.PV.Core.List.Unit;
using Lanlavik.PV.Core.Parcels.Plot;
using Lanlavik.PV.Core.Parcels.Plot.InputPlot;
using Lanlavik.PV.Core.UIEntityForm;
using Lanlavik.PV.Engine.Diagnosis;
using Lanlavik.Rights;
using Lanlavik.ServiceModel;
using Lanlavik.ServiceModel.Configuration;
using Lanlavik.Windows;
using Lanlavik.Windows.Data.PropertyDescription;
using Lanlavik.Windows.Host;
using Lanlavik.Windows.Rights;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.ServiceModel;
using System.Text;
using System.Windows.Threading;
using Trace = Lanlavik.Diagnostics.Trace;

namespace Lanlavik.PV.Core.Fertilizing;


public partial class InputFertiModule : PVModule<FertiPlot, FertiPlotView>, IEnvironmentInfo, IActionModal<InputFertiModule, FertiPlot, FertiPlotView>
{
    /// <summary>
    /// Performs the actual update of mowing and grazing data.
    /// </summary>
    /// <param name="isUpdateAuthorized">Pass false to skip the update; when omitted, the current compute permission is used.</param>
    private void UpdateMeadowFarmingModes(bool? isUpdateAuthorized = null)
    {
        // When no explicit value is passed, the reentrancy guard decides, so calls made while
        // FertiComputeReentrancy forbids computing do nothing.
        isUpdateAuthorized ??= FertiComputeReentrancy.CanCompute;

        // All five conditions must hold. ObjectiveYield and YieldUnitId are also the inputs
        // UpdatePasturedMeadowFarmingModeYield needs to derive the pastured yield.
        if (
            // don't bother with useless calcultion (typically, value change triggered by our computation)
            isUpdateAuthorized.Value &&
            CurrentItems.CurrentItem != null &&
            CurrentItems.CurrentItem.FertiPlotDescription.MeadowFarmingModes != null && // should not be null, but just in case...
            CurrentItems.CurrentItem.FertiPlotDescription.ObjectiveYield != null && // when the objective yield is null, we have nothing to compute
            CurrentItems.CurrentItem.FertiPlotDescription.YieldUnitId != null)
        {
            // reset data
            CurrentItems.CurrentItem.FertiPlotDescription.LivestockUnitDaysFarmingMode = 0;
            // Aggregates are cleared first so a value removed from every mode does not carry over
            // from the previous run; the day total restarts at 0 while the other two go back to
            // null.
            CurrentItems.CurrentItem.FertiPlotDescription.LivestockUnitFarmingMode = null;
            CurrentItems.CurrentItem.FertiPlotDescription.MeadowDaysFarmingMode = null;
            MeadowFarmingModeView pasturedMeadowFarmingMode = null;
            // Each mode whose coefficient use id is pastured overwrites the previous match, so
            // when several qualify the last one in the list is the one recalculated.
            foreach (MeadowFarmingModeView meadowFarmingMode in CurrentItems.CurrentItem.FertiPlotDescription.MeadowFarmingModes)
            {
                if (meadowFarmingMode.MeadowFarmingModeAppCoeffUseId != null && IsPasturedMeadowFarmingMode(meadowFarmingMode.MeadowFarmingModeAppCoeffUseId.Value))
                {
                    pasturedMeadowFarmingMode = meadowFarmingMode;
                }
            }
            // we must update the pastured meadow farming mode yield BEFORE the other pratical yield
            if (pasturedMeadowFarmingMode != null)
            {
                // Must run before the second loop and before Compute, because the pastured yield
                // is derived from the other modes' yields and Compute reads the updated value.
                UpdatePasturedMeadowFarmingModeYield(pasturedMeadowFarmingMode);
            }
            // put data
            foreach (MeadowFarmingModeView meadowFarmingMode in CurrentItems.CurrentItem.FertiPlotDescription.MeadowFarmingModes)
            {
                // Later modes overwrite earlier ones, so LivestockUnitFarmingMode and
                // MeadowDaysFarmingMode end up holding the last non-null values found, which may
                // come from different modes.
                if (meadowFarmingMode.LivestockUnit != null)
                {
                    CurrentItems.CurrentItem.FertiPlotDescription.LivestockUnitFarmingMode = meadowFarmingMode.LivestockUnit;
                }
                if (meadowFarmingMode.MeadowDaysFarmingMode != null)
                {
                    CurrentItems.CurrentItem.FertiPlotDescription.MeadowDaysFarmingMode = meadowFarmingMode.MeadowDaysFarmingMode;
                }
                if (meadowFarmingMode.LivestockUnit != null && meadowFarmingMode.MeadowDaysFarmingMode != null)
                {
                    // Only a mode carrying both values sets the product, and again the last such
                    // mode wins; e.g. 2 livestock units for 30 days gives 60. If no mode has both,
                    // the total stays 0.
                    CurrentItems.CurrentItem.FertiPlotDescription.LivestockUnitDaysFarmingMode = (meadowFarmingMode.LivestockUnit.Value * meadowFarmingMode.MeadowDaysFarmingMode.Value);
                }
            }
            // Compute runs only when the guard above passes; nothing is recomputed on the skip
            // path.
            Compute();
        }
    }

    /// <summary>
    /// Updated MeadowFarmingYield on pastured modes knowing other totalized yield
    /// </summary>
    /// <param name="pasturedMeadowFarmingMode"></param>
    private void UpdatePasturedMeadowFarmingModeYield(MeadowFarmingModeView pasturedMeadowFarmingMode)
    {
        // Both values are read directly below, so they are checked here as well as by the caller.
        if (CurrentItems.CurrentItem.FertiPlotDescription.ObjectiveYield != null)
        {
            if (CurrentItems.CurrentItem.FertiPlotDescription.YieldUnitId != null)
            {
                decimal weightOtherMfmRespectPlotDescription = default(decimal);
                // Only modes that have a coefficient use id that is not pastured and a non-null
                // yield are summed; modes without a coefficient use id are ignored entirely.
                foreach (MeadowFarmingModeView meadowFarmingMode in CurrentItems.CurrentItem.FertiPlotDescription.MeadowFarmingModes)
                {
                    if (meadowFarmingMode.MeadowFarmingModeAppCoeffUseId != null)
                    {
                        if (!IsPasturedMeadowFarmingMode(meadowFarmingMode.MeadowFarmingModeAppCoeffUseId.Value))
                        {
                            if (meadowFarmingMode.MeadowFarmingModeYield != null)
                            {
                                weightOtherMfmRespectPlotDescription += meadowFarmingMode.MeadowFarmingModeYield.Value;
                            }
                        }
                    }
                }
                // The yield unit's Conversion scales the objective yield into the same basis as
                // the per-mode yields; if no unit entity is found, the pastured yield is left
                // unchanged.
                var lookupUnit = LookupUnitDataProvider.GetEntity(CurrentItems.CurrentItem.FertiPlotDescription.YieldUnitId.Value);
                if (lookupUnit != null)
                {
                    // Example: an objective yield of 8 in a unit with Conversion 1000 gives 8 *
                    // 1000 / 1000 = 8.
                    decimal weightPlotDescription = CurrentItems.CurrentItem.FertiPlotDescription.ObjectiveYield.Value * lookupUnit.Conversion / 1000;
                    pasturedMeadowFarmingMode.BeginEdit();
                    // The pastured mode receives what the other modes leave of the objective,
                    // floored at 0: with a weight of 8 and other yields totalling 5 it gets 3,
                    // with others totalling 10 it gets 0 rather than -2.
                    pasturedMeadowFarmingMode.MeadowFarmingModeYield = Lanlavik.Math.Max(weightPlotDescription - weightOtherMfmRespectPlotDescription, 0);
                }
            }
        }
    }

    /// <summary>
    /// View initializations with the OutOfRange trigger are ignored; for every other trigger, the
    /// plot is flagged as not needing compute unless the current configuration type is V5.
    /// </summary>
    private void FertiPlotViewInstance_Initialized(object sender, EntityInstancePropertyInitializedEventArgs<FertiPlot, FertiPlotView> e)
    {
        if (e.Trigger == EntityInstancePropertyInitializedTrigger.OutOfRange)
        {
            return;
        }
        if (GetCurrentConfigurationType() != ConfigurationType.V5)
        {
            e.EntityView.FertiPlotDescription.IsComputeNeeded = false;
        }
    }
    #region LoadData

    /// <summary>
    /// Set from the matching advice in InitFertiPlots, reset at the start of each LoadFertiPlots,
    /// and cleared by ShowInitializationMessage once read.
    /// </summary>
    public bool NeedShowInitializationMessage { get; set; }

    /// <summary>
    /// Cette méthode sert à charger les données de fertilisation en fonction du levelRequest.
    /// </summary>
    /// <param name="infoLevels"></param>
    /// <returns>False, si LoadData est annulé ou qu'une erreur est survenue.</returns>
    public bool LoadData(FertiPlotInfoLevels infoLevels)
    {
        // Est-ce que Fertiplot a des erreurs de chargement?
        // Par exemple, si aucun conseil est validé.
        BusinessResult businessResult = new BusinessResult();

        //Reset the service engine resddc unit if it is set, so it can be set according to the new selected harvest year
        _actionPlotSurfaceUnit = null;

        // The filter and the diagnosis header are reset before any loading so that settings from
        // the previous load do not apply to this one.
        InitializeFertiPlotBusinessFilter();
        SetHeaderNameDiagnosisColumn(DiagnosisKind.None);
        /// Fertiplots, lookup data
        FertiPlotCollection fertiPlots = null;
        bool isQuotaExceeded = false;
        // Plots are fetched when either plot data or agronomic data is requested; otherwise
        // fertiPlots stays null and the diagnosis step falls back to the current item.
        if ((infoLevels & FertiPlotInfoLevels.LoadPlotData) == FertiPlotInfoLevels.LoadPlotData || (infoLevels & FertiPlotInfoLevels.LoadAgronomicData) == FertiPlotInfoLevels.LoadAgronomicData)
        {
            fertiPlots = LoadFertiPlots(businessResult, out isQuotaExceeded);
            if (isQuotaExceeded)
            {
                // A quota failure from the service ends loading here without checking the business
                // result; the method returns true in this case.
                return true;
            }
            // Each step's violations accumulate in the same businessResult, so a failure in any
            // step also stops all later ones.
            if (!CheckBusinessResult(businessResult))
            {
                return false;
            }
        }
        // stock physique d'effluent
        if ((infoLevels & FertiPlotInfoLevels.LoadPlotData) == FertiPlotInfoLevels.LoadPlotData && !FunctionManagerClientHelper.IsRightTypeNone(FunctionManager.Instance, "120"))
        {
            // Effluent stock is loaded only with plot data and when the function right "120" is
            // not of type None.
            businessResult.Merge(LoadEffluentStockData());
            if (!CheckBusinessResult(businessResult))
            {
                return false;
            }
        }
        /// Diagnosis
        if ((infoLevels & FertiPlotInfoLevels.LoadDiagnosisData) == FertiPlotInfoLevels.LoadDiagnosisData)
        {
            HashSet<Guid> plotIds = null;
            // Without loaded plots the diagnosis covers only the current item's plot. With loaded
            // plots it covers every loaded plot id, including linked ones appended by
            // LoadLinkedFertiPlots, deduplicated by the set.
            if ((fertiPlots == null || fertiPlots.Count == 0) && CurrentItems.CurrentItem != null && CurrentItems.CurrentItem.FertiPlotDescription != null)
            {
                plotIds = new HashSet<Guid> { CurrentItems.CurrentItem.FertiPlotDescription.PlotId };
            }
            else if (fertiPlots != null && fertiPlots.Count > 0)
            {
                plotIds = new HashSet<Guid>(fertiPlots.Select(item => item.FertiPlotDescription.PlotId));
            }

            // plotIds stays null when no plots were loaded and there is no current item, and then
            // no action data is requested.
            if (plotIds != null)
            {
                LoadActionData(plotIds, businessResult);
                if (!CheckBusinessResult(businessResult))
                {
                    return false;
                }
            }
        }
        else if (DisplayDiagnosisColumn == RightType.Consultation)
        {
            // When diagnosis data is not requested and the column is shown in consultation mode,
            // the column is cleared instead.
            ClearDiagnosisColumn();
        }

        if ((infoLevels & FertiPlotInfoLevels.LoadPlotData) == FertiPlotInfoLevels.LoadPlotData)
        {
            AddSort();
            // Posted at Loaded priority on the calling thread's dispatcher, so visual data setup
            // and the current-item move run after this method returns and the loaded items are in
            // place.
            Dispatcher.CurrentDispatcher.BeginInvoke(new System.Action(() =>
            {
                InitializeVisualCommonData();
                MoveCurrentToFirstVisibleItem();
            }), DispatcherPriority.Loaded);
        }
        return true;
    }

    /// <summary>
    /// Affiche un dialogue d'information si des parcelles ont été ajouté au conseil pour qu'il soit initialisé correctement.
    /// </summary>
    public void ShowInitializationMessage()
    {
        // The flag is cleared whether or not the dialog was shown, so the message appears at most
        // once per load.
        if (NeedShowInitializationMessage)
        {
            using AdviceInitializationInformationForm frm = new AdviceInitializationInformationForm(this);
            frm.ShowDialog(DialogHostButton.OK);
        }
        NeedShowInitializationMessage = false;
    }

    /// <summary>
    /// Cette méthode sert à charger les fertiPlots
    /// </summary>
    /// <param name="businessResult"></param>
    /// <param name="isQuotaExceeded"></param>
    private FertiPlotCollection LoadFertiPlots(BusinessResult businessResult, out bool isQuotaExceeded)
    {
        isQuotaExceeded = false;
        FertiPlotCollection resultFertiPlots = new FertiPlotCollection();
        // The cache and earlier plot data errors are cleared first so results from the previous
        // load do not mix with this one.
        ClearCache();
        GetCurrentBusinessResult()?.Clear(BusinessErrorKindsPV.FarmstarDiagnosis.FertiPlotDataError);

        // reset initialiation message
        NeedShowInitializationMessage = false;
        // If one of the filter dimension (farms values) is empty, return.
        if (EnumerableHelper.IsNotNullOrEmpty(FertiPlotFilter.DefaultFilterSettings.FarmIds))
        {
            // With no farm selected nothing is requested, resultFertiPlots stays empty and the
            // rest of the method runs on an empty collection.
            List<Guid> uninitializedPlotIds;
            // Requests full loading of every plot matching the current filter. PlotIds is null so
            // no plot restriction applies, and diagnosis data is excluded because LoadData loads
            // it separately.
            FertiPlotFilter fertiPlotFilter = new FertiPlotFilter()
            {
                IsFertiPlotCreating = false,
                DefaultFilterSettings = FertiPlotFilter.DefaultFilterSettings.DeepCopy(),
                LoadingLevel = LoadingLevel.Full,
                PlotIds = null,
                FertiPlotInfoLevels = FertiPlotInfoLevels.All & ~FertiPlotInfoLevels.LoadDiagnosisData,
                CropIds = FertiPlotFilter.CropIds,
                VarietyIds = FertiPlotFilter.VarietyIds,
                CityIds = FertiPlotFilter.CityIds,
                OADFertilizingIds = FertiPlotFilter.OADFertilizingIds
            };
            try
            {
                // The service also returns the ids of plots it found uninitialized, which
                // InitFertiPlots then processes.
                resultFertiPlots = ServiceProviderHelper<IFertiService>.Instance.GetFertiPlots(fertiPlotFilter, out uninitializedPlotIds, out BusinessResult serviceBusinessResult);
                businessResult.Merge(serviceBusinessResult);
            }
            catch (QuotaExceededException)
            {
                // On quota failure the empty collection is returned at once, so CurrentEntities is
                // not reloaded.
                isQuotaExceeded = true;
                return resultFertiPlots;
            }
            // Newly initialized plots are appended. InitFertiPlots also reports the main plots
            // among the existing results that must be recalculated.
            resultFertiPlots.AddRange(InitFertiPlots(uninitializedPlotIds, resultFertiPlots, out var mainFertiPlotsToCalculate, businessResult));

            // This sequence is lazy and is evaluated again on every Contains call. Each main plot
            // is removed by Id and replaced with the result of CalcAndSave.
            IEnumerable<Guid> idsToRemove = mainFertiPlotsToCalculate.Select(fp => fp.Id);
            if (idsToRemove.Any())
            {
                resultFertiPlots.RemoveAll(fp => idsToRemove.Contains(fp.Id));
                resultFertiPlots.AddRange(CalcAndSave(true, mainFertiPlotsToCalculate, businessResult));
            }
            FertiPlotBusinessFilterNotifierEventArgs arg = new FertiPlotBusinessFilterNotifierEventArgs()
            {
                IsCropsChanged = true,
                IsVarietiesChanged = true,
                IsCitiesChanged = true,
                IsOADFertilizingsChanged = true,
                Action = StateContextInfoLevel.All
            };
            // All filter dimensions are flagged as changed so listeners rebuild their crop,
            // variety, city and OAD lists from the new plots.
            InstanceFor<UINotifier<FertiPlotBusinessFilterNotifierEventArgs>>(FertilizingBusinessFilterNotifierDescriptions.FertiPlotBusinessFilterNotifierDescription).Notify(arg);
        }
        // Post-processing runs only without error-level violations; the later checks inside use
        // the parameterless HasViolations.
        if (!businessResult.HasViolations(BusinessViolationLevel.Error))
        {
            // Linked main plots are appended to resultFertiPlots itself. Their result is checked
            // on its own rather than merged into businessResult.
            CheckBusinessResult(LoadLinkedFertiPlots(resultFertiPlots));

            if (resultFertiPlots.Any())
            {
                businessResult.Merge(GetAdvices());
                businessResult.Merge(InitializeFertiLookups(resultFertiPlots));
            }
            else
            {
                // With no plots, the current advice is loaded directly from the advice service,
                // and its dependencies are initialized next.
                SetCurrentAdvice();
                InitializeAdviceDependencies();
            }

            if (!businessResult.HasViolations())
            {
                businessResult.Merge(InitializeLookupUnitDataprovider());
                if (!businessResult.HasViolations())
                {
                    if (PlotUnit == null)
                    {
                        // The plot unit is resolved only when none is set yet, so it is kept
                        // across loads.
                        PlotUnit = GetFertiPlotSurfaceUnit();
                    }
                }
            }
            if (resultFertiPlots.Any())
            {
                UpdateTotalSurfaces(resultFertiPlots);
            }
            // The harvest year entity is reloaded only when none is set or it differs from the
            // filter's year.
            if (!businessResult.HasViolations() && (CurrentHarvestYear == null || CurrentHarvestYear.Id != FertiPlotFilter.DefaultFilterSettings.HarvestYearId))
            {
                CurrentHarvestYear = LookupHarvestYearDataProvider.GetEntity(FertiPlotFilter.DefaultFilterSettings.HarvestYearId);
            }
            UpdateReadOnlyVarieties(resultFertiPlots);
        }
        // The module's business result is cleared before the entities are loaded, whether or not
        // violations were found.
        ClearBusinessResult();

        // Entities are loaded inside a FertiComputeReentrancy scope, the same guard whose
        // CanCompute UpdateMeadowFarmingModes checks by default.
        using (new FertiComputeReentrancy())
        {
            CurrentEntities.LoadFrom(resultFertiPlots);
            // Surface decimals default to 0 when no plot kind surface unit is found.
            int plotSurfaceDecimalNumber = 0;
            PlotKindSurfaceUnit ccsu = GetPlotKindSurfaceUnit();
            if (ccsu != null)
            {
                plotSurfaceDecimalNumber = ccsu.DecimalNumber;
            }

            foreach (FertiPlotView fertiPlotView in CurrentItems)
            {
                // The surface value is copied into PlotSurfaces without opening an edit on the
                // view.
                fertiPlotView.PlotSurfaces.SetValueWithoutEdit(PlotSurfacesView.SurfaceProperty, fertiPlotView.FertiPlotDescription.Surface);
                fertiPlotView.PlotSurfaces.PlotSurfaceUnit = PlotUnit;
                fertiPlotView.PlotSurfaces.PlotSurfaceUnitDecimalNumber = plotSurfaceDecimalNumber;
            }
        }

        return resultFertiPlots;
    }

    /// <summary>
    /// Moves current item to the first item in the collection with a visible plot, IF the collection is set up to decide visible plots.
    /// </summary>
    private void MoveCurrentToFirstVisibleItem()
    {
        // _invisiblePlotIds is set only by LoadLinkedFertiPlots when linked plots were loaded.
        if (_invisiblePlotIds == null)
        {
            // The collection is not set up to decide visible plots: nothing to do here.
            return;
        }

        // Look for the first item with a visible plot.
        var firstVisibleItem = CurrentItems.First(item => !_invisiblePlotIds.Contains(item.FertiPlotDescription.PlotId));
        if (firstVisibleItem == null)
        {
            return;
        }

        // Selecting the first item whose plot is not in _invisiblePlotIds keeps a linked main plot
        // appended by LoadLinkedFertiPlots from becoming the current item.
        CurrentItems.MoveCurrentTo(firstVisibleItem);
    }

    /// <summary>
    /// Load the FertiPlot linked to the current fertiplot visible collection
    /// </summary>
    /// <param name="fertiPlots"></param>
    /// <returns></returns>
    private BusinessResult LoadLinkedFertiPlots(FertiPlotCollection fertiPlots)
    {
        // Get main plot ids.
        var mainPlotIds = fertiPlots.Select(item => item.FertiPlotDescription.MainPlotId);

        // Get plot ids.
        var plotIds = fertiPlots.Select(item => item.FertiPlotDescription.PlotId);

        // Get ids that are main plot ids while not being ids of normally loaded plots.
        var idsToLoad = mainPlotIds
            .Where(id => !plotIds.Contains(id));

        // Forget previously computed ids to load.
        _invisiblePlotIds = null;

        // Check if anything needs to be loaded.
        if (EnumerableHelper.IsNullOrEmpty(idsToLoad))
        {
            // Nothing to do here: return an empty initialized object.
            return new BusinessResult();
        }

        // Remember the ids loaded here.
        _invisiblePlotIds = new HashSet<Guid>(idsToLoad);

        // idsToLoad is a lazy query over fertiPlots. Both the set above and PlotIds here are
        // materialized before AddRange below, so they reflect the list before any linked plot is
        // added. The ids exclude main plot ids already loaded, and duplicates collapse in the set.
        // Loading is the lighter QuickBeyond level, restricted to these ids.
        FertiPlotFilter linkedFertiPlotFilter = new FertiPlotFilter()
        {
            IsFertiPlotCreating = false,
            DefaultFilterSettings = FertiPlotFilter.DefaultFilterSettings.DeepCopy(),
            LoadingLevel = LoadingLevel.QuickBeyond,
            PlotIds = new HashSet<Guid>(idsToLoad),
            FertiPlotInfoLevels = FertiPlotInfoLevels.All & ~FertiPlotInfoLevels.LoadDiagnosisData
        };

        // Linked plots are added to the caller's collection, so they end up in CurrentEntities
        // alongside the regular plots, while _invisiblePlotIds marks them.
        var linkedFertiPlots = ServiceProviderHelper<IFertiService>.Instance.GetFertiPlots(linkedFertiPlotFilter, out var businessResult);
        if (linkedFertiPlots != null)
        {
            fertiPlots.AddRange(linkedFertiPlots);
        }
        // The service result is returned for the caller to check rather than merged here.
        return businessResult;
    }

    private void SetCurrentAdvice()
    {
        // Without farms no advice is requested and CurrentAdvice becomes null.
        if (EnumerableHelper.IsNotNullOrEmpty(FertiPlotFilter.DefaultFilterSettings.FarmIds))
        {
            BusinessResult<AdviceCollection> adviceColBusinessResult = ServiceProviderHelper<IAdviceService>.Instance.LoadAdvices(new AdviceFilter()
            {
                DefaultFilterSettings = FertiPlotFilter.DefaultFilterSettings,
                AdviceInfoLevel = AdviceInfoLevel.LightLoading,
                AdviceKind = AdviceKind.Standard,
                OADValidated = true
            });

            if (adviceColBusinessResult != null && CheckBusinessResult(adviceColBusinessResult) && EnumerableHelper.IsNotNullOrEmpty(adviceColBusinessResult.Value))
            {
                // Only the first advice returned is considered. It becomes current only when
                // IsClosed is 1; otherwise, or when any check fails, CurrentAdvice is set to null.
                var advice = adviceColBusinessResult.Value[0];
                if (advice.IsClosed == 1)
                {
                    CurrentAdvice = advice;
                    return;
                }
            }
        }
        CurrentAdvice = null;
    }

    /// <summary>
    /// Initialise les parcelles si le droit le permet et les retourne pour lesquelles le calcul doit être effectué.
    /// </summary>
    /// <param name="uninitializedPlotIds"></param>
    /// <param name="mainFertiPlotToCalculated"></param>
    /// <param name="businessResult"></param>
    private List<FertiPlot> InitFertiPlots(List<Guid> uninitializedPlotIds, List<FertiPlot> currentFertiPlots, out FertiPlotCollection mainFertiPlotToCalculated, BusinessResult businessResult)
    {
        // Both collections start empty, so the caller receives non-null results even on the early
        // returns below.
        mainFertiPlotToCalculated = new FertiPlotCollection();
        FertiPlotCollection resultFertiPlots = new FertiPlotCollection();
        // Nothing is initialized when there are no uninitialized plots or when right "130" is
        // consultation only.
        if (EnumerableHelper.IsNullOrEmpty(uninitializedPlotIds) || FunctionManagerClientHelper.IsRightTypeConsultation(FunctionManager.Instance, "130"))
        {
            return resultFertiPlots;
        }

        int batchNb = FertiFormSettings.PlotCountByBlock;

        AdviceCollection advices = ServiceProviderHelper<IAdviceService>.Instance.GetAdvices(new AdviceFilter()
        {
            DefaultFilterSettings = FertiPlotFilter.DefaultFilterSettings,
            AdviceInfoLevel = AdviceInfoLevel.LightLoading,
            AdviceKind = AdviceKind.Standard,
            OADValidated = true
        }, out BusinessResult serviceBusinessResult);
        businessResult.Merge(serviceBusinessResult);

        // The advice of the filter's harvest year decides; if there is none or it is closed, the
        // plots are left uninitialized.
        var advice = advices.Find(advice => advice.HarvestYearId != null && advice.HarvestYearId == FertiPlotFilter.DefaultFilterSettings.HarvestYearId);
        if (advice == null || advice.IsClosed == 1)
        {
            return resultFertiPlots;
        }
        // Copied from the advice and later read by ShowInitializationMessage.
        NeedShowInitializationMessage = advice.NeedShowInitializationMessage;

        Stopwatch swAll = Stopwatch.StartNew();
        StringBuilder sb = new StringBuilder();
        // The count is captured before the batches consume the list, for the metric below.
        int plotNbAll = uninitializedPlotIds.Count;
        try
        {
            Wait.EnableWaitStatus();
            string waitDialogMessage = ApplicationResources.Instance.GetString("Core.Fertilizing.InputFertiForm.WaitMessage");
            // Number of batches for the progress bar, rounded up: 250 plots with 100 per block
            // gives ceil(2.5) = 3 batches of 100, 100 and 50.
            int batchNbTotal = (int)System.Math.Ceiling((decimal)uninitializedPlotIds.Count / batchNb);
            WaitService ws = new WaitService();
            ws.Start(WaitDialogMode.WithProgressBarOnly, WaitOptions.None, batchNbTotal, waitDialogMessage, waitDialogMessage);
            // The filter is built once and reused for every batch, with only PlotIds changing.
            // IsClosedAdvice copies advice.IsClosed, which is never 1 here because closed advices
            // returned above.
            FertiPlotFilter fertiPLotFilter = new FertiPlotFilter()
            {
                IsFertiPlotCreating = true,
                DefaultFilterSettings = FertiPlotFilter.DefaultFilterSettings.DeepCopy(),
                LoadingLevel = LoadingLevel.QuickBeyond,
                FertiPlotInfoLevels = FertiPlotInfoLevels.All & ~FertiPlotInfoLevels.LoadDiagnosisData,
                CropIds = FertiPlotFilter.CropIds,
                VarietyIds = FertiPlotFilter.VarietyIds,
                CityIds = FertiPlotFilter.CityIds,
                OADFertilizingIds = FertiPlotFilter.OADFertilizingIds,
                IsClosedAdvice = advice.IsClosed
            };
            // Batches continue until every id is consumed or an error-level violation is merged
            // in; in that case the remaining ids stay in the list.
            while (uninitializedPlotIds.Any() && !businessResult.HasViolations(BusinessViolationLevel.Error))
            {
                Stopwatch swIJN = Stopwatch.StartNew();
                if (batchNb < uninitializedPlotIds.Count)
                {
                    // The next batch is the first batchNb ids of the list, or all remaining ids
                    // when no more than batchNb are left.
                    fertiPLotFilter.PlotIds = new HashSet<Guid>(uninitializedPlotIds.GetRange(0, batchNb));
                }
                else
                {
                    fertiPLotFilter.PlotIds = new HashSet<Guid>(uninitializedPlotIds);
                }

                FertiPlotCollection fpc = ServiceProviderHelper<IFertiService>.Instance.GetFertiPlots(fertiPLotFilter, out var serviceBR);
                businessResult.Merge(serviceBR);

                if (fpc != null)
                {
                    foreach (FertiPlot fp in fpc)
                    {
                        // A plot is kept only if no plot with the same PlotId came from an earlier
                        // batch; the check scans the results gathered so far.
                        if (!resultFertiPlots.Select(ifp => ifp.FertiPlotDescription.PlotId).Contains(fp.FertiPlotDescription.PlotId))
                        {
                            resultFertiPlots.Add(fp);
                        }
                        // The main plot is looked up among the plots the caller already loaded,
                        // and each one is recorded once by Id for recalculation.
                        FertiPlot mainFertiPlot = FertilizingRule.GetMainFertiPlotInGBretGC(fp.FertiPlotDescription.PVPlotKind, fp.FertiPlotDescription.MainPlotId, currentFertiPlots);

                        if (mainFertiPlot != null && !mainFertiPlotToCalculated.Any(m => m.Id == mainFertiPlot.Id))
                        {
                            mainFertiPlotToCalculated.Add(mainFertiPlot);
                        }
                    }
                }
                swIJN.Stop();
                // Per-batch timings are accumulated for the metric reported in the finally block.
                sb.Append($"- {fertiPLotFilter.PlotIds.Count}parc. en {swIJN.Elapsed.TotalSeconds}secs ");

                // The batch just sent is removed from the head of the caller's list, which is
                // changed in place; the loop ends once the list is empty.
                if (batchNb < uninitializedPlotIds.Count)
                {
                    uninitializedPlotIds.RemoveRange(0, batchNb);
                }
                else
                {
                    uninitializedPlotIds.Clear();
                }

                ws.ProgressOne();
            }

            if (resultFertiPlots.IsNotNullOrEmpty())
            {
                // After all batches, the service is asked to delete duplicate plots among those
                // initialized, and its result is merged.
                businessResult.Merge(ServiceProviderHelper<IFertiService>.Instance.DeleteDuplicateFertiPlots(resultFertiPlots));
            }
            ws.Stop();
        }
        finally
        {
            // Runs even if a service call throws: the total time, the initial plot count and the
            // per-batch details are reported as a metric, and the wait status is disabled.
            swAll.Stop();
            TraceMetricParameters traceMetricParameters = new TraceMetricParameters();
            traceMetricParameters.SetProperty("NbParcellesFumure", plotNbAll.ToString());
            traceMetricParameters.SetProperty("Details", sb.ToString());
            Trace.TrackMetric("InputFertiModule.LoadFertiPlots - Init", swAll.Elapsed.TotalSeconds, traceMetricParameters);
            Wait.DisableWaitStatus();
        }
        return resultFertiPlots;
    }
    #endregion
}
