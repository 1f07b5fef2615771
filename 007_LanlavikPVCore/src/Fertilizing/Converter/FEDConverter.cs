/*
 * Converts fertilization plots or plain plots into FertiEngineData records and copies engine
 * results back onto fertilization plots. Each conversion first asks the shared loader to prepare
 * what it needs, then runs a single load, then maps every item through the in-mapper into a record
 * that is stored in Cache and appended to Result. The action conversions first convert only the
 * items not already cached. They then deep-copy each cached record once per action supply and map
 * the action onto that copy. Cache lives as long as the converter, while most calls replace
 * Result.
 */
using System;
using System.Linq;
using Lanlavik.Data;
using Lanlavik.PV.Common.Action;
using Lanlavik.PV.Common.Fertilizing;
using Lanlavik.PV.Common.List.Unit;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.PV.Engine.Fertilizing;

namespace Lanlavik.PV.Core.Fertilizing.Converter
{
    public class FEDConverter
    {
        #region Properties

        /// <summary>
        /// Holds the records from the latest conversion. A call that fails after creating or
        /// clearing it leaves it empty, and a call with no input leaves the previous records in
        /// place.
        /// </summary>
        public FertiEngineDataCollection Result { get; private set; }
        /// <summary>
        /// Permet de mettre en cache les FertiEngineData converti.
        /// </summary>
        public FEDConverterCache Cache { get; private set; }

        #endregion

        #region Constructor

        /// <summary>
        /// Constructeur de <see cref="FEDConverter"/>
        /// </summary>
        /// <param name="memorizedUnits">Collection d'unités mémorisées à utiliser par le convertisseur</param>
        public FEDConverter(UnitCollection memorizedUnits)
        {
            Cache = new FEDConverterCache();
            _loader = new FEDConverterLoader();
            // The in-mapper receives this same loader instance, so the mapper works on whatever
            // the converter's Prepare and Load calls have filled.
            _inMapper = new FEDInConverterMapper(_loader, memorizedUnits);            
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Converti une collection de Fertiplot et une action en en une collection de FertiEngineData
        /// Pour utilisation avec le Fertiplanner en ligne de commande (sur serveur)
        /// </summary>
        public BusinessResult ConvertAction(FertiPlotCollection fertiPlots, Common.Action.Action action)
        {
            // Exists compares fp.Id with the cache keys, so only plots that are not yet cached are
            // converted. If every plot is cached, the filtered collection is empty and
            // ConvertFertiPlots returns success without loading anything.
            var result = ConvertFertiPlots(new FertiPlotCollection(fertiPlots.Where(fp => !Cache.Exists(fp.Id))));
            // Removes the per-plot records that ConvertFertiPlots just put in Result, because this
            // call must end with one record per plot and supply. Result is null only if no earlier
            // conversion created it.
            Result?.Clear();
            if (!result.IsSuccess)
            {
                return result;
            }

            // Chargement des données spécifiques aux actions
            _loader.PrepareToLoadForAction(action);
            // Adds the outcome of the action load to the plot result, so a failure at either step
            // stops the call before any records are built.
            result.Merge(_loader.LoadForActions());
            if (!result.IsSuccess)
            {
                return result;
            }

            // With 3 plots and 2 supplies this gives 6 records. They are ordered plot by plot, and
            // within each plot the supplies follow the action's order.
            Result = new FertiEngineDataCollection(fertiPlots.Count * action.ActionSupplies.Count);

            foreach (FertiPlot fertiPlot in fertiPlots)
            {
                foreach (ActionSupply actionSupply in action.ActionSupplies)
                {
                    FertiEngineData fertiEngineData = new FertiEngineData();                    
                    // The deep copy gives each supply its own record. MapForAction therefore never
                    // changes the cached record, which later calls reuse.
                    CloneableManager.DeepCopy(Cache.Get(fertiPlot.Id), fertiEngineData);

                    // Matches on the FertiPlot's description PlotId. If the action has no entry
                    // for that plot, actionPlot is null and that null is passed to MapForAction.
                    var actionPlot = action.ActionPlots.FirstOrDefault(ap => ap.PlotId.IsEqual(fertiPlot.FertiPlotDescription.PlotId));
                    _inMapper.MapForAction(action, actionPlot, actionSupply, fertiEngineData);                    

                    Result.Add(fertiEngineData);
                }
            }

            return result;
        }

        /// <summary>
        /// Converti une collection de Fertiplot en FertiEngineData
        /// </summary>
        /// <param name="fertiPlots">Collection de Fertiplot</param>
        public BusinessResult ConvertFertiPlots(FertiPlotCollection fertiPlots)
        {
            BusinessResult result = new BusinessResult();
            // A null or empty input returns a new successful result and leaves Result untouched.
            if (fertiPlots != null && fertiPlots.Count > 0)
            {
                Result = new FertiEngineDataCollection(fertiPlots.Count);

                // Main plot crops are queued for the whole collection at once, and MapMainPlotCrop
                // later reads them through MainCropIds.
                _loader.PrepareToLoadMainPlotCrops(fertiPlots);

                foreach (FertiPlot fertiPlot in fertiPlots)
                {
                    // Lists and groups are queued for every plot, cached or not. Only the
                    // plot-specific data below is skipped for cached plots.
                    _loader.PrepareToLoadFertiListsAndFertiGroups(fertiPlot);

                    if (!Cache.Exists(fertiPlot.Id))
                    {
                        _loader.PrepareToLoadForFertiPlot(fertiPlot);
                    }
                }

                // Chargement des données spécifiques aux FertiPlots
                result = _loader.LoadForFertiPlots();
                // If the load fails, Result stays as the empty collection created above and Cache
                // is not changed.
                if (!result.IsSuccess)
                {
                    return result;
                }

                foreach (FertiPlot fertiPlot in fertiPlots)
                {
                    FertiEngineData fertiEngineData;

                    // A cached record is reused and remapped in place, so the object held by the
                    // cache is updated directly.
                    if (Cache.Exists(fertiPlot.Id))
                    {
                        fertiEngineData = Cache.Get(fertiPlot.Id);
                    }
                    else
                    {
                        fertiEngineData = new FertiEngineData();
                    }

                    _inMapper.MapForFertiPlot(fertiPlot, fertiEngineData);
                    _inMapper.MapMainPlotCrop(fertiPlot, _loader.MainCropIds);

                    // Add overwrites the entry under the same key, so a plot converted twice keeps
                    // a single cache entry.
                    Cache.Add(fertiEngineData);
                    Result.Add(fertiEngineData);
                }
            }

            return result;
        }

        /// <summary>
        /// Converti une collection de Plot en FertiEngineData
        /// </summary>
        /// <param name="plots">Collection de Plot</param>
        public BusinessResult ConvertPlots(PlotCollection plots)
        {
            BusinessResult result = new BusinessResult();
            // Returns success without touching Result when the input is null or empty.
            if (plots.IsNullOrEmpty())
            {
                return result;
            }            

            Result = new FertiEngineDataCollection(plots.Count);

            foreach (PV.Common.Parcels.Plot.Plot plot in plots)
            {                
                // Only uncached plots queue their data. Cached plots reuse their stored record in
                // the mapping loop below.
                if (!Cache.Exists(plot.Id))
                {
                    _loader.PrepareToLoadForPlot(plot);
                }
            }

            // Chargement des données spécifiques aux Plots
            result = _loader.LoadForPlots();
            if (!result.IsSuccess)
            {
                return result;
            }

            foreach (PV.Common.Parcels.Plot.Plot plot in plots)
            {
                FertiEngineData fertiEngineData;

                // Mapping des données du Plot
                if (Cache.Exists(plot.Id))
                {
                    fertiEngineData = Cache.Get(plot.Id);
                }
                else
                {
                    fertiEngineData = new FertiEngineData();
                }

                _inMapper.MapForPlot(plot, fertiEngineData);

                // The cache key is the record's FertiPlotId, or its PlotId when that is empty. The
                // mapper's output therefore decides which key is used here.
                Cache.Add(fertiEngineData);
                Result.Add(fertiEngineData);
            }

            return result;
        }

        /// <summary>
        /// Converti une collection de Plot et une action en en une collection de FertiEngineData
        /// Pour utilisation avec le Fertiplanner en ligne de commande (sur serveur)
        /// </summary>
        public BusinessResult ConvertAction(PlotCollection plots, Common.Action.Action action)
        {
            // Same flow as the FertiPlot overload, with cache lookups keyed directly by plot.Id.
            var result = ConvertPlots(new PlotCollection(plots.Where(fp => !Cache.Exists(fp.Id))));
            Result?.Clear();
            if (!result.IsSuccess)
            {
                return result;
            }

            // Chargement des données spécifiques aux actions
            _loader.PrepareToLoadForAction(action);
            result.Merge(_loader.LoadForActions());
            if (!result.IsSuccess)
            {
                return result;
            }

            Result = new FertiEngineDataCollection(plots.Count * action.ActionSupplies.Count);

            foreach (PV.Common.Parcels.Plot.Plot plot in plots)
            {
                foreach (ActionSupply actionSupply in action.ActionSupplies)
                {
                    FertiEngineData fertiEngineData = new FertiEngineData();
                    CloneableManager.DeepCopy(Cache.Get(plot.Id), fertiEngineData);

                    // Action plots are matched on plot.Id here, not on a description PlotId.
                    var actionPlot = action.ActionPlots.FirstOrDefault(ap => ap.PlotId.IsEqual(plot.Id));
                    _inMapper.MapForAction(action, actionPlot, actionSupply, fertiEngineData);

                    Result.Add(fertiEngineData);
                }
            }

            return result;
        }

        /// <summary>
        /// Copie les valeurs de fertiEngineData dans le plot correspondant dans FertiPlots
        /// </summary>
        public static void ConvertFertiPlotResult(FertiEngineData fertiEngineData, FertiPlotCollection fertiPlots,
            FertiElements fertiElement)
        {
            // Finds the target by the record's FertiPlotId. If no FertiPlot matches, nothing is
            // copied.
            var fertiPlot = fertiPlots.FirstOrDefault(fp => fp.Id.Equals(fertiEngineData.FertiPlotId));
            if (fertiPlot == null)
            {
                return;
            }

            // Only the matching element's result is copied. Any element not listed in the switch
            // leaves the FertiPlot unchanged.
            switch (fertiElement)
            {
                case FertiElements.Nitrogen:
                    FEDOutConverterMapper.MapNResult(fertiEngineData, fertiPlot);
                    break;
                case FertiElements.Phosphor:
                    FEDOutConverterMapper.MapPResult(fertiEngineData, fertiPlot);
                    break;
                case FertiElements.Potassium:
                    FEDOutConverterMapper.MapKResult(fertiEngineData, fertiPlot);
                    break;
                case FertiElements.Magnesium:
                    FEDOutConverterMapper.MapMGResult(fertiEngineData, fertiPlot);
                    break;
                case FertiElements.Sulfur:
                    FEDOutConverterMapper.MapSResult(fertiEngineData, fertiPlot);
                    break;
                case FertiElements.Calcium:
                    FEDOutConverterMapper.MapCaOResult(fertiEngineData, fertiPlot);
                    break;
            }
        }

        #endregion

        #region Private Fields

        /// <summary>
        /// Collects the Prepare requests across a call and serves them through one Load per stage.
        /// Its MainCropIds and loaded data persist between calls.
        /// </summary>
        private readonly FEDConverterLoader _loader;
        /// <summary>
        /// Fills FertiEngineData from plots, fertilization plots and actions, reading from the same
        /// loader.
        /// </summary>
        private readonly FEDInConverterMapper _inMapper;        

        #endregion      
    }
}
