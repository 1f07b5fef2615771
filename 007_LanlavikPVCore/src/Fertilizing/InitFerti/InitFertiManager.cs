/*
 * Builds and initializes fertilization plot records for a batch of plots, then runs them through a
 * converter and a shared engine to fill values that depend on computation. Execute runs fixed
 * phases: load plots (current, undersown, previous, penultimate), their fertilization records,
 * soil analyses, crops and varieties into fields; have each InitFerti helper load its data for the
 * whole batch; run the per-plot initializers; convert to engine data; rerun engine-dependent
 * initializers per plot; convert again. Every phase reads the fields filled by earlier phases, so
 * the phases must run in this order, and each stops at the first violation.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Analysis.SoilAnalysis;
using Lanlavik.PV.Common.Fertilizing;
using Lanlavik.PV.Common.List.Crop;
using Lanlavik.PV.Common.List.Unit;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.PV.Common.Right;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Core.Analysis.SoilAnalysis;
using Lanlavik.PV.Core.Fertilizing.Converter;
using Lanlavik.PV.Core.List;
using Lanlavik.PV.Core.Parcels.Plot;
using Lanlavik.PV.Engine.Fertilizing;

namespace Lanlavik.PV.Core.Fertilizing.InitFerti
{
    using Plot = Lanlavik.PV.Common.Parcels.Plot.Plot;
    /// <summary>
    /// Holds per-run state in fields, so one call to Execute fills them before any private method
    /// reads them; the private helpers are not meant to be called on their own.
    /// </summary>
    public class InitFertiManager
    {
        #region Fields

        /// <summary>
        /// Unit list handed to the history and analysis initializers so they can convert
        /// quantities.
        /// </summary>
        private readonly UnitCollection _memorizedUnits;
        /// <summary>
        /// Converts the fertilization plots into engine data; its Result is read right after each
        /// successful conversion.
        /// </summary>
        private readonly FEDConverter _fedConverter;
        /// <summary>
        /// Single engine instance shared by all plots; InitializeEngineData re-targets it to one
        /// plot and one element before each engine step.
        /// </summary>
        private readonly FertiEngineBase _currentFertiEngine;
        private ServiceLevel _serviceLevel;
        /// <summary>
        /// Engine data produced by the first conversion; one entry per fertilization plot, looked
        /// up by FertiPlotId.
        /// </summary>
        private FertiEngineDataCollection _fertiEngineData;
        /// <summary>
        /// Plots named by PreviousPlotId of the loaded current plots, plus the undersown plots
        /// linked to them.
        /// </summary>
        private PlotCollection _previousPlots = new PlotCollection();
        /// <summary>
        /// Plots named by PreviousPlotId of the previous plots, two steps back from the current
        /// plots.
        /// </summary>
        private PlotCollection _penultimatePlots = new PlotCollection();
        private LookupCropCollection _lookupCrops = new LookupCropCollection();
        private SoilAnalysisCollection _soilAnalysis = new SoilAnalysisCollection();

        //InitFerti classes
        private readonly FertiInitHelperService _fertiInitHelperService = new FertiInitHelperService();
        /// <summary>
        /// The three helper services are created once and passed to several initializers, so those
        /// initializers work from the same helper instances.
        /// </summary>
        private readonly FertiListDataHelperService _fertiListDataHelperService = new FertiListDataHelperService();
        private readonly FertiGroupDataHelperService _fertiGroupDataHelperService = new FertiGroupDataHelperService();
        private InitFertiDescription _initFertiDescription;
        private InitFertiWeather _initFertiWeather;
        private InitFertiCrop _initFertiCrop;
        private InitFertiOAD _initFertiOAD;
        private InitFertiHistory _initFertiHistory;
        private InitFertiRemains _initFertiRemains;
        private InitFertiAnalysis _initFertiAnalysis;
        private InitFertiPreviousInput _initFertiPreviousInput;

        /// <summary>
        /// Caller input keyed by fertilization plot id; each value pairs the plot with the elements
        /// to initialize on it.
        /// </summary>
        private Dictionary<Guid, KeyValuePair<FertiPlot, FertiElements>> _fertiElementsOnFertiPlotsToInitialize;

        /// <summary>
        /// Current plots plus any undersown and next-undersown plots, loaded in one query from
        /// _plotIds.
        /// </summary>
        private PlotCollection _plots;
        /// <summary>
        /// Readonly but filled in two passes: GetPlotLinkedData adds previous plot ids, then
        /// LoadPlots adds the previous plots' undersown plot ids.
        /// </summary>
        private readonly HashSet<Guid> _previousPlotIds = new HashSet<Guid>();
        /// <summary>
        /// Not readonly because LoadPlots replaces it with a new set that adds the crop ids of the
        /// loaded previous plots.
        /// </summary>
        private HashSet<Guid> _previousCropIds = new HashSet<Guid>();
        private readonly HashSet<Guid> _cropIds = new HashSet<Guid>();
        private readonly HashSet<Guid> _soilAnalysisIds = new HashSet<Guid>();
        /// <summary>
        /// Starts as the plot ids of the fertilization plots and grows with undersown ids before
        /// the plot query runs.
        /// </summary>
        private HashSet<Guid> _plotIds;
        private FertiPlotCollection _fertiPlots;
        private FertiPlotCollection _previousFertiPlots;
        private FertiPlotCollection _penultimateFertiPlots;
        private LookupFarmstarVarietyCollection _farmstarVarieties;
        /// <summary>
        /// Maps a plot id to its undersown plot id, or null when it has none; filled from the
        /// stored default data for "UndersownPlotId".
        /// </summary>
        private Dictionary<Guid, Guid?> _undersownPlotIds;
        private Dictionary<Guid, Guid?> _nextUndersownPlotIds;
        private Dictionary<Guid, Guid?> _previousUndersownPlotIds;
        /// <summary>
        /// Single year for the whole batch, taken from the first entry returned for "HarvestYear";
        /// stays 0 when nothing is returned.
        /// </summary>
        private int _harvestYear;

        #endregion

        #region Constructors

        /// <summary>
        /// Keeps the three collaborators; no data is loaded until Execute is called.
        /// </summary>
        public InitFertiManager(UnitCollection memorizedUnits, FertiEngineBase fertiEngine, FEDConverter fedConverter)
        {
            _memorizedUnits = memorizedUnits;
            _currentFertiEngine = fertiEngine;
            _fedConverter = fedConverter;
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Returns an empty result with no value when the input is null or empty. Otherwise the
        /// value is set only if every phase before the final conversion succeeds; on a violation
        /// the result is returned at once with Value unset.
        /// </summary>
        public BusinessResult<FertiPlotCollection> Execute(Dictionary<Guid, KeyValuePair<FertiPlot, FertiElements>> fertiElementsOnFertiPlotsToInitialize, ServiceLevel serviceLevel)
        {
            _fertiElementsOnFertiPlotsToInitialize = fertiElementsOnFertiPlotsToInitialize;
            _serviceLevel = serviceLevel;
            var result = new BusinessResult<FertiPlotCollection>();

            if (fertiElementsOnFertiPlotsToInitialize.IsNullOrEmpty())
            {
                return result;
            }

            // The working collection is built from the input's plots; all later steps mutate these
            // same instances.
            _fertiPlots = new FertiPlotCollection(fertiElementsOnFertiPlotsToInitialize.Values.Select(item => item.Key));

            //Preparation des besoins :
            //1 - Chargement des parcelles de l'intervention et des parcelles précédante.
            //2 - Chargement des intrants liés aux parcelles.
            //3 - Chargement des analyses liées aux parcelles.
            //4 - Chargement des productions (code, destination) liées aux parcelles et aux parcelles précédante.
            result.Merge(LoadNecessaryData());
            // Each phase merges its result and stops on the first violation, so later phases never
            // see partly loaded fields.
            if (result.HasViolations())
            {
                return result;
            }

            //Préparation des données
            result.Merge(PrepareData());
            if (result.HasViolations())
            {
                return result;
            }

            // First pass: initializers that need no engine run for every plot before any
            // conversion, because the converter works on the whole collection.
            foreach (var fertiPlot in _fertiPlots)
            {
                //Récupération des paramètres d'init
                var parameters = GetInitFertiPlotParameters(fertiPlot.Id);

                //Init DataSet
                result.Merge(InitData(fertiPlot, parameters));
                if (result.HasViolations())
                {
                    return result;
                }
            }

            //Conversion des données
            result.Merge(_fedConverter.ConvertFertiPlots(_fertiPlots));
            if (result.HasViolations())
            {
                return result;
            }

            // The engine data is only available after this conversion, so InitDataWithEngine
            // cannot run in the first loop.
            _fertiEngineData = _fedConverter.Result;
            // Second pass: parameters are rebuilt per plot from the same loaded fields, so they
            // match the ones used in the first pass.
            foreach (var fertiPlot in _fertiPlots)
            {
                //Récupération des paramètres d'init.
                var parameters = GetInitFertiPlotParameters(fertiPlot.Id);

                //Init avec pluvio
                result.Merge(InitDataWithEngine(fertiPlot, parameters));
                if (result.HasViolations())
                {
                    return result;
                }

                //Reset des propriétés crop dates impactées par le current run
                _initFertiCrop.ResetInvalidateDates(fertiPlot);

                // Reset des propriétés dates impactées par le current run
                InitFertiHistory.ResetInvalidateDates(fertiPlot);
            }

            //Recalcul des besoins avec les données initialisé à l'aide du pluvio
            result.Merge(_fedConverter.ConvertFertiPlots(_fertiPlots));

            // The collection is returned together with whatever the recomputing conversion
            // reported, since that last merge is not checked before assigning Value.
            result.Value = _fertiPlots;
            return result;
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Order matters: LoadPlots fills the previous-plot, crop and soil-analysis id sets that
        /// LoadFertiPlots, LoadSoilAnalysis and LoadCrops read; the varieties do not depend on
        /// them.
        /// </summary>
        private BusinessResult LoadNecessaryData()
        {
            var result = new BusinessResult();
            result.Merge(LoadPlots());
            if (result.HasViolations())
            {
                return result;
            }

            result.Merge(LoadFertiPlots());
            if (result.HasViolations())
            {
                return result;
            }

            result.Merge(LoadSoilAnalysis());
            if (result.HasViolations())
            {
                return result;
            }

            result.Merge(LoadCrops());
            if (result.HasViolations())
            {
                return result;
            }

            return result.Merge(LoadFarmstarVarieties());
        }

        /// <summary>
        /// Example: fertilization plots on P1 and P2, with P1 undersown by U1, give _plotIds {P1,
        /// P2, U1}, so U1 is loaded with the current plots and can later be found in _plots.
        /// Previous plots are then loaded, and their PreviousPlotId values give the penultimate
        /// plots.
        /// </summary>
        private BusinessResult LoadPlots()
        {
            var result = new BusinessResult();

            //On recupere les ids des parcelles
            _plotIds = new HashSet<Guid>(_fertiPlots.Select(fertiPlot => { return fertiPlot.FertiPlotDescription.PlotId; }));

            //On recupere les données par défaut
            _undersownPlotIds = FertiDalService.GetDefaultData<Guid?>("UndersownPlotId", _plotIds.ToList(), result);
            // The DAL call reports problems into the shared result, so it is checked right after
            // each call.
            if (result.HasViolations())
            {
                return result;
            }

            _nextUndersownPlotIds = FertiDalService.GetDefaultData<Guid?>("NextUndersownPlotId", _plotIds.ToList(), result);
            if (result.HasViolations())
            {
                return result;
            }

            if (_undersownPlotIds.IsNotNullOrEmpty())
            {
                foreach (var item in _undersownPlotIds.Where(item => item.Value.HasValue))
                {
                    _plotIds.Add(item.Value.Value);
                }
            }

            if (_nextUndersownPlotIds.IsNotNullOrEmpty())
            {
                foreach (var item in _nextUndersownPlotIds.Where(item => item.Value.HasValue))
                {
                    _plotIds.Add(item.Value.Value);
                }
            }

            //On recupere les parcelles
            var plotDalService = new PlotDalService();
            // With no plot ids nothing further is loaded, and _plots stays unassigned.
            if (_plotIds.IsNullOrEmpty())
            {
                return result;
            }

            var filter = new PlotFilter
            {
                LoadingLevel = LoadingLevel.Standard,
                Ids = _plotIds,
                RespectThreshold = false
            };
            // Current plots need soil data as well; previous and penultimate plots are loaded with
            // fewer info levels.
            var plotInfoLevels = PlotInfoLevels.Description | PlotInfoLevels.Soil | PlotInfoLevels.Sowing;

            _plots = plotDalService.LoadPlots(filter, plotInfoLevels, result);

            // Must run after _plots is loaded, since it reads PreviousPlotId and SoilAnalysisId
            // from those plots.
            result.Merge(GetPlotLinkedData());
            if (result.HasViolations())
            {
                return result;
            }

            // Looked up only after GetPlotLinkedData has filled _previousPlotIds, so undersown
            // plots of previous plots get the same treatment as those of current plots.
            _previousUndersownPlotIds = FertiDalService.GetDefaultData<Guid?>("UndersownPlotId", _previousPlotIds.ToList(),
                result);
            if (result.HasViolations())
            {
                return result;
            }

            if (_previousUndersownPlotIds.IsNotNullOrEmpty())
            {
                foreach (var item in _previousUndersownPlotIds.Where(item => item.Value.HasValue))
                {
                    // Adding these ids here makes
                    // GetPreviousUndersownPlotToInitFertiPlotParameters find them in
                    // _previousPlots.
                    _previousPlotIds.Add(item.Value.Value);
                }
            }

            if (_previousPlotIds.IsNullOrEmpty())
            {
                return result;
            }

            // The same filter object is reused; only Ids and the info levels change.
            filter.Ids = _previousPlotIds;
            plotInfoLevels = PlotInfoLevels.Sowing | PlotInfoLevels.PlotDescription;
            _previousPlots = plotDalService.LoadPlots(filter, plotInfoLevels, result);

            HashSet<Guid> penultimatePlotIds = null;
            if (_previousPlots.IsNotNullOrEmpty())
            {
                // Crops of previous plots are merged into _previousCropIds so LoadCrops also loads
                // them.
                _previousCropIds = new HashSet<Guid>(_previousCropIds
                    .Concat(_previousPlots.Where(item => item.PlotCrop.CropId.HasValue).Select(item => item.PlotCrop.CropId.Value)));
                // A set is used so two previous plots sharing a predecessor load it once.
                penultimatePlotIds = new HashSet<Guid>(_previousPlots
                    .Where(item => item.PlotDescription.PreviousPlotId.HasValue).Select(item => item.PlotDescription.PreviousPlotId.Value));
            }

            if (penultimatePlotIds.IsNullOrEmpty())
            {
                return result;
            }

            filter.Ids = penultimatePlotIds;
            plotInfoLevels = PlotInfoLevels.Sowing | PlotInfoLevels.PlotDescription;
            _penultimatePlots = plotDalService.LoadPlots(filter, plotInfoLevels, result);

            return result;
        }

        /// <summary>
        /// Only fertilization plots whose plot was loaded contribute ids; a missing plot is skipped
        /// rather than reported. Hash sets drop duplicates when several fertilization plots share a
        /// plot or crop.
        /// </summary>
        private BusinessResult GetPlotLinkedData()
        {
            foreach (var fertiPlotDescription in _fertiPlots.Select(item => item.FertiPlotDescription))
            {
                var plot = _plots.Find(item => item.Id.Equals(fertiPlotDescription.PlotId));
                if (plot == null)
                {
                    continue;
                }

                if (fertiPlotDescription.CropId.HasValue)
                {
                    _cropIds.Add(fertiPlotDescription.CropId.Value);
                }

                if (plot.PlotDescription.PreviousPlotId.HasValue)
                {
                    _previousPlotIds.Add(plot.PlotDescription.PreviousPlotId.Value);
                }

                if (plot.PlotDescription.SoilAnalysisId.HasValue)
                {
                    _soilAnalysisIds.Add(plot.PlotDescription.SoilAnalysisId.Value);
                }

                if (fertiPlotDescription.PreviousCropId.HasValue)
                {
                    _previousCropIds.Add(fertiPlotDescription.PreviousCropId.Value);
                }
            }

            var result = new BusinessResult();

            if (_plotIds.IsNotNullOrEmpty())
            {
                // Queried for every id in _plotIds, undersown ones included, and only the first
                // returned entry is kept.
                var harvestYears = FertiDalService.GetDefaultData<int>("HarvestYear", _plotIds.ToList(), result);
                if (harvestYears.IsNotNullOrEmpty())
                {
                    _harvestYear = harvestYears.First().Value;
                }
            }

            return result;
        }

        /// <summary>
        /// Loads fertilization records of previous plots, then those of the plots before them,
        /// using PreviousPlotId from the previous records' descriptions rather than from the plot
        /// data.
        /// </summary>
        private BusinessResult LoadFertiPlots()
        {
            var result = new BusinessResult();

            //Récupère les interventions sur les parcelles précédentes
            _previousFertiPlots = null;
            if (_previousPlotIds.IsNullOrEmpty())
            {
                return result;
            }

            // IsFertiPlotCreating is false because these are existing records being read.
            var filter = new FertiPlotFilter
            {
                IsFertiPlotCreating = false,
                LoadingLevel = LoadingLevel.Standard,
                PlotIds = _previousPlotIds,
                FertiPlotInfoLevels = FertiPlotInfoLevels.Element | FertiPlotInfoLevels.OAD
            };

            _previousFertiPlots = FertiDalService.LoadFertiPlots(filter, result);
            if (result.HasViolations())
            {
                return result;
            }

            // Stays null when no previous record names a predecessor, in which case the
            // penultimate records are not loaded.
            HashSet<Guid> preId = null;
            if (_previousFertiPlots != null)
            {
                if (_previousFertiPlots.IsNotNullOrEmpty())
                {
                    preId = new HashSet<Guid>(_previousFertiPlots
                        .Where(item => item.FertiPlotDescription.PreviousPlotId.HasValue)
                        .Select(item => item.FertiPlotDescription.PreviousPlotId.Value));
                }

                if (preId.IsNotNullOrEmpty())
                {
                    filter.LoadingLevel = LoadingLevel.Standard;
                    filter.PlotIds = preId;
                    filter.FertiPlotInfoLevels = FertiPlotInfoLevels.Element | FertiPlotInfoLevels.OAD;
                    _penultimateFertiPlots = FertiDalService.LoadFertiPlots(filter, result);
                }
            }

            return result;
        }

        private BusinessResult LoadSoilAnalysis()
        {
            var result = new BusinessResult();

            // No query is made when no loaded plot references an analysis; _soilAnalysis then
            // stays the empty collection set at construction.
            if (_soilAnalysisIds.IsNullOrEmpty())
            {
                return result;
            }

            var soilAnalysisFilter = new SoilAnalysisFilter();
            var soilAnalysisService = new SoilAnalysisDalService();
            var soilAnalysisInfoLevels = SoilAnalysisInfoLevels.Description | SoilAnalysisInfoLevels.Value | SoilAnalysisInfoLevels.Unit;
            // Ids are passed beside an empty filter, so only the linked analyses are requested.
            _soilAnalysis = soilAnalysisService.LoadSoilAnalyses(soilAnalysisFilter, LoadingLevel.Standard, _soilAnalysisIds,
                new DefaultFilterSettings(), soilAnalysisInfoLevels, result);

            return result;
        }

        /// <summary>
        /// Gathers every crop any later step may look up: current, previous (from descriptions and
        /// previous plots), penultimate plots' crops and previous records' previous crops. It needs
        /// LoadPlots and LoadFertiPlots to have run.
        /// </summary>
        private BusinessResult LoadCrops()
        {
            var result = new BusinessResult();

            //Rassemble tous les ids de cultures à charger
            var cropIds = new HashSet<Guid>();
            if (_cropIds.IsNotNullOrEmpty())
            {
                cropIds.UnionWith(_cropIds);
            }

            if (_previousCropIds.IsNotNullOrEmpty())
            {
                cropIds.UnionWith(_previousCropIds);
            }

            if (_penultimatePlots.IsNotNullOrEmpty())
            {
                cropIds.UnionWith(_penultimatePlots.Where(item => item.PlotCrop.CropId.HasValue).Select(item => item.PlotCrop.CropId.Value));
            }

            if (_previousFertiPlots.IsNotNullOrEmpty())
            {
                cropIds.UnionWith(_previousFertiPlots.Where(item => item.FertiPlotDescription.PreviousCropId.HasValue)
                    .Select(item => item.FertiPlotDescription.PreviousCropId.Value));
            }

            // With no crop ids the collection stays empty, and GetInitFertiPlotParameters finds no
            // crop.
            if (cropIds.IsNullOrEmpty())
            {
                return result;
            }

            //Charger les crops
            var filter = new LookupCropFilter
            {
                IdsToLoad = new HashSet<Guid> (cropIds),
                LoadingLevel = LoadingLevel.Standard,
                DataKinds = DataKinds.Read,
                CropInfoLevels = LookupCropInfoLevels.Description | LookupCropInfoLevels.Element
            };
            // The out parameter replaces the local result, so this method returns what the crop
            // load reported.
            _lookupCrops = new LoadListService().LoadCrops(filter, null, out result);

            return result;
        }

        /// <summary>
        /// Loads the variety list with the minimal filter convention, independent of the plots in
        /// this run, and passes it to the OAD initializer in PrepareData.
        /// </summary>
        private BusinessResult LoadFarmstarVarieties()
        {
            var mergedFunctionResult = new BusinessResult();
            var listService = new LoadListService();
            var filter = new LookupFarmstarVarietyFilter
                (GeneralFilterHelper.MinimalFilterConvention())
            {
                LoadingLevel = LoadingLevel.Full,
            };
            var lookupFarmstarVarietyResult = listService.LoadFarmstarVarieties(filter);
            _farmstarVarieties = lookupFarmstarVarietyResult.Value;
            mergedFunctionResult.Merge(lookupFarmstarVarietyResult);
            return mergedFunctionResult;
        }

        /// <summary>
        /// Creates each initializer and lets the ones with a GetData load their data once for the
        /// whole batch, using the id sets from LoadNecessaryData. The weather, remains and analysis
        /// initializers are only constructed here.
        /// </summary>
        private BusinessResult PrepareData()
        {
            var result = new BusinessResult();

            //Préparation des données.
            _initFertiDescription = new InitFertiDescription(_fertiListDataHelperService, _fertiInitHelperService);
            result.Merge(_initFertiDescription.GetData());
            if (result.HasViolations())
            {
                return result;
            }

            //Préparation des données.
            _initFertiWeather = new InitFertiWeather(_fertiInitHelperService);

            //Préparation des données.
            _initFertiCrop = new InitFertiCrop(_fertiListDataHelperService, _fertiGroupDataHelperService, _fertiInitHelperService);
            result.Merge(_initFertiCrop.GetData(_plotIds.ToList(), _cropIds.ToList()));
            if (result.HasViolations())
            {
                return result;
            }

            // The function manager is required by the OAD initializer and is only fetched here,
            // after crop data succeeded.
            var functionManager = ComputeRightDalService.GetFunctions(null, result, false);
            if (result.HasViolations())
            {
                return result;
            }

            //Préparation des données.
            _initFertiOAD = new InitFertiOAD(functionManager, _farmstarVarieties);
            result.Merge(_initFertiOAD.GetData(_plotIds.ToList()));
            if (result.HasViolations())
            {
                return result;
            }

            //Préparation des données.
            _initFertiHistory = new InitFertiHistory(_memorizedUnits, _fertiListDataHelperService);
            // Penultimate ids come from the loaded penultimate plots, so ids whose plot failed to
            // load are left out.
            var penultimatePlotIds = new HashSet<Guid>(_penultimatePlots.Select(item => item.Id));
            result.Merge(_initFertiHistory.GetData(_previousPlotIds.ToList(), penultimatePlotIds.ToList(), _previousCropIds.ToList()));
            if (result.HasViolations())
            {
                return result;
            }

            //Préparation des données.
            _initFertiRemains = new InitFertiRemains(_fertiListDataHelperService, _fertiGroupDataHelperService, _fertiInitHelperService);

            //Préparation des données.
            _initFertiAnalysis = new InitFertiAnalysis(_memorizedUnits);

            //Préparation des données.
            _initFertiPreviousInput = new InitFertiPreviousInput(_fertiListDataHelperService);
            result.Merge(_initFertiPreviousInput.GetData(_plotIds.ToList()));
            if (result.HasViolations())
            {
                return result;
            }

            return result;
        }

        /// <summary>
        /// Gathers, for one fertilization plot, the linked records from the loaded fields: plot,
        /// undersown plots, previous plot and its record, penultimate plot and its record, soil
        /// analysis, harvest year and main crop. Each link that cannot be resolved is left null.
        /// </summary>
        private InitFertiPlotParams GetInitFertiPlotParameters(Guid fertiPlotId)
        {
            // The caller's dictionary is keyed by the fertilization plot id, so the same lookup
            // gives both the plot and the elements to initialize.
            _fertiElementsOnFertiPlotsToInitialize.TryGetValue(fertiPlotId, out var kvp);
            var fertiPlot = kvp.Key;
            var parameters = new InitFertiPlotParams
            {
                ElementsToInitialize = kvp.Value,
                ServiceLevel = _serviceLevel,
                LookupCrops = _lookupCrops
            };

            //Récupération des paramètres.
            var plot = GetPlotToInitFertiPlotParameters(fertiPlot);
            parameters.Plot = plot;
            if (plot != null)
            {
                parameters.UndersownPlot = GetUndersownPlotToInitFertiPlotParameters(plot);
                parameters.NextUndersownPlot = GetNextUndersownPlotToInitFertiPlotParameters(plot);
                // The chain is followed one step at a time: plot to previous via PreviousPlotId,
                // then previous to penultimate via the previous plot's own PreviousPlotId.
                if (plot.PlotDescription.PreviousPlotId.HasValue)
                {
                    var previousPlot = GetPreviousPlotToInitFertiPlotParameters(plot);
                    parameters.PreviousPlot = previousPlot;
                    parameters.PreviousUndersownPlot = GetPreviousUndersownPlotToInitFertiPlotParameters(previousPlot);
                    parameters.PreviousFertiPlot = GetPreviousFertiPlotToInitFertiPlotParameters(previousPlot);
                    if (previousPlot != null && previousPlot.PlotDescription.PreviousPlotId.HasValue)
                    {
                        var penultimatePlot = GetPenultimatePlotToInitFertiPlotParameters(previousPlot);
                        parameters.PenultimatePlot = penultimatePlot;
                        parameters.PenultimateFertiPlot = GetPenultimateFertiPlotToInitFertiPlotParameters(penultimatePlot);
                    }
                }

                // Comparing the Guid with the nullable SoilAnalysisId matches nothing when the
                // plot has no analysis, leaving SoilAnalysis null.
                parameters.SoilAnalysis = _soilAnalysis.Find(item => item.Id == plot.PlotDescription.SoilAnalysisId);
            }

            parameters.HarvestYear = _harvestYear;

            // The crop comes from the fertilization plot description, not from the plot's own
            // sowing data.
            var crop = _lookupCrops.Find(item => item.Id == fertiPlot.FertiPlotDescription.CropId);
            parameters.MainLookupCrop = crop;

            return parameters;
        }

        private Plot GetPlotToInitFertiPlotParameters(FertiPlot fertiPlot)
        {
            return _plots.Find(item => item.Id.Equals(fertiPlot.FertiPlotDescription.PlotId));
        }

        /// <summary>
        /// Undersown plots were loaded together with the current plots, so they are searched in
        /// _plots; a null entry in the map means no undersown plot.
        /// </summary>
        private Plot GetUndersownPlotToInitFertiPlotParameters(Plot plot)
        {
            if (_undersownPlotIds.IsNullOrEmpty())
            {
                return null;
            }

            if (_undersownPlotIds.TryGetValue(plot.Id, out var undersownPlotId))
            {
                if (undersownPlotId.HasValue)
                {
                    return _plots.Find(item => item.Id.Equals(undersownPlotId.Value));
                }
            }

            return null;
        }

        /// <summary>
        /// Same lookup as the undersown plot, using the next-undersown map; these plots were also
        /// added to _plotIds before loading.
        /// </summary>
        private Plot GetNextUndersownPlotToInitFertiPlotParameters(Plot plot)
        {
            if (_nextUndersownPlotIds.IsNullOrEmpty())
            {
                return null;
            }

            if (_nextUndersownPlotIds.TryGetValue(plot.Id, out var nextUndersownPlotId))
            {
                if (nextUndersownPlotId.HasValue)
                {
                    return _plots.Find(item => item.Id.Equals(nextUndersownPlotId.Value));
                }
            }

            return null;
        }

        /// <summary>
        /// Previous plots live in their own collection, so a current plot never resolves to a
        /// previous one here.
        /// </summary>
        private Plot GetPreviousPlotToInitFertiPlotParameters(Plot plot)
        {
            if (_previousPlots.IsNullOrEmpty() || !plot.PlotDescription.PreviousPlotId.HasValue)
            {
                return null;
            }

            return _previousPlots.Find(item => item.Id.Equals(plot.PlotDescription.PreviousPlotId));
        }

        /// <summary>
        /// Searched in _previousPlots because LoadPlots added these ids to _previousPlotIds before
        /// loading that collection.
        /// </summary>
        private Plot GetPreviousUndersownPlotToInitFertiPlotParameters(Plot previousPlot)
        {
            if (previousPlot == null || _previousUndersownPlotIds.IsNullOrEmpty())
            {
                return null;
            }

            if (_previousUndersownPlotIds.TryGetValue(previousPlot.Id, out var previousUndersownPlotId))
            {
                if (previousUndersownPlotId.HasValue)
                {
                    return _previousPlots.Find(item => item.Id.Equals(previousUndersownPlotId.Value));
                }
            }

            return null;
        }

        /// <summary>
        /// Matches on PlotId, so the first record found for the previous plot is returned.
        /// </summary>
        private FertiPlot GetPreviousFertiPlotToInitFertiPlotParameters(Plot previousPlot)
        {
            if (previousPlot == null || _previousFertiPlots.IsNullOrEmpty())
            {
                return null;
            }

            return _previousFertiPlots.Find(item => item.FertiPlotDescription.PlotId.Equals(previousPlot.Id));
        }

        /// <summary>
        /// Called only when previousPlot is non-null and has a PreviousPlotId, so it is not
        /// null-checked here.
        /// </summary>
        private Plot GetPenultimatePlotToInitFertiPlotParameters(Plot previousPlot)
        {
            if (_penultimatePlots.IsNullOrEmpty())
            {
                return null;
            }

            return _penultimatePlots.Find(item => item.Id.Equals(previousPlot.PlotDescription.PreviousPlotId));
        }

        /// <summary>
        /// Returns null when no penultimate plot was resolved or no penultimate records were
        /// loaded.
        /// </summary>
        private FertiPlot GetPenultimateFertiPlotToInitFertiPlotParameters(Plot penultimatePlot)
        {
            if (penultimatePlot == null || _penultimateFertiPlots.IsNullOrEmpty())
            {
                return null;
            }

            return _penultimateFertiPlots.Find(item => item.FertiPlotDescription.PlotId == penultimatePlot.Id);
        }

        /// <summary>
        /// Runs the engine-free initializers on one plot in a fixed order, stopping at the first
        /// violation. The OAD and analysis steps, and the final dose step, return no result and are
        /// not checked.
        /// </summary>
        private BusinessResult InitData(FertiPlot fertiPlot, InitFertiPlotParams parameters)
        {
            var result = new BusinessResult();

            //Initialisation des données
            result.Merge(_initFertiDescription.Execute(fertiPlot, parameters));
            if (result.HasViolations())
            {
                return result;
            }

            result.Merge(_initFertiCrop.Execute(fertiPlot, parameters));
            if (result.HasViolations())
            {
                return result;
            }

            _initFertiOAD.Execute(fertiPlot, parameters);

            // Computed after the OAD step, so it reads the OADDescription as that step leaves it;
            // later steps read the flag from the parameters.
            parameters.HasFarmStarAndNForGRENGCOrHNormandieNOColza = HasFarmStarAndNForGRENGCOrHNormandieNOColza(fertiPlot, parameters.MainLookupCrop);

            result.Merge(_initFertiHistory.Execute(fertiPlot, parameters));
            if (result.HasViolations())
            {
                return result;
            }

            result.Merge(_initFertiRemains.Execute(fertiPlot, parameters));
            if (result.HasViolations())
            {
                return result;
            }

            InitFertiAnalysis.Execute(fertiPlot, parameters);

            result.Merge(_initFertiPreviousInput.Execute(fertiPlot, parameters));
            if (result.HasViolations())
            {
                return result;
            }

            InitFertiInclusiveDose.Execute(fertiPlot, parameters);

            return result;
        }

        /// <summary>
        /// Each engine step needs the shared engine aimed at this plot and one element first, so
        /// InitializeEngineData comes before the steps that use it. The weather step runs only when
        /// GetElementToInitPluvio returns an element other than None.
        /// </summary>
        private BusinessResult InitDataWithEngine(FertiPlot fertiPlot, InitFertiPlotParams parameters)
        {
            var result = new BusinessResult();

            //Initialisation des dates d'application que pour les plot qui ont un pluviomtre.
            FertiElements elementToInitPluvio = _initFertiWeather.GetElementToInitPluvio(fertiPlot, parameters);
            if (elementToInitPluvio != FertiElements.None)
            {
                InitializeEngineData(fertiPlot.Id, elementToInitPluvio);
                _initFertiWeather.Execute(fertiPlot, parameters, _currentFertiEngine);
            }

            //Recherche des données liées aux quantités d'azote contenues dans les analyses organiques
            InitializeEngineData(fertiPlot.Id, FertiElements.N);
            result.Merge(_initFertiAnalysis.Execute(fertiPlot, parameters, _currentFertiEngine));
            if (result.HasViolations())
            {
                return result;
            }
            //Initialisation des dates d'application.
            result.Merge(_initFertiRemains.Execute(fertiPlot, parameters, _currentFertiEngine));
            if (result.HasViolations())
            {
                return result;
            }
            //Initialisation des données liées au labour.
            _initFertiDescription.Execute(fertiPlot, parameters, _currentFertiEngine);

            //Initialisation des doses utilisées pour chaque apport.
            result.Merge(_initFertiCrop.Execute(fertiPlot, parameters, _currentFertiEngine));
            if (result.HasViolations())
            {
                return result;
            }

            //Recherche des données liées aux quantités de méthyl et e.coli contenues dans les analyses organiques
            InitializeEngineData(fertiPlot.Id, FertiElements.EColiAndMethyl);
            result.Merge(_initFertiAnalysis.Execute(fertiPlot, parameters, _currentFertiEngine));
            if (result.HasViolations())
            {
                return result;
            }
            //Initialisation des données liées au labour.
            _initFertiDescription.Execute(fertiPlot, parameters, _currentFertiEngine);

            //Calcul des dates d'application
            InitializeEngineData(fertiPlot.Id, FertiElements.P2O5);
            // The description step is repeated for P2O5 and then K2O, each after re-initializing
            // the engine for that element.
            _initFertiDescription.Execute(fertiPlot, parameters, _currentFertiEngine);

            //Calcul des dates d'application
            InitializeEngineData(fertiPlot.Id, FertiElements.K2O);
            _initFertiDescription.Execute(fertiPlot, parameters, _currentFertiEngine);

            return result;
        }

        /// <summary>
        /// First throws InvalidOperationException if the first conversion produced no engine data
        /// for this plot id.
        /// </summary>
        private void InitializeEngineData(Guid fertiPlotId, FertiElements element)
        {
            var fed = _fertiEngineData.First(fed => fed.FertiPlotId.Equals(fertiPlotId));
            _currentFertiEngine.Initialize(fed, element);
        }

        /// <summary>
        /// Returns false when the plot is null, has no OAD fertilizing id (null or empty Guid) or
        /// has no main crop. Otherwise it returns true only when FertilizingRule accepts the
        /// description and OAD id, and the crop's code is not in CanolaCodes.
        /// </summary>
        private static bool HasFarmStarAndNForGRENGCOrHNormandieNOColza(FertiPlot fertiPlot, LookupCrop lookupCrop)
        {
            if (fertiPlot == null ||
                GuidHelper.IsNullOrEmpty(fertiPlot.OADDescription?.OADFertilizingId) ||
                lookupCrop == null)
            {
                return false;
            }

            return FertilizingRule.HasFarmStarAndNForGRENGCOrHNormandie(fertiPlot.FertiPlotDescription, fertiPlot.OADDescription.OADFertilizingId.Value) &&
                   !FertiDataCode.CanolaCodes.Contains(lookupCrop.FertiCropCode);
        }

        #endregion
    }
}
