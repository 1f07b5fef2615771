/*
 * Works out, for one farm and its harvest years, which plots, fertilization plots and fertilizer
 * actions must be recalculated or reset after a change described by UpdateFertiDataParams. It
 * returns them in an UpdateFertiDataResult. Execute runs a fixed sequence: collect the plot ids to
 * compute, load those plots, collect changed plot ids from ferti plots and burying criteria, load
 * the affected actions, load the ferti plots, then deduplicate and assemble the result. Each step
 * reads sets filled by earlier steps and writes its errors into the shared _currentBusinessResult,
 * and Execute stops after the first step that leaves it failed. The two services come from static
 * properties that return an assigned substitute when one is set.
 */
using System;
using System.Collections.Generic;
using System.Linq;


using Lanlavik.Data;
using Lanlavik.Progiciel.Data;

using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Action;
using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.PV.Common.Fertilizing;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.PV.Common.Right;
using Lanlavik.PV.Common.Supply;
using Lanlavik.PV.Common.Third;

using Lanlavik.PV.Core.Action;
using Lanlavik.PV.Core.Parcels.Plot;
using Lanlavik.PV.Core.Plot;
using Lanlavik.PV.Core.Rules;
using Lanlavik.PV.Core.Supply;
using Lanlavik.PV.Core.Third.Farm;

using Lanlavik.Rights;

namespace Lanlavik.PV.Core.Fertilizing
{
    /// <summary>
    /// Per-call state lives in instance fields that Execute reinitializes on every call, so calls
    /// running at the same time on one instance would overwrite each other's sets.
    /// </summary>
    public class GetFertiToUpdateManager
    {
        #region Fields

        /// <summary>
        /// Returned as CalcWithSavingFertiPlots. It is filled from changed plots, explicit ferti
        /// plot ids and plots of loaded actions, or from every ferti plot of a harvest year when
        /// FarmIdsHarvestYearIdsLinks is given.
        /// </summary>
        private FertiPlotCollection _calcWithSavingFertiPlots;
        /// <summary>
        /// Returned as ResetDataFertiPlots and loaded only from _changingCropPlotIds.
        /// ComputeResults removes these ids from the calc collection.
        /// </summary>
        private FertiPlotCollection _resetDataFertiPlots;

        private PlotCollection _calcPlots;
        /// <summary>
        /// Maps each loaded action id to the plot ids it depends on. Repeated loads of the same
        /// action union into its existing set.
        /// </summary>
        private Dictionary<Guid, HashSet<Guid>> _calcActionIdsWithPlotIds;

        /// <summary>
        /// Static, so an assigned substitute applies to every instance until it is set back to
        /// null.
        /// </summary>
        private static IFertiService _overloadFertiService;
        private static IInputPlotService _overloadInputPlotService;

        #endregion

        #region Properties

        public static IFertiService FertiService
        {
            // Without a substitute, each read builds a new FertiService.
            get { return _overloadFertiService ?? new FertiService(); }
            set { _overloadFertiService = value; }
        }

        public static IInputPlotService InputPlotService
        {
            get { return _overloadInputPlotService ?? new InputPlotService(); }
            set { _overloadInputPlotService = value; }
        }

        #endregion

        /// <summary>
        /// The parameters must not be null. A failure in any load step returns at once with an
        /// empty result value and the accumulated messages.
        /// </summary>
        public BusinessResult<UpdateFertiDataResult> Execute(UpdateFertiDataParams parameters)
        {
            ParameterHelper.CheckNullParameter(parameters, nameof(parameters));
            // Fresh result per call. Every step merges its errors here, and the checks below read
            // it.
            _currentBusinessResult = new BusinessResult();
            _currentParameters = parameters;

            SetCommonProperties();

            // Each step may fail the shared result; returning at once keeps later steps from
            // reading half-built sets.
            GetPlotToComputeIds();
            if (!_currentBusinessResult.IsSuccess) return GetBusinessResult();

            LoadPlots();
            if (!_currentBusinessResult.IsSuccess) return GetBusinessResult();

            GetChangingPlotIds();
            if (!_currentBusinessResult.IsSuccess) return GetBusinessResult();

            LoadActions();
            if (!_currentBusinessResult.IsSuccess) return GetBusinessResult();

            LoadFertiPlots();
            if (!_currentBusinessResult.IsSuccess) return GetBusinessResult();

            UpdateFertiDataResult updateFertiDataResult = ComputeResults();

            return GetBusinessResult(updateFertiDataResult);
        }

        #region Check results

        /// <summary>
        /// Copies the shared result's messages into a typed result. On failure Value is always an
        /// empty UpdateFertiDataResult, even if data was computed. On success Value is set only
        /// when a result is passed.
        /// </summary>
        private BusinessResult<UpdateFertiDataResult> GetBusinessResult(UpdateFertiDataResult updateFertiDataResult = null)
        {
            BusinessResult<UpdateFertiDataResult> businessResult = new BusinessResult<UpdateFertiDataResult>();
            businessResult.Merge(_currentBusinessResult);

            if (!_currentBusinessResult.IsSuccess) businessResult.Value = new UpdateFertiDataResult();
            else if(updateFertiDataResult != null) businessResult.Value = updateFertiDataResult;

            return businessResult;
        }

        #endregion

        #region Set common properties

        /// <summary>
        /// Recreates the collections so nothing from a previous Execute leaks in, then resolves the
        /// farm and harvest years used by every later query.
        /// </summary>
        private void SetCommonProperties()
        {
            _calcWithSavingFertiPlots = new FertiPlotCollection();
            _resetDataFertiPlots = new FertiPlotCollection();

            _calcPlots = new PlotCollection();
            _calcActionIdsWithPlotIds = new Dictionary<Guid, HashSet<Guid>>();

            // Only the first farm id drives the farm group lookup and the harvest-year map, so
            // FarmIds must contain at least one id here.
            _farmId = _currentParameters.FarmIds[0];
            // Per-farm harvest years win over the general list. For example, links {F1: [Y2]} with
            // FarmIds [F1] give [Y2] even if HarvestYearIds is [Y1, Y2].
            if (_currentParameters.FarmIdsHarvestYearIdsLinks.IsNotNullOrEmpty() && _currentParameters.FarmIdsHarvestYearIdsLinks.ContainsKey(_farmId))
            {
                _harvestYearIds = _currentParameters.FarmIdsHarvestYearIdsLinks[_farmId];
            }
            else
            {
                _harvestYearIds = _currentParameters.HarvestYearIds;
            }
        }

        #region Get plot to compute ids

        /// <summary>
        /// Collects the plots whose own plot data must be recalculated: plots matching the crop or
        /// variety ids, plus any explicit plot ids.
        /// </summary>
        private void GetPlotToComputeIds()
        {
            _plotToComputeIds = new HashSet<Guid>();
            if (_currentParameters.CropIds.IsNotNullOrEmpty() || _currentParameters.VarietyIds.IsNotNullOrEmpty())
            {
                LoadPlotIdsParams loadPlotIdsParams = GetLoadPlotIdsParams();
                loadPlotIdsParams.CropIds = _currentParameters.CropIds;
                loadPlotIdsParams.VarietyIds = _currentParameters.VarietyIds;

                // Crop and variety ids go in one query, restricted to the farms and harvest years
                // from GetLoadPlotIdsParams.
                _plotToComputeIds.UnionWith(PlotDalService.LoadPlotIdsFromPlot(loadPlotIdsParams, null, _currentBusinessResult));
                if (!_currentBusinessResult.IsSuccess) return;
            }
            if(_currentParameters.PlotIds.IsNotNullOrEmpty())
            {
                // Explicit plot ids are added even when the crop query returned nothing.
                _plotToComputeIds.UnionWith(_currentParameters.PlotIds);
            }
        }

        #endregion

        #region Load plots

        private void LoadPlots()
        {
            // No plot ids means no service call, and _calcPlots stays empty.
            if(_plotToComputeIds.IsEmpty()) return;

            PlotFilter plotFilter = new PlotFilter
            {
                Ids = new HashSet<Guid>(_plotToComputeIds),
                LoadingLevel = LoadingLevel.Full
            };
            // Only the light, input main and crop info levels are requested. The out value is
            // discarded.
            var businessResult = InputPlotService.LoadPlots(plotFilter, PlotInfoLevels.LightPlot | PlotInfoLevels.InputPlotMainInfo | PlotInfoLevels.PlotCropInfo, out _);
            _currentBusinessResult.Merge(businessResult);
            // A successful but empty or null Value just leaves _calcPlots empty.
            if (!_currentBusinessResult.IsSuccess || businessResult.Value.IsNullOrEmpty()) return;

            _calcPlots.AddRange(businessResult.Value);
        }

        #endregion

        #region Get changing plot ids

        /// <summary>
        /// Finds plots whose ferti plots match the given crops and are flagged for crop
        /// reinitialization; these feed the reset collection. The set is created before the early
        /// return, because GetChangingAllPlotIds and LoadActionsByPlotIds read it even when no crop
        /// ids were passed.
        /// </summary>
        private void GetChangingCropPlotIds()
        {
            _changingCropPlotIds = new HashSet<Guid>();
            if (_currentParameters.CropIds.IsNullOrEmpty()) return;

            LoadPlotIdsParams loadPlotIdsParams = GetLoadPlotIdsParams();
            loadPlotIdsParams.CropIds = _currentParameters.CropIds;
            loadPlotIdsParams.OnlyFertiCropToReinitialize = true;

            _changingCropPlotIds = new HashSet<Guid>();
            // Errors land in the shared result, which GetChangingPlotIds checks right after this
            // call.
            _changingCropPlotIds.UnionWith(PlotDalService.LoadPlotIdsFromFertiPlot(loadPlotIdsParams, null, _currentBusinessResult));
        }

        /// <summary>
        /// Finds plots whose existing ferti plots match the crops, varieties or fertilizers, and so
        /// need recalculation rather than reset.
        /// </summary>
        private void GetChangingAllPlotIds()
        {
            _changingAllPlotIds = new HashSet<Guid>();

            if (_currentParameters.CropIds.IsNotNullOrEmpty())
            {
                LoadPlotIdsParams loadPlotsByCrop = GetLoadPlotIdsParams();
                loadPlotsByCrop.CropIds = _currentParameters.CropIds;

                _changingAllPlotIds.UnionWith(PlotDalService.LoadPlotIdsFromFertiPlot(loadPlotsByCrop, null, _currentBusinessResult));
                if (!_currentBusinessResult.IsSuccess) return;

                // Plots already marked for crop reset are dropped from the crop matches so they
                // end in one list. For example, matches {P1, P2} with reset {P2} leave {P1}. The
                // variety and fertilizer matches below are not filtered this way.
                _changingAllPlotIds.RemoveWhere(x => _changingCropPlotIds.Contains(x));
            }

            if (_currentParameters.VarietyIds.IsNotNullOrEmpty() || _currentParameters.FertilizerIds.IsNotNullOrEmpty())
            {
                LoadPlotIdsParams loadPlotsByVariety = GetLoadPlotIdsParams();
                loadPlotsByVariety.VarietyIds = _currentParameters.VarietyIds;
                // Variety and fertilizer ids share one query, and either may be null or empty.
                loadPlotsByVariety.FertiPlotFertilizerIds = _currentParameters.FertilizerIds;

                _changingAllPlotIds.UnionWith(PlotDalService.LoadPlotIdsFromFertiPlot(loadPlotsByVariety, null, _currentBusinessResult));
            }
        }

        /// <summary>
        /// Base filter for every id query: the farms from the parameters and the resolved harvest
        /// years. Each call returns a new object, so callers can add criteria without affecting
        /// other queries.
        /// </summary>
        private LoadPlotIdsParams GetLoadPlotIdsParams()
        {
            return new LoadPlotIdsParams
            {
                FarmIds = _currentParameters.FarmIds,
                HarvestYearIds = _harvestYearIds
            };
        }

        /// <summary>
        /// The crop set must be built first, because GetChangingAllPlotIds subtracts it. The
        /// burying and explicit plot ids are then added to the recalculation set only.
        /// </summary>
        private void GetChangingPlotIds()
        {
            // on applique des X sur lesquel il n'y a pas de conseil
            GetChangingCropPlotIds();
            if (!_currentBusinessResult.IsSuccess) return;

            // on applique des X sur lesquel il y a déjà des conseils
            GetChangingAllPlotIds();
            if (!_currentBusinessResult.IsSuccess) return;

            LoadPlotIdsParams loadPlotIdsParams = GetLoadPlotIdsParams();
            // RequestWithAnd applies to both burying queries. Each criterion is cleared after its
            // query, so the mode query and the delay query run separately instead of being
            // combined.
            loadPlotIdsParams.RequestWithAnd = true;

            // on applique des Y sur lesquel il y a déjà des conseils
            if (_currentParameters.BuryingModeIds.IsNotNullOrEmpty())
            {
                loadPlotIdsParams.PlotBurryingModeIds = _currentParameters.BuryingModeIds;

                // Unlike the queries above, this one goes through a PlotDalService instance and
                // LoadPlotIds rather than the ferti plot lookup.
                var plotByBurryingModeIds = new PlotDalService().LoadPlotIds(loadPlotIdsParams, businessResult: _currentBusinessResult);
                if (!_currentBusinessResult.IsSuccess) return;
                _changingAllPlotIds.UnionWith(plotByBurryingModeIds);

                loadPlotIdsParams.PlotBurryingModeIds = null;
            }
            if (_currentParameters.BuryingDelayIds.IsNotNullOrEmpty())
            {
                loadPlotIdsParams.PlotBurryingDelayIds = _currentParameters.BuryingDelayIds;

                var plotByBurryingDelayIds = new PlotDalService().LoadPlotIds(loadPlotIdsParams, businessResult: _currentBusinessResult);
                if (!_currentBusinessResult.IsSuccess) return;
                _changingAllPlotIds.UnionWith(plotByBurryingDelayIds);

                loadPlotIdsParams.PlotBurryingDelayIds = null;
            }

            // on ajout ceux éventuellement transmis pour eviter des erreurs
            if (_currentParameters.PlotIds.IsNotNullOrEmpty())
            {
                _changingAllPlotIds.UnionWith(_currentParameters.PlotIds);
            }
        }

        #endregion

        #region Load actions

        /// <summary>
        /// Fills _calcActionIdsWithPlotIds with fertilizer actions related to the changed plots,
        /// fertilizers, growth stages or explicit action ids. With no criterion at all it returns
        /// and no action is loaded.
        /// </summary>
        private void LoadActions()
        {
            bool managePlotIds = _changingAllPlotIds.IsNotNullOrEmpty() || _plotToComputeIds.IsNotNullOrEmpty();
            bool manageGrowthStageIds = _currentParameters.GrowthStageIds.IsNotNullOrEmpty();
            bool manageFertilizerIds = _currentParameters.FertilizerIds.IsNotNullOrEmpty();
            bool manageActionIds = _currentParameters.ActionIds.IsNotNullOrEmpty();
            // A non-empty FarmIdsHarvestYearIdsLinks replaces the per-criterion queries with
            // loading every action and every ferti plot of each harvest year.
            bool calcAllFertiPlot = _currentParameters.FarmIdsHarvestYearIdsLinks.IsNotNullOrEmpty();

            // Si on n'est pas sur un ensemble de filtre de calcul on ne fait pas le calcul.
            if (!managePlotIds && !manageGrowthStageIds && !manageFertilizerIds && !manageActionIds && !calcAllFertiPlot) return;

            // Actions are then filtered by both the farms and the farm group of the first farm.
            Guid farmGroupId = FarmDalService.GetFarmGroupId(_farmId, businessResult: _currentBusinessResult);
            if (!_currentBusinessResult.IsSuccess) return;

            // One filter object is reused for every year and criterion. Each sub-loader sets its
            // criterion and resets it to null afterwards; a missed reset would narrow every later
            // query.
            ActionFilter actionFilter = new ActionFilter
            {
                RespectThreshold = false,
                SupplyCategories = SupplyCategories.Fertilizer,
                OnlyExistingUnClosedAdvisedLoaded = true,
                DefaultFilterSettings = new DefaultFilterSettings { FarmIds = _currentParameters.FarmIds, FarmGroupIds = new List<Guid> { farmGroupId } },
                LoadingLevel = LoadingLevel.IdAndBasicInfo,
                ActionInfoLevel = ActionInfoLevels.CropInfo | ActionInfoLevels.SoilMainInfo
            };

            var actionDalService = new ActionDalService();
            actionDalService.SetFunctionManager(GetFunctionManager());
            // GetFunctionManager writes its errors into the shared result, which is checked here.
            if (!_currentBusinessResult.IsSuccess) return;

            foreach (Guid harvestYearId in _harvestYearIds)
            {
                // Overwritten on each iteration, so each sub-load sees only the current year.
                actionFilter.DefaultFilterSettings.HarvestYearId = harvestYearId;

                if (calcAllFertiPlot)
                {
                    // Uses the base filter with no plot, supply or growth stage criterion, so
                    // every matching fertilizer action of the year is loaded.
                    LoadActions(actionFilter);
                    LoadFertiPlotsByHarvestYearId(harvestYearId);
                }
                else
                {
                    LoadActionsByPlotIds(managePlotIds, actionFilter);
                    LoadActionsByFertilizerIds(manageFertilizerIds, actionFilter);
                    LoadActionsByGrowStageIds(manageGrowthStageIds, actionFilter);
                }
            }

            // Runs once after the loop with its own filter, which is not bound to farms or years.
            LoadActionsByIds(manageActionIds);
        }

        /// <summary>
        /// Loads every ferti plot of the farms for one year, with no plot or advice kind
        /// restriction, into the calc-with-saving collection. Because it is called from
        /// LoadActions, it runs even when IsCalcFertiPlotsEnable is false.
        /// </summary>
        private void LoadFertiPlotsByHarvestYearId(Guid harvestYearId)
        {
            if(!_currentBusinessResult.IsSuccess) return;

            FertiPlotFilter fertiPlotFilter = new FertiPlotFilter
            {
                LoadingLevel = LoadingLevel.IdAndBasicInfo,
                PlotIds = null,
                FertiPlotInfoLevels = FertiPlotInfoLevels.MainInfo | FertiPlotInfoLevels.FertiPlotAdviceInfo,
                IsFertiPlotCreating = false,
                DefaultFilterSettings = new DefaultFilterSettings
                {
                    FarmIds = _currentParameters.FarmIds,
                    HarvestYearId = harvestYearId
                }
            };

            BusinessResult<FertiPlotCollection> fertiPlotResult = FertiService.LoadFertiPlots(fertiPlotFilter);
            _currentBusinessResult.Merge(fertiPlotResult);
            if (!_currentBusinessResult.IsSuccess) return;

            if (fertiPlotResult.IsSuccess && fertiPlotResult.Value.IsNotNullOrEmpty()) _calcWithSavingFertiPlots.AddRange(fertiPlotResult.Value);
        }

        /// <summary>
        /// Merges one action query into the map. For example, an existing {A: {p1}} plus a result
        /// {A: {p2}, B: {p3}} gives {A: {p1, p2}, B: {p3}}.
        /// </summary>
        private void LoadActions(ActionFilter actionFilter)
        {
            BusinessResult<Dictionary<Guid, HashSet<Guid>>> loadActionIdsWithDependencyResult = ActionDalService.LoadActionIdsWithDependency(actionFilter, null);
            _currentBusinessResult.Merge(loadActionIdsWithDependencyResult);
            if (!_currentBusinessResult.IsSuccess || loadActionIdsWithDependencyResult.Value.IsNullOrEmpty()) return;

            foreach (KeyValuePair<Guid, HashSet<Guid>> actionIdWithPlotId in loadActionIdsWithDependencyResult.Value)
            {
                // New keys keep the set returned by the service, and later loads union into that
                // same set.
                if (_calcActionIdsWithPlotIds.ContainsKey(actionIdWithPlotId.Key)) _calcActionIdsWithPlotIds[actionIdWithPlotId.Key].UnionWith(actionIdWithPlotId.Value);
                else _calcActionIdsWithPlotIds.Add(actionIdWithPlotId.Key, actionIdWithPlotId.Value);
            }
        }

        /// <summary>
        /// Queries actions on the union of the recalculation, compute and crop-reset plot sets.
        /// </summary>
        private void LoadActionsByPlotIds(bool managePlotIds, ActionFilter actionFilter)
        {
            if (!managePlotIds || !_currentBusinessResult.IsSuccess) return;

            actionFilter.PlotIds = new List<Guid>();

            if (_changingAllPlotIds.IsNotNullOrEmpty()) 
                actionFilter.PlotIds.AddRange(_changingAllPlotIds);

            if (_plotToComputeIds.IsNotNullOrEmpty()) 
                actionFilter.PlotIds.AddRange(_plotToComputeIds);

            if (_changingCropPlotIds.IsNotNullOrEmpty())
                actionFilter.PlotIds.AddRange(_changingCropPlotIds);

            if (actionFilter.PlotIds.Count > 0)
            {
                // Removes overlaps between the three sets. For example, [P1, P2] + [P2] + []
                // becomes [P1, P2].
                actionFilter.PlotIds = actionFilter.PlotIds.Distinct().ToList();
            }

            ActionFilterSettings previousActionFilterSettings = actionFilter.ActionFilterSettings;
            // When ferti plot calculation is off, only closed actions are requested. The previous
            // settings are restored after the load, so the fertilizer and growth stage queries are
            // unaffected.
            if (!_currentParameters.IsCalcFertiPlotsEnable)
                actionFilter.ActionFilterSettings = new ActionFilterSettings {ActionStatuses = ActionStatuses.Closed};

            LoadActions(actionFilter);
            actionFilter.PlotIds = null;
            actionFilter.ActionFilterSettings = previousActionFilterSettings;
        }

        private void LoadActionsByFertilizerIds(bool manageFertilizerIds, ActionFilter actionFilter)
        {
            if (!manageFertilizerIds || !_currentBusinessResult.IsSuccess)  return;

            actionFilter.SupplyIds = _currentParameters.FertilizerIds;
            // Already true on the shared filter; it is set again for this query.
            actionFilter.OnlyExistingUnClosedAdvisedLoaded = true;

            LoadActions(actionFilter);
            actionFilter.SupplyIds = null;
        }

        private void LoadActionsByGrowStageIds(bool manageGrowthStageIds, ActionFilter actionFilter)
        {
            if (!manageGrowthStageIds || !_currentBusinessResult.IsSuccess) return;

            actionFilter.GrowthStageIds = _currentParameters.GrowthStageIds;

            LoadActions(actionFilter);
            actionFilter.GrowthStageIds = null;
        }

        /// <summary>
        /// Loads the explicitly requested actions at full loading level, with no farm, year or
        /// fertilizer category restriction.
        /// </summary>
        private void LoadActionsByIds(bool manageActionIds)
        {
            if (!manageActionIds || !_currentBusinessResult.IsSuccess) return;

            ActionFilter actionFilter = new ActionFilter
            {
                Ids = new HashSet<Guid>(),
                LoadingLevel = LoadingLevel.Full,
                ActionInfoLevel = ActionInfoLevels.CropInfo | ActionInfoLevels.SoilMainInfo
            };
            foreach (Guid actionId in _currentParameters.ActionIds)
            {
                actionFilter.Ids.Add(actionId);
            }

            // Ids and ActionIds both carry the requested action ids.
            actionFilter.ActionIds = _currentParameters.ActionIds;
            LoadActions(actionFilter);
        }

        #endregion

        #endregion

        #region FunctionManager

        /// <summary>
        /// Its errors go into the shared result rather than being returned.
        /// </summary>
        private FunctionManager GetFunctionManager()
        {
            return ComputeRightDalService.GetFunctions(businessResult: _currentBusinessResult);
        }

        #endregion

        #region Load plots

        /// <summary>
        /// Runs only when calculation is enabled and stops at the first failed load. The order is:
        /// crop-reset plots, changed plots, explicit ferti plot ids, then plots of the loaded
        /// actions.
        /// </summary>
        private void LoadFertiPlots()
        {
            if(!_currentParameters.IsCalcFertiPlotsEnable) return;

            if(!GetChangingFertiPlot(_changingCropPlotIds, null, _resetDataFertiPlots)) return;

            if (!GetChangingFertiPlot(_changingAllPlotIds, null, _calcWithSavingFertiPlots)) return;

            if (!GetChangingFertiPlot(null, _currentParameters.FertiPlotIds, _calcWithSavingFertiPlots)) return;

            // Skipped when FarmIdsHarvestYearIdsLinks is set, because LoadActions has then already
            // loaded every ferti plot of each year into the calc collection.
            if (_calcActionIdsWithPlotIds.IsNotNullOrEmpty() && _currentParameters.FarmIdsHarvestYearIdsLinks.IsNullOrEmpty() && _currentParameters.IsCalcFertiPlotsEnable)
            {
                // On prend toute les parcelles concernées par les actions qui ont été modifiées
                var plotsToKeep = new HashSet<Guid>(_calcActionIdsWithPlotIds.Values.SelectMany(x => x));

                // The return value is ignored; a failure still sits in the shared result, which
                // Execute checks next.
                GetChangingFertiPlot(plotsToKeep, null, _calcWithSavingFertiPlots);
            }
        }

        /// <summary>
        /// Loads ferti plots by plot ids, by ferti plot ids, or both, into the given collection. It
        /// returns false only when the shared result has failed.
        /// </summary>
        private bool GetChangingFertiPlot(HashSet<Guid> changingPlotIds, List<Guid> ids, FertiPlotCollection results)
        {
            // Nothing to filter on means no query and a true return, so LoadFertiPlots keeps
            // going.
            if(changingPlotIds.IsNullOrEmpty() && ids.IsNullOrEmpty()) return true;

            // Only ferti plots with the Auto advice kind that are not being created are loaded, at
            // full level.
            FertiPlotFilter fertiPlotFilter = new FertiPlotFilter
            {
                IsFertiPlotCreating = false,
                FertiPlotAdviceKind = FertiPlotAdviceKind.Auto,
                LoadingLevel = LoadingLevel.Full,
                FertiPlotInfoLevels = FertiPlotInfoLevels.MainInfo | FertiPlotInfoLevels.FertiPlotAdviceInfo
            };
            if (changingPlotIds.IsNotNullOrEmpty()) fertiPlotFilter.PlotIds = changingPlotIds;
            // When both plot ids and ferti plot ids are passed, both criteria are set on one
            // filter.
            if (ids.IsNotNullOrEmpty()) fertiPlotFilter.Ids = new HashSet<Guid>(ids);

            BusinessResult<FertiPlotCollection> fertiPlotResult = FertiService.LoadFertiPlots(fertiPlotFilter);
            _currentBusinessResult.Merge(fertiPlotResult);
            if(!_currentBusinessResult.IsSuccess) return false;

            results.AddRange(fertiPlotResult.Value);
            return true;
        }

        #endregion

        #region Method

        /// <summary>
        /// Deduplicates both ferti plot lists with FertiPlotComparer and gives reset priority over
        /// recalculation. For example, reset {F1} and calc {F1, F2, F2} end as reset {F1} and calc
        /// {F2}.
        /// </summary>
        private UpdateFertiDataResult ComputeResults()
        {
            if (_resetDataFertiPlots.IsNotNullOrEmpty())
            {
                _resetDataFertiPlots = new FertiPlotCollection(_resetDataFertiPlots.Distinct(new FertiPlotComparer()));
            }
            if (_resetDataFertiPlots.IsNotNullOrEmpty() && _calcWithSavingFertiPlots.IsNotNullOrEmpty())
            {
                FertiPlotCollection removedResetDatas = _resetDataFertiPlots;
                // Any ferti plot whose id is also in the reset list is dropped from the calc list.
                _calcWithSavingFertiPlots.RemoveAll(x => removedResetDatas.Exists(y => x.Id.IsEqual(y.Id)));
            }
            if (_calcWithSavingFertiPlots.IsNotNullOrEmpty())
            {
                _calcWithSavingFertiPlots = new FertiPlotCollection(_calcWithSavingFertiPlots.Distinct(new FertiPlotComparer()));
            }

            UpdateFertiDataResult result = new UpdateFertiDataResult();
            // Each collection is copied into the result only when non-empty. Otherwise the
            // property keeps its UpdateFertiDataResult default.
            if (_calcActionIdsWithPlotIds.Keys.IsNotNullOrEmpty())
            {
                result.CalcActionIds = _calcActionIdsWithPlotIds.Keys.ToList();
            }
            if (_calcWithSavingFertiPlots.IsNotNullOrEmpty())
            {
                result.CalcWithSavingFertiPlots = _calcWithSavingFertiPlots;
            }
            if (_resetDataFertiPlots.IsNotNullOrEmpty())
            {
                result.ResetDataFertiPlots = _resetDataFertiPlots;
            }
            if (_calcPlots.IsNotNullOrEmpty())
            {
                result.CalcPlots = _calcPlots;
            }

            return result;
        }

        #endregion

        #region Fields

        /// <summary>
        /// Set by Execute and read by every step.
        /// </summary>
        private UpdateFertiDataParams _currentParameters;
        private BusinessResult _currentBusinessResult;

        private List<Guid> _harvestYearIds;

        private Guid _farmId;
        /// <summary>
        /// Plots whose plot data is loaded and returned as CalcPlots. It also widens the plot-based
        /// action query.
        /// </summary>
        private HashSet<Guid> _plotToComputeIds;

        /// <summary>
        /// The crop set feeds the reset list and the other set feeds recalculation; both restrict
        /// the plot-based action query.
        /// </summary>
        private HashSet<Guid> _changingCropPlotIds;
        private HashSet<Guid> _changingAllPlotIds;

        #endregion
    }
}
