/*
 * Copies a ferti plot, a Plot, or an action with its plot link and supply into the
 * FertiEngineDataIn of a FertiEngineData. Local ids are turned into the ids and codes held by the
 * FEDConverterLoader lists, and quantities are scaled through the memorized units. Each public Map
 * method stores its target in _currentFertiEngineData and then runs a fixed chain of private
 * mappers that all write through that shared field, so an instance handles one mapping at a time.
 * Lookups hand back an empty FertiEngineDataValue when a list is empty or an id is not found, and
 * CleanAction replaces the action-specific fields with fresh objects. Where the soil analysis or
 * the nitrogen-balance start is missing, a lazily created engine is initialized on the data to
 * supply reference values.
 */
namespace Lanlavik.PV.Core.Fertilizing.Converter
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Globalization;
    using System.Linq;

    using Lanlavik.Data;
    using Lanlavik.Diagnostics;
    using Lanlavik.Diagnostics.Tracing;
    using Lanlavik.PV.Common;
    using Lanlavik.PV.Common.Action;
    using Lanlavik.PV.Common.Analysis.SoilAnalysis;
    using Lanlavik.PV.Common.Fertilizing;
    using Lanlavik.PV.Common.List.City;
    using Lanlavik.PV.Common.List.Crop;
    using Lanlavik.PV.Common.List.HarvestYear;
    using Lanlavik.PV.Common.List.SoilKind;
    using Lanlavik.PV.Common.List.Unit;
    using Lanlavik.PV.Common.Parcels.Plot;
    using Lanlavik.PV.Common.Supply.Fertilizer;
    using Lanlavik.PV.Core.Fertilizing;
    using Lanlavik.PV.Core.Fertilizing.InitFerti;
    using Lanlavik.PV.Core.Supply.Fertilizer;
    using Lanlavik.PV.Engine.Fertilizing;

    /// <summary>
    /// Mappage vers le fertiEngineData entrant.
    /// </summary>
    public class FEDInConverterMapper
    {
        /// <summary>
        /// Chargeur de données FEDConverter.
        /// </summary>
        private readonly FEDConverterLoader _fedConverterLoader;

        /// <summary>
        /// Liste des unités mémorisées.
        /// </summary>
        private readonly UnitCollection _memorizedUnits;

        /// <summary>
        /// FertiEngine en cours
        /// </summary>
        private FertiEngineBase _fertiEngine;

        /// <summary>
        /// fertiEngineData courant
        /// </summary>
        private FertiEngineData _currentFertiEngineData;

        /// <summary>
        /// Initializes a new instance of the FEDInConverterMapper class.
        /// </summary>
        public FEDInConverterMapper()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="FEDInConverterMapper" /> class.
        /// </summary>
        /// <param name="loader">Loader.</param>
        /// <param name="memorizedUnits">Units.</param>
        public FEDInConverterMapper(FEDConverterLoader loader, UnitCollection memorizedUnits)
            : this()
        {
            // The loader supplies every list the mappers search, and the units supply the
            // conversion factors. Both are kept for the life of the instance and are only
            // searched, never modified, by the code below. The parameterless constructor leaves
            // them unset, and every mapper that reads the loader dereferences it.
            this._fedConverterLoader = loader;
            this._memorizedUnits = memorizedUnits;
        }

        /// <summary>
        /// Gets the current ferti engine.
        /// </summary>
        /// <value>
        /// The current ferti engine.
        /// </value>
        public FertiEngineBase CurrentFertiEngine
        {
            get
            {
                // Created on first access with FertiFactory.GetEngine(false) and then cached.
                // MapAnalysisDatas(Plot) and GetNBalanceStartingDate therefore reuse one engine,
                // and each of them re-initializes it on the data it works on before asking for a
                // value.
                if (this._fertiEngine == null)
                {
                    this._fertiEngine = FertiFactory.GetEngine(false);
                }

                return this._fertiEngine;
            }
        }

        /// <summary>Maps for action.</summary>
        /// <param name="action">action.</param>
        /// <param name="actionPlot">actionPlot.</param>
        /// <param name="actionSupply">actionSupply.</param>
        /// <param name="fertiEngineData">fertiEngineData.</param>
        public void MapForAction(
            Common.Action.Action action, ActionPlot actionPlot, ActionSupply actionSupply, FertiEngineData fertiEngineData)
        {
            // Every private mapper writes through this field, so it must be set before any of them
            // runs. It still points at this data after the call returns, and MapMainPlotCrop
            // relies on that.
            this._currentFertiEngineData = fertiEngineData;

            // CleanAction has to come first because it swaps the action fields for new
            // FertiEngineDataValue objects, and anything written before it would be lost. It sets
            // ActionStatus to IN_PROGRESS, which MapOthers then overwrites with the action's own
            // status.
            this.CleanAction();
            this.MapOthers(action);
            this.MapBurryingDelays(action);
            this.MapBurryingModes(action);
            // Worked surface, growth stage and fertilizer data need both the plot link and the
            // supply. If either is null, those fields keep the empty objects CleanAction just put
            // in place, and the burying fields above remain mapped.
            if (actionPlot != null && actionSupply != null)
            {
                // WorkedSurface was replaced by CleanAction a few lines above, so this writes into
                // a fresh object.
                this._currentFertiEngineData.FertiEngineDataIn.WorkedSurface.Value = actionPlot.WorkedSurface;
                this.MapGrowthStages(actionPlot);
                this.MapFertiFertilizers(actionPlot, actionSupply);
            }
        }

        /// <summary>Maps for fertiPlot.</summary>
        /// <param name="fertiPlot">fertiPlot.</param>
        /// <param name="fertiEngineData">fertiEngineData.</param>
        public void MapForFertiPlot(FertiPlot fertiPlot, FertiEngineData fertiEngineData)
        {
            // Sets the shared target before the chain below runs. MapMainPlotCrop can be called
            // afterwards and will write to this same data.
            this._currentFertiEngineData = fertiEngineData;

            // Order matters here. MapObligatoryDatas fills the CityDataValue that MapCities reads,
            // and MapHarvestYears fills the HarvestYear later used by an action's fertilizer
            // contents lookup. MapFertiLists runs after MapOthers and replaces the four
            // soil-characteristic fields that MapOthers wrote as raw ids whenever the lists are
            // loaded.
            this.MapObligatoryDatas(fertiPlot);
            this.MapCrops(fertiPlot);
            this.MapSoilKinds(fertiPlot);
            this.MapUnitDependantDatas(fertiPlot);
            this.MapOthers(fertiPlot);
            this.MapFertilizers(fertiPlot);
            this.MapDates(fertiPlot);
            this.MapHarvestYears(fertiPlot);
            this.MapFertiGroups(fertiPlot);
            this.MapVarieties(fertiPlot);
            this.MapCities();
            this.MapResidues(fertiPlot);
            this.MapFertiLists(fertiPlot);
            // Ending with CleanAction leaves the action and fertilizer fields empty and
            // ActionStatus at IN_PROGRESS. Data prepared for a ferti plot therefore carries no
            // fertilizer or action values from an earlier MapForAction on the same object.
            this.CleanAction();
        }

        /// <summary>Maps the main plot crop.</summary>
        /// <param name="fertiPlot">The fertiPlot.</param>
        /// <param name="mainCropIds">The mainCropIds.</param>
        public void MapMainPlotCrop(FertiPlot fertiPlot, Dictionary<Guid, Guid> mainCropIds)
        {
            // With no crop list there is nothing to translate against, so MainPlotCrop keeps its
            // current value. This method takes no data argument and writes to whatever
            // _currentFertiEngineData the last Map call left.
            if (this._fedConverterLoader.Crops == null
                || !this._fedConverterLoader.Crops.Any())
            {
                return;
            }

            // The dictionary is keyed by ferti plot id. A plot absent from it leaves MainPlotCrop
            // untouched, while a crop id absent from the crop list writes an empty value.
            if (mainCropIds.TryGetValue(fertiPlot.Id, out var mainCropId))
            {
                this._currentFertiEngineData.FertiEngineDataIn.MainPlotCrop =
                    this.GetCropDataValue(mainCropId);
            }
        }

        /// <summary>Maps for parcellaire.</summary>
        /// <param name="plot">Plot.</param>
        /// <param name="fertiEngineData">fertiEngineData.</param>
        public void MapForPlot(Plot plot, FertiEngineData fertiEngineData)
        {
            // The Plot path maps fewer fields than the ferti plot path and does not touch action
            // fields, apart from the closing CleanAction.
            this._currentFertiEngineData = fertiEngineData;

            this.MapObligatoryDatas(plot);
            this.MapHarvestYears(plot);
            this.MapSoilKinds(plot);
            // CropDataValue was set from plot.PlotCrop.CropId just above. When the plot has no
            // crop, only identity, harvest years and soil kind are mapped, and crop, objective
            // yield, region, CEC, pH, harvesting date and the N-balance start keep whatever they
            // held.
            if (this._currentFertiEngineData.FertiEngineDataIn.CropDataValue.Value != null)
            {
                // MapAnalysisDatas needs the soil kind mapped above. MapOthers runs last, so the
                // engine it may initialize sees data that already carries the crop, region,
                // analysis and harvesting date values.
                this.MapCrops(plot);
                this.MapUnitDependantDatas(plot);
                this.MapCities();
                this.MapAnalysisDatas(plot);
                this.MapDates(plot);
                this.MapOthers(plot);
            }

            // Resets the action fields so that data prepared from a Plot carries no action or
            // fertilizer values.
            this.CleanAction();
        }

        #region Private methods

        #region Mapping

        /// <summary>
        /// The action id goes into both Id and Value of ActionId. The numeric status id is
        /// formatted with the invariant culture and passed to EnumHelperPV.EnumValueOf to get an
        /// ActionStatuses value, whose name is upper-cased so the text does not vary with the
        /// current culture.
        /// </summary>
        private void MapOthers(Common.Action.Action action)
        {
            this._currentFertiEngineData.FertiEngineDataIn.ActionId.Id = action.Id;
            this._currentFertiEngineData.FertiEngineDataIn.ActionId.Value = action.Id;
            // The name of the enum member is sent, not its number. For example, a status id
            // matching IN_PROGRESS ends up as the text IN_PROGRESS.
            this._currentFertiEngineData.FertiEngineDataIn.ActionStatus.Value =
                EnumHelperPV.EnumValueOf<ActionStatuses>(
                    action.ActionDescription.ActionStatusId.ToString(CultureInfo.InvariantCulture))
                    .ToString()
                    .ToUpper(CultureInfo.InvariantCulture);
            this._currentFertiEngineData.FertiEngineDataIn.ActionStartingDate.Value =
                action.ActionDescription.StartingDate;
        }

        /// <summary>
        /// Returns without writing when no delays are loaded. BurryingDelay then keeps the empty
        /// value CleanAction set in MapForAction.
        /// </summary>
        private void MapBurryingDelays(Common.Action.Action action)
        {
            if (this._fedConverterLoader.BurryingDelays == null || !this._fedConverterLoader.BurryingDelays.Any())
            {
                return;
            }

            // An action without a delay id keeps the empty value from CleanAction. An id not found
            // in the list also yields an empty value, through GetBurryingDelayDataValue.
            if (!action.ActionDescription.BurryingDelayId.IsNullOrEmpty())
            {
                this._currentFertiEngineData.FertiEngineDataIn.BurryingDelay = this.GetBurryingDelayDataValue(
                    action.ActionDescription.BurryingDelayId);
            }
        }

        /// <summary>
        /// Same pattern as MapBurryingDelays, applied to the burying mode and its national id and
        /// code.
        /// </summary>
        private void MapBurryingModes(Common.Action.Action action)
        {
            if (this._fedConverterLoader.BurryingModes == null || !this._fedConverterLoader.BurryingModes.Any())
            {
                return;
            }

            if (!action.ActionDescription.BurryingModeId.IsNullOrEmpty())
            {
                this._currentFertiEngineData.FertiEngineDataIn.BurryingMode = this.GetBurryingModeDataValue(
                    action.ActionDescription.BurryingModeId);
            }
        }

        /// <summary>
        /// Unlike the burying lookups, the growth stage id is not tested before the lookup. A null
        /// or unknown id simply gives an empty value.
        /// </summary>
        private void MapGrowthStages(ActionPlot actionPlot)
        {
            if (this._fedConverterLoader.GrowthStages == null || !this._fedConverterLoader.GrowthStages.Any())
            {
                return;
            }

            // The engine receives the referential id and code of the stage, not the local
            // GrowthStageId.
            this._currentFertiEngineData.FertiEngineDataIn.GrowthStage =
                this.GetGrowthStageDataValue(actionPlot.GrowthStageId);
        }

        /// <summary>
        /// Returns early when no fertilizers are loaded or when none matches the supply's
        /// ProdFactId. Every fertilizer field then stays as CleanAction left it.
        /// </summary>
        private void MapFertiFertilizers(ActionPlot actionPlot, ActionSupply actionSupply)
        {
            if (this._fedConverterLoader.Fertilizers == null
                || !this._fedConverterLoader.Fertilizers.Any())
            {
                return;
            }

            // The fertilizer is found through the supply's ProdFactId, so the supply must
            // reference a loaded fertilizer for anything below to be written.
            Fertilizer fertilizer = this._fedConverterLoader.Fertilizers.Find(
                item => item.Id == actionSupply.ProdFactId);
            if (fertilizer == null)
            {
                return;
            }

            // Mapping primaire
            this.MapFertilizerDatas(fertilizer);
            // The equivalence coefficients come from the supply's per-support entries, using the
            // plot's support. They do not depend on the fertilizer lookup above.
            this.MapFertilizerEquivalenceCoeffOthers(actionPlot, actionSupply);

            // Mapping complémentaire
            if (this._fedConverterLoader.FertiFertilizers != null
                && this._fedConverterLoader.FertiFertilizers.Any())
            {
                // The FertiFertilizerId on the fertilizer description is looked up in the
                // FertiFertilizers list. When it is found, its id and code go into both
                // OrganicSupply and FertiFertilizer, so on this path those two fields always carry
                // the same pair.
                var fertiFertilizer = this._fedConverterLoader.FertiFertilizers.Find(
                    item => item.Id == fertilizer.Description.FertiFertilizerId);

                if (fertiFertilizer != null)
                {
                    this._currentFertiEngineData.FertiEngineDataIn.OrganicSupply.Id = fertiFertilizer.Id;
                    this._currentFertiEngineData.FertiEngineDataIn.OrganicSupply.Value = fertiFertilizer.Code;
                    this._currentFertiEngineData.FertiEngineDataIn.FertiFertilizer.Id = fertiFertilizer.Id;
                    this._currentFertiEngineData.FertiEngineDataIn.FertiFertilizer.Value = fertiFertilizer.Code;
                }
            }
        }

        /// <summary>
        /// Writes the fertilizer identity, its supply kind, its unit kind and its nutrient
        /// contents. The contents part throws when no contents set fits the current harvest year,
        /// which aborts the rest of MapForAction.
        /// </summary>
        private void MapFertilizerDatas(Fertilizer fertilizer)
        {
            if (fertilizer == null)
            {
                return;
            }

            this._currentFertiEngineData.FertiEngineDataIn.FertilizerId.Id = fertilizer.Id;
            this._currentFertiEngineData.FertiEngineDataIn.FertilizerId.Value = fertilizer.Id;
            // The SupplyKindId is formatted with the invariant culture and turned into its
            // SupplyKinds name, upper-cased with the invariant culture.
            this._currentFertiEngineData.FertiEngineDataIn.FertiSupplyKind.Value =
                EnumHelperPV.EnumValueOf<SupplyKinds>(
                        fertilizer.SupplyDescription ?.SupplyKindId.ToString(CultureInfo.InvariantCulture))
                    .ToString()
                    .ToUpper(CultureInfo.InvariantCulture);
            // SupplyUnitKind is written only when the fertilizer's unit is among the memorized
            // units. Otherwise it keeps the value CleanAction set.
            var tempUnit = this._memorizedUnits?.Find(
                item => item.Id == fertilizer.SupplyDescription?.UnitId);
            if (tempUnit != null)
            {
                this._currentFertiEngineData.FertiEngineDataIn.SupplyUnitKind.Value =
                EnumHelperPV.StringValueOf(tempUnit.UnitKind).ToUpper(
                    CultureInfo.InvariantCulture);
            }

            // Find returns the first set in list order that either matches the HarvestYear id
            // already on the data or has no harvest year. A set without a year that comes earlier
            // in the list is therefore chosen over a year-specific set that comes later.
            // HarvestYear must be mapped onto this data before an action is mapped onto it.
            var fertilizerComponentDataSet =
                fertilizer.ComponentDataSets?.Find(
                    item =>
                            item.HarvestYearId == this._currentFertiEngineData.FertiEngineDataIn.HarvestYear.Id ||
                            item.HarvestYearId.IsNullOrEmpty());

            // When no set matches, an event is tracked first so that the failing fertilizer can be
            // identified. It carries the fertilizer id and name, whether FertilizerRule classes
            // the supply as mineral, and the harvest year id and value.
            if (fertilizerComponentDataSet == null)
            {
                // trace l'erreur sur Supply - nécessaire pour connaître les fertilisations mal paramétrées
                var parameters = new TraceEventParameters();
                parameters.SetProperty("FertilizerId", fertilizer.Id.ToString());
                parameters.SetProperty("FertilizerName", fertilizer.SupplyDescription.Name);
                parameters.SetProperty("SupplyKind",
                    FertilizerRule.IsMineralSupply(fertilizer.SupplyDescription.SupplyKindId)
                        ? "Mineral"
                        : "Organique");
                parameters.SetProperty("HarvestYearId", this._currentFertiEngineData.FertiEngineDataIn.HarvestYear.Id.ToString());   
                parameters.SetProperty("HarvestYearYearId", this._currentFertiEngineData.FertiEngineDataIn.HarvestYear.Value?.ToString());   
                Trace.TrackEvent("PV.FEDInConverterMapper.MapFertilizerDatas - Absence teneurs", parameters);

                // The exception stops MapFertilizerDatas before any content is written. The
                // identity, supply kind and unit kind written above stay on the data, and
                // MapForAction does not reach the FertiFertilizer mapping.
                throw new NoNullAllowedException(
                    $"fertilizerComponentDataSet - Aucun jeu de teneurs n'a été trouvé pour le fertilisant : {fertilizer.SupplyDescription.Name} et la campagne courante si fertilisant organique");
            }

            // The N, NH4, P2O5, K2O and CaO contents are copied as they are from the set's
            // description. No unit conversion is applied to them.
            this._currentFertiEngineData.FertiEngineDataIn.TotalNitrogenContent.Value =
                fertilizerComponentDataSet.Description.N;
            this._currentFertiEngineData.FertiEngineDataIn.NH4Content.Value =
                fertilizerComponentDataSet.Description.NH4;
            this._currentFertiEngineData.FertiEngineDataIn.P2O5ContentFertilizer.Value =
                fertilizerComponentDataSet.Description.P2O5;
            this._currentFertiEngineData.FertiEngineDataIn.K2OContentFertilizer.Value =
                fertilizerComponentDataSet.Description.K2O;
            this._currentFertiEngineData.FertiEngineDataIn.CaOContentFertilizer.Value =
                fertilizerComponentDataSet.Description.CaO;
        }

        /// <summary>
        /// The supply can list coefficients for several supports. The entry used is the first one
        /// whose ProdFactId matches the supply and whose SupportId matches the plot link.
        /// </summary>
        private void MapFertilizerEquivalenceCoeffOthers(ActionPlot actionPlot, ActionSupply actionSupply)
        {
            var actionSupportSupply = actionSupply.ActionSupportProdFacts.Find(
                x =>
                    x.ProdFactId == actionSupply.ProdFactId &&
                    x.SupportId == actionPlot.SupportId);

            // With no matching entry, the four coefficients are not written. CleanAction does not
            // reset them either, so they keep any earlier values on this data.
            if (actionSupportSupply != null)
            {
                this._currentFertiEngineData.FertiEngineDataIn.FertilizerEquivalenceCoeffOtherN.Value =
                    actionSupportSupply.FertilizerEquivalenceCoeffN;
                this._currentFertiEngineData.FertiEngineDataIn.FertilizerEquivalenceCoeffOtherP.Value =
                    actionSupportSupply.FertilizerEquivalenceCoeffP;
                this._currentFertiEngineData.FertiEngineDataIn.FertilizerEquivalenceCoeffOtherK.Value =
                    actionSupportSupply.FertilizerEquivalenceCoeffK;
                this._currentFertiEngineData.FertiEngineDataIn.FertilizerEquivalenceCoeffOtherMg.Value =
                    actionSupportSupply.FertilizerEquivalenceCoeffMG;
            }
        }

        /// <summary>
        /// Sets the identifiers that the rest of the chain reads: FertiPlotId, PlotId and CropId on
        /// the data itself, the plot id as PlotDataValue.Id, and the crop id as
        /// CropDataValue.Value.
        /// </summary>
        private void MapObligatoryDatas(FertiPlot fertiPlot)
        {
            this._currentFertiEngineData.FertiPlotId = fertiPlot.Id;
            this._currentFertiEngineData.PlotId = fertiPlot.FertiPlotDescription.PlotId;
            this._currentFertiEngineData.CropId = fertiPlot.FertiPlotDescription.CropId;
            this._currentFertiEngineData.FertiEngineDataIn.PlotDataValue.Id = fertiPlot.FertiPlotDescription.PlotId;
            this._currentFertiEngineData.FertiEngineDataIn.CropDataValue.Value = fertiPlot.FertiPlotDescription.CropId;
            // CityId is a string here. When it is null or empty, the city is cleared. Otherwise it
            // is parsed with new Guid, which throws FormatException for text that is not in a Guid
            // format.
            if (fertiPlot.FertiPlotDescription.CityId.IsNullOrEmpty())
            {
                this._currentFertiEngineData.FertiEngineDataIn.CityDataValue.Value = null;
            }
            else
            {
                this._currentFertiEngineData.FertiEngineDataIn.CityDataValue.Value =
                    new Guid(fertiPlot.FertiPlotDescription.CityId);
            }
        }

        /// <summary>
        /// Same as the ferti plot version, except that the crop comes from PlotCrop and the city
        /// from PlotDescription. FertiPlotId is not set on this path.
        /// </summary>
        private void MapObligatoryDatas(Plot plot)
        {
            this._currentFertiEngineData.PlotId = plot.Id;
            this._currentFertiEngineData.CropId = plot.PlotCrop.CropId;
            this._currentFertiEngineData.FertiEngineDataIn.PlotDataValue.Id = plot.Id;
            this._currentFertiEngineData.FertiEngineDataIn.CropDataValue.Value = plot.PlotCrop.CropId;
            if (plot.PlotDescription.CityId.IsNullOrEmpty())
            {
                this._currentFertiEngineData.FertiEngineDataIn.CityDataValue.Value = null;
            }
            else
            {
                this._currentFertiEngineData.FertiEngineDataIn.CityDataValue.Value =
                    new Guid(plot.PlotDescription.CityId);
            }
        }


        /// <summary>
        /// All seven crop slots are written on every call. A null or unknown id gives an empty
        /// value, which clears whatever the slot held before.
        /// </summary>
        private void MapCrops(FertiPlot fertiPlot)
        {
            if (this._fedConverterLoader.Crops == null || !this._fedConverterLoader.Crops.Any())
            {
                return;
            }

            // Each slot receives FertiCropId and FertiCropCode from the lookup, not the local crop
            // id.
            this._currentFertiEngineData.FertiEngineDataIn.Crop = this.GetCropDataValue(
                fertiPlot.FertiPlotDescription.CropId);
            this._currentFertiEngineData.FertiEngineDataIn.UndersownCrop = this.GetCropDataValue(
                fertiPlot.FertiPlotDescription.UndersownCropId);
            this._currentFertiEngineData.FertiEngineDataIn.PreviousUndersownCrop = this.GetCropDataValue(
                fertiPlot.FertiPlotDescription.PreviousUndersownCropId);
            this._currentFertiEngineData.FertiEngineDataIn.PreviousCrop = this.GetCropDataValue(
                fertiPlot.FertiPlotDescription.PreviousCropId);
            this._currentFertiEngineData.FertiEngineDataIn.PenultimateCrop = this.GetCropDataValue(
                fertiPlot.FertiPlotDescription.PenultimateCropId);
            this._currentFertiEngineData.FertiEngineDataIn.NextCrop = this.GetCropDataValue(
                fertiPlot.FertiPlotDescription.NextCropId);
            this._currentFertiEngineData.FertiEngineDataIn.PostNextCrop = this.GetCropDataValue(
                fertiPlot.FertiPlotDescription.PostNextCropId);
        }

        /// <summary>
        /// The region fields are left untouched when the city on the data is absent from the loaded
        /// cities, including when CityDataValue is null. Department holds the level-2 region and RegionLevel1 holds
        /// the level-1 region.
        /// </summary>
        private void MapCities()
        {
            // Must run after MapObligatoryDatas, because it reads the CityDataValue written there.
            if (this._fedConverterLoader.Cities.IsNullOrEmpty())
            {
                return;
            }

            // The stored Value is cast to Guid? so that it can be compared with each city's Id.
            // The first city that matches supplies both region levels.
            CityPV cityPV = this._fedConverterLoader.Cities.FirstOrDefault(
                item => item.Id == (Guid?)this._currentFertiEngineData.FertiEngineDataIn.CityDataValue.Value);
            if (cityPV == null)
            {
                return;
            }
            this._currentFertiEngineData.FertiEngineDataIn.Department.Id = cityPV.RegionLevel2LocationId;
            this._currentFertiEngineData.FertiEngineDataIn.Department.Value = cityPV.RegionLevel2LocationCode;
            this._currentFertiEngineData.FertiEngineDataIn.RegionLevel1.Id = cityPV.RegionLevel1LocationId;
            this._currentFertiEngineData.FertiEngineDataIn.RegionLevel1.Value = cityPV.RegionLevel1LocationCode;
        }

        /// <summary>
        /// Each of the seven description dates passes through CommonRule.Replace29February before
        /// it is stored. A new CommonRule is created on each call.
        /// </summary>
        private void MapDates(FertiPlot fertiPlot)
        {
            var commonRule = new CommonRule();
            this._currentFertiEngineData.FertiEngineDataIn.UndersownCropDestructionDate.Value =
                commonRule.Replace29February(fertiPlot.FertiPlotDescription.UndersownCropDestructionDate);
            this._currentFertiEngineData.FertiEngineDataIn.PreviousDestructionDate.Value =
                commonRule.Replace29February(fertiPlot.FertiPlotDescription.PreviousDestructionDate);
            this._currentFertiEngineData.FertiEngineDataIn.PenultimateDestructionDate.Value =
                commonRule.Replace29February(fertiPlot.FertiPlotDescription.PenultimateDestructionDate);
            this._currentFertiEngineData.FertiEngineDataIn.SowingDate.Value =
                commonRule.Replace29February(fertiPlot.FertiPlotDescription.SowingDate);
            this._currentFertiEngineData.FertiEngineDataIn.HarvestingDate.Value =
                commonRule.Replace29February(fertiPlot.FertiPlotDescription.HarvestingDate);
            this._currentFertiEngineData.FertiEngineDataIn.HaulmStrippingDate.Value =
                commonRule.Replace29February(fertiPlot.FertiPlotDescription.HaulmStrippingDate);
            this._currentFertiEngineData.FertiEngineDataIn.SoilAnalysisDate.Value =
                commonRule.Replace29February(fertiPlot.FertiPlotDescription.SoilAnalysisDate);
        }

        /// <summary>
        /// Builds four consecutive windows, each running from 1 September to 31 August, placed
        /// around the harvest year. The windows are computed from YearId alone.
        /// </summary>
        private void MapLimitDates(HarvestYear harvestYear)
        {
            // A null harvest year leaves all eight dates untouched.
            if (harvestYear == null)
            {
                return;
            }

            // With YearId Y, NextHDD runs from 1 September of Y to 31 August of Y+1. HDD runs from
            // 1 September of Y-1 to 31 August of Y, PreviousHDD from Y-2 to Y-1, and
            // PenultimateHDD from Y-3 to Y-2.
            this._currentFertiEngineData.FertiEngineDataIn.NextHDDBeginDate.Value = new DateTime(
                harvestYear.YearId,
                 9,
                 1);
            // The DateTime constructor throws ArgumentOutOfRangeException for a year outside 1 to
            // 9999. That bounds the YearId values these windows can handle at both ends.
            this._currentFertiEngineData.FertiEngineDataIn.NextHDDEndDate.Value = new DateTime(
                harvestYear.YearId + 1,
                 8,
                 31);

            this._currentFertiEngineData.FertiEngineDataIn.HDDBeginDate.Value = new DateTime(
                harvestYear.YearId - 1,
                 9,
                 1);
            this._currentFertiEngineData.FertiEngineDataIn.HDDEndDate.Value = new DateTime(
                harvestYear.YearId,
                 8,
                 31);

            this._currentFertiEngineData.FertiEngineDataIn.PreviousHDDBeginDate.Value = new DateTime(
                    harvestYear.YearId - 2,
                9,
                1);
            this._currentFertiEngineData.FertiEngineDataIn.PreviousHDDEndDate.Value = new DateTime(
                harvestYear.YearId - 1,
                8,
                31);

            this._currentFertiEngineData.FertiEngineDataIn.PenultimateHDDBeginDate.Value = new DateTime(
                harvestYear.YearId - 3,
                9,
                1);
            this._currentFertiEngineData.FertiEngineDataIn.PenultimateHDDEndDate.Value = new DateTime(
                harvestYear.YearId - 2,
                8,
                31);
        }

        /// <summary>
        /// Each age or stop is looked up in the group list of its own FertiGroupKind. MeadowAge is
        /// read from PastureAgeGpId using the Meadow kind.
        /// </summary>
        private void MapFertiGroups(FertiPlot fertiPlot)
        {
            if (this._fedConverterLoader.FertiGroups == null
                || !this._fedConverterLoader.FertiGroups.Any())
            {
                return;
            }

            // The value passed on is not a code. It is a number computed from the group's Min and
            // Max by GetFertiGroupValue, while the Id is the group's own id.
            this._currentFertiEngineData.FertiEngineDataIn.PreviousPastureAge = this.GetFertiGroupDataValue(
                FertiGroupKind.PreviousPastureAge, fertiPlot.FertiPlotDescription.PreviousPastureAgeGpId);
            this._currentFertiEngineData.FertiEngineDataIn.PenultimatePastureAge = this.GetFertiGroupDataValue(
                FertiGroupKind.PenultimatePastureAge, fertiPlot.FertiPlotDescription.PenultimatePastureAgeGpId);
            this._currentFertiEngineData.FertiEngineDataIn.MeadowAge = this.GetFertiGroupDataValue(
                FertiGroupKind.Meadow, fertiPlot.FertiPlotDescription.PastureAgeGpId);
            this._currentFertiEngineData.FertiEngineDataIn.LammasShootStop = this.GetFertiGroupDataValue(
                FertiGroupKind.LammasShootStop, fertiPlot.FertiPlotDescription.LammasShootStopGpId);
        }

        /// <summary>
        /// Each field is translated through the list of its FertiListDataKind. A kind missing from
        /// the dictionary, a null id or an unknown id gives an empty value. Several kinds serve
        /// more than one field: MeadowKind covers the previous and penultimate meadow,
        /// MeadowFarmingMode covers two farming modes, and FertiGroupPreviousPastureAge covers both
        /// GBRET pasture ages.
        /// </summary>
        private void MapFertiLists(FertiPlot fertiPlot)
        {
            if (this._fedConverterLoader.FertiLists == null
                || !this._fedConverterLoader.FertiLists.Any())
            {
                return;
            }

            this._currentFertiEngineData.FertiEngineDataIn.PreviousClimaticConditions = this.GetFertiListDataValue(
                FertiListDataKind.PreviousClimaticCondition,
                fertiPlot.FertiPlotDescription.PreviousClimaticConditionsId);

            // Each assignment replaces the whole FertiEngineDataValue object, so a field whose id
            // is now missing loses any value it held before.
            this._currentFertiEngineData.FertiEngineDataIn.BRETOrganicIntakeFreq = this.GetFertiListDataValue(
                FertiListDataKind.BRETOrganicIntakeFrequency, fertiPlot.FertiPlotDescription.BRETOrganicIntakeFreqId);
            this._currentFertiEngineData.FertiEngineDataIn.STDOrganicIntakeFreq = this.GetFertiListDataValue(
                FertiListDataKind.STDOrganicIntakeFrequency,
                fertiPlot.FertiPlotDescription.NFOrganicIntakeFreqId);
            this._currentFertiEngineData.FertiEngineDataIn.MeadowOrganicIntakeFreq = this.GetFertiListDataValue(
                FertiListDataKind.MeadowOrganicIntakeFrequency,
                fertiPlot.FertiPlotDescription.MeadowOrganicIntakeFreqId);
            this._currentFertiEngineData.FertiEngineDataIn.UndersownCrop10YearsFreq = this.GetFertiListDataValue(
                FertiListDataKind.UndersownCrop10YearsFrequency,
                fertiPlot.FertiPlotDescription.UndersownCrop10YearsFreqId);
            this._currentFertiEngineData.FertiEngineDataIn.ResiduesBurrying10YearsFreq = this.GetFertiListDataValue(
                FertiListDataKind.ResiduesBurrying10YearsFrequency,
                fertiPlot.FertiPlotDescription.ResiduesBurrying10YearsFreqId);
            this._currentFertiEngineData.FertiEngineDataIn.NumberOfTillers = this.GetFertiListDataValue(
                FertiListDataKind.NumberOfTiller, fertiPlot.FertiPlotDescription.NumberOfTillersId);
            this._currentFertiEngineData.FertiEngineDataIn.UndersownCropGrowthLevel = this.GetFertiListDataValue(
                FertiListDataKind.UndersownCropGrowthIndex, fertiPlot.FertiPlotDescription.UndersownCropGrowthLevelId);
            this._currentFertiEngineData.FertiEngineDataIn.WinterPluviometry = this.GetFertiListDataValue(
                FertiListDataKind.WinterPluviometry, fertiPlot.FertiPlotDescription.WinterPluviometryId);
            this._currentFertiEngineData.FertiEngineDataIn.MeslinPulse = this.GetFertiListDataValue(
                FertiListDataKind.CGMeslinPulse, fertiPlot.FertiPlotDescription.MeslinPulseId);
            this._currentFertiEngineData.FertiEngineDataIn.PulseCropRate = this.GetFertiListDataValue(
                FertiListDataKind.PulseCropRate, fertiPlot.FertiPlotDescription.PulseCropRateId);
            this._currentFertiEngineData.FertiEngineDataIn.GBRETPulseCropRate = this.GetFertiListDataValue(
                FertiListDataKind.GBRETPulseCropRate, fertiPlot.FertiPlotDescription.GBRETPulseCropRateId);
            this._currentFertiEngineData.FertiEngineDataIn.PreviousMeadowKind = this.GetFertiListDataValue(
                FertiListDataKind.MeadowKind, fertiPlot.FertiPlotDescription.PreviousMeadowKindId);
            this._currentFertiEngineData.FertiEngineDataIn.PenultimateMeadowKind = this.GetFertiListDataValue(
                FertiListDataKind.MeadowKind, fertiPlot.FertiPlotDescription.PenultimateMeadowKindId);
            this._currentFertiEngineData.FertiEngineDataIn.PrevMeadowFarmingMode = this.GetFertiListDataValue(
                FertiListDataKind.MeadowFarmingMode, fertiPlot.FertiPlotDescription.PrevMeadowFarmingModeId);
            this._currentFertiEngineData.FertiEngineDataIn.PenultMeadowFarmingMode = this.GetFertiListDataValue(
                FertiListDataKind.MeadowFarmingMode, fertiPlot.FertiPlotDescription.PenultMeadowFarmingModeId);
            this._currentFertiEngineData.FertiEngineDataIn.GBRETPrevMeadowFarmingMode = this.GetFertiListDataValue(
                FertiListDataKind.GBRETPrevMeadowFarmingMode,
                fertiPlot.FertiPlotDescription.GBRETPrevMeadowFarmingModeId);
            this._currentFertiEngineData.FertiEngineDataIn.GBRETPenultMeadowFarmingMode = this.GetFertiListDataValue(
                FertiListDataKind.GBRETPenultMeadowFarmingMode,
                fertiPlot.FertiPlotDescription.GBRETPenultMeadowFarmingModeId);
            this._currentFertiEngineData.FertiEngineDataIn.PreviousYearsMeadowFarmingMode = this.GetFertiListDataValue(
                FertiListDataKind.PreviousYearsMeadowFarmingMode,
                fertiPlot.FertiPlotDescription.PreviousYearsMeadowFarmingModeId);
            this._currentFertiEngineData.FertiEngineDataIn.MainMeadowFarmingMode = this.GetFertiListDataValue(
                FertiListDataKind.MainMeadowFarmingMode,
                fertiPlot.FertiPlotDescription.MainMeadowFarmingModeId);
            this._currentFertiEngineData.FertiEngineDataIn.MarchCropState = this.GetFertiListDataValue(
                FertiListDataKind.CerealStage, fertiPlot.FertiPlotDescription.MarchCropStateId);
            this._currentFertiEngineData.FertiEngineDataIn.LammasShoot = this.GetFertiListDataValue(
                FertiListDataKind.LammasShoot, fertiPlot.FertiPlotDescription.LammasShootId);
            // These four soil-characteristic fields were written as raw ids by MapOthers earlier
            // in MapForFertiPlot. The assignments here replace those objects with the list item's
            // id and code.
            this._currentFertiEngineData.FertiEngineDataIn.LorraineSoilCharacteristics = this.GetFertiListDataValue(
                FertiListDataKind.LorraineSoilCharacteristics, fertiPlot.FertiPlotDescription.LorraineSoilCharacteristicsId);
            this._currentFertiEngineData.FertiEngineDataIn.MassifCentralSoilCharacteristics = this.GetFertiListDataValue(
                FertiListDataKind.MassifCentralSoilCharacteristics, fertiPlot.FertiPlotDescription.MassifCentralSoilCharacteristicsId);
            this._currentFertiEngineData.FertiEngineDataIn.CenterBourgogneSoilCharacteristics = this.GetFertiListDataValue(
                FertiListDataKind.CenterBourgogneSoilCharacteristics, fertiPlot.FertiPlotDescription.CenterBourgogneSoilCharacteristicsId);
            this._currentFertiEngineData.FertiEngineDataIn.EastSoilCharacteristics = this.GetFertiListDataValue(
                FertiListDataKind.EastSoilCharacteristics, fertiPlot.FertiPlotDescription.EastSoilCharacteristicsId);
            this._currentFertiEngineData.FertiEngineDataIn.CornFemaleOccupancyCoeffLabel = this.GetFertiListDataValue(
                FertiListDataKind.CornFemaleOccupancyCoeffLabel, fertiPlot.FertiPlotDescription.CornFemaleOccupancyCoeffLabelId);
            this._currentFertiEngineData.FertiEngineDataIn.CropSystem = this.GetFertiListDataValue(
                FertiListDataKind.CropSystem, fertiPlot.FertiPlotDescription.CropSystemId);
            this._currentFertiEngineData.FertiEngineDataIn.GBRETCropSystem = this.GetFertiListDataValue(
                FertiListDataKind.GBRETCropSystem, fertiPlot.FertiPlotDescription.GBRETCropSystemId);
            this._currentFertiEngineData.FertiEngineDataIn.PreviousUndersownCropGrowthLevel = this.GetFertiListDataValue(
                FertiListDataKind.UndersownCropGrowthIndex,
                fertiPlot.FertiPlotDescription.PreviousUndersownCropGrowthLevelId);
            this._currentFertiEngineData.FertiEngineDataIn.VarietyOutlet = this.GetFertiListDataValue(
                FertiListDataKind.Destination, fertiPlot.FertiPlotDescription.VarietyOutletId);

            // Up to three meadow farming modes are taken by rank 1, 2 and 3 through
            // FertilizingRule.GetMeadowFarmingMode. A missing rank or an empty collection leaves
            // that id null.
            Guid? meadowFarmingModeAppCoeffUseCode1 = null;
            Guid? meadowFarmingModeAppCoeffUseCode2 = null;
            Guid? meadowFarmingModeAppCoeffUseCode3 = null;
            if (fertiPlot.FertiPlotDescription.MeadowFarmingModes.IsNotNullOrEmpty())
            {
                meadowFarmingModeAppCoeffUseCode1 =
                    FertilizingRule.GetMeadowFarmingMode(fertiPlot.FertiPlotDescription.MeadowFarmingModes, 1)
                        ?.MeadowFarmingModeAppCoeffUseId;
                meadowFarmingModeAppCoeffUseCode2 =
                    FertilizingRule.GetMeadowFarmingMode(fertiPlot.FertiPlotDescription.MeadowFarmingModes, 2)
                        ?.MeadowFarmingModeAppCoeffUseId;
                meadowFarmingModeAppCoeffUseCode3 =
                    FertilizingRule.GetMeadowFarmingMode(fertiPlot.FertiPlotDescription.MeadowFarmingModes, 3)
                        ?.MeadowFarmingModeAppCoeffUseId;
            }

            // A null id gives an empty value. MapOthers sends the same three ids raw in
            // MeadowFarmingModeAppCoeffUse1 to 3, whereas these Code fields carry the list item's
            // id and code.
            this._currentFertiEngineData.FertiEngineDataIn.MeadowFarmingModeAppCoeffUseCode1 =
                this.GetFertiListDataValue(
                    FertiListDataKind.MeadowFarmingModeAppCoeffUse, meadowFarmingModeAppCoeffUseCode1);
            this._currentFertiEngineData.FertiEngineDataIn.MeadowFarmingModeAppCoeffUseCode2 =
                this.GetFertiListDataValue(
                    FertiListDataKind.MeadowFarmingModeAppCoeffUse, meadowFarmingModeAppCoeffUseCode2);
            this._currentFertiEngineData.FertiEngineDataIn.MeadowFarmingModeAppCoeffUseCode3 =
                this.GetFertiListDataValue(
                    FertiListDataKind.MeadowFarmingModeAppCoeffUse, meadowFarmingModeAppCoeffUseCode3);
            this._currentFertiEngineData.FertiEngineDataIn.LimingDepth = this.GetFertiListDataValue(
                FertiListDataKind.CampLandLiming_DepOstopiaRobe,
                fertiPlot.FertiPlotDescription.LimingDepthId);
            this._currentFertiEngineData.FertiEngineDataIn.GBRETPenultimateOrgIntakeSystem = this.GetFertiListDataValue(
                FertiListDataKind.OrganicIntakeSystem,
                fertiPlot.FertiPlotDescription.GBRETPenultimateOrgIntakeSystemId);
            this._currentFertiEngineData.FertiEngineDataIn.MeadowNBalanceStartDevelopment = this.GetFertiListDataValue(
                FertiListDataKind.MeadowNBalanceStartDevelopment,
                fertiPlot.FertiPlotDescription.MeadowNBalanceStartDevelopmentId);
            this._currentFertiEngineData.FertiEngineDataIn.RapeFemaleOccupancyCoeffLabel = this.GetFertiListDataValue(
                FertiListDataKind.RapeFemales, fertiPlot.FertiPlotDescription.RapeFemaleOccupancyCoeffLabelId);
            this._currentFertiEngineData.FertiEngineDataIn.GBRETPreviousPastureAge = this.GetFertiListDataValue(
                FertiListDataKind.FertiGroupPreviousPastureAge, fertiPlot.FertiPlotDescription.GBRETPreviousPastureAgeId);
            this._currentFertiEngineData.FertiEngineDataIn.GBRETPenultimatePastureAge = this.GetFertiListDataValue(
                FertiListDataKind.FertiGroupPreviousPastureAge, fertiPlot.FertiPlotDescription.GBRETPenultimatePastureAgeId);
            this._currentFertiEngineData.FertiEngineDataIn.GBRETUndersownCropPulseCropRate = this.GetFertiListDataValue(
                FertiListDataKind.GBRETUndersownCropPulseCropRate,
                fertiPlot.FertiPlotDescription.GBRETUndersownCropPulseCropRateId);
            this._currentFertiEngineData.FertiEngineDataIn.GBRETSecondaryCropPulseCropRate = this.GetFertiListDataValue(
                FertiListDataKind.GBRETSecondaryCropPulseCropRate,
                fertiPlot.FertiPlotDescription.GBRETSecondaryCropPulseCropRateId);
            this._currentFertiEngineData.FertiEngineDataIn.GBRETUndersownCropKind = this.GetFertiListDataValue(
                FertiListDataKind.GBRETUndersownCropKind,
                fertiPlot.FertiPlotDescription.GBRETUndersownCropKindId);
        }

        /// <summary>
        /// Maps the previous mineral intakes and builds the collection of previous organic and
        /// other fertilizer inputs, with doses converted through each fertilizer's unit.
        /// </summary>
        private void MapFertilizers(FertiPlot fertiPlot)
        {
            // PreviousDoseAfterIntake is zeroed first, so a ferti plot without a previous input
            // description ends with 0 rather than a value from earlier data.
            this._currentFertiEngineData.FertiEngineDataIn.PreviousDoseAfterIntake.Value = 0;
            PreviousFertilizerDataCollection tempPreviousFertilizerDatas =
                new PreviousFertilizerDataCollection(1);
            // The P, K, Mg and Ca intake fields are written only inside this block. Without a
            // description, they keep whatever they held.
            if (fertiPlot.PreviousInputDescription != null)
            {
                this._currentFertiEngineData.FertiEngineDataIn.PreviousDoseAfterIntake.Value =
                    fertiPlot.PreviousInputDescription.PreviousMineralIntakeDoseN;
                this._currentFertiEngineData.FertiEngineDataIn.P2O5PreviousMineralIntake.Value =
                    fertiPlot.PreviousInputDescription.PreviousMineralIntakeDoseP;
                this._currentFertiEngineData.FertiEngineDataIn.K2OPreviousMineralIntake.Value =
                    fertiPlot.PreviousInputDescription.PreviousMineralIntakeDoseK;
                this._currentFertiEngineData.FertiEngineDataIn.MgOPreviousMineralIntake.Value =
                    fertiPlot.PreviousInputDescription.PreviousMineralIntakeDoseMG;
                this._currentFertiEngineData.FertiEngineDataIn.CaOPreviousMineralIntake.Value =
                    fertiPlot.PreviousInputDescription.PreviousMineralIntakeDoseCa;

                this._currentFertiEngineData.FertiEngineDataIn.P2O5PenultimateMineralIntake.Value =
                    fertiPlot.PreviousInputDescription.PenultimateMineralIntakeDoseP;
                this._currentFertiEngineData.FertiEngineDataIn.K2OPenultimateMineralIntake.Value =
                    fertiPlot.PreviousInputDescription.PenultimateMineralIntakeDoseK;
                this._currentFertiEngineData.FertiEngineDataIn.MgOPenultimateMineralIntake.Value =
                    fertiPlot.PreviousInputDescription.PenultimateMineralIntakeDoseMG;
                this._currentFertiEngineData.FertiEngineDataIn.CaOPenultimateMineralIntake.Value =
                    fertiPlot.PreviousInputDescription.PenultimateMineralIntakeDoseCa;

                this._currentFertiEngineData.FertiEngineDataIn.CaOMinus3MineralIntake.Value =
                    fertiPlot.PreviousInputDescription.Minus3MineralIntakeDoseCa;
                this._currentFertiEngineData.FertiEngineDataIn.CaOMinus4MineralIntake.Value =
                    fertiPlot.PreviousInputDescription.Minus4MineralIntakeDoseCa;
                this._currentFertiEngineData.FertiEngineDataIn.CaOMinus5MineralIntake.Value =
                    fertiPlot.PreviousInputDescription.Minus5MineralIntakeDoseCa;

                // A previous input is kept only when its fertilizer is in the loaded list and that
                // fertilizer's unit is among the memorized units. Any other input is left out
                // without an error.
                if (fertiPlot.PreviousInputDescription.PreviousInputFertilizers != null
                    && fertiPlot.PreviousInputDescription.PreviousInputFertilizers.Any())
                {
                    foreach (PreviousInputFertilizer previousInputFertilizer in
                        fertiPlot
                            .PreviousInputDescription
                            .PreviousInputFertilizers)
                    {
                        if (this._fedConverterLoader.Fertilizers != null
                            && this._fedConverterLoader.Fertilizers.Any())
                        {
                            // The loaded list is searched once for each previous input, by
                            // FertilizerId.
                            Fertilizer fertilizer = this._fedConverterLoader.Fertilizers.Find(
                                item => item.Id == previousInputFertilizer.FertilizerId);
                            if (fertilizer != null)
                            {
                                // The unit comes from the fertilizer's supply description, not
                                // from the previous input. Its Conversion scales all six dose
                                // figures below.
                                Unit unit = this._memorizedUnits
                                    .Find(item => item.Id == fertilizer.SupplyDescription.UnitId);
                                if (unit != null)
                                {
                                    // Each dose is multiplied by unit.Conversion; for example, a
                                    // PreviousDose of 30 with a Conversion of 1000 becomes 30000.
                                    // PreviousDoseInjected, the intake date, the supply numbers
                                    // and the frequency ids are copied unchanged. The fertilizer's
                                    // unit, supply kind, name and FertiFertilizerId are attached
                                    // alongside.
                                    PreviousFertilizerData previousFertilizerData =
                                        new PreviousFertilizerData
                                        {
                                            FertilizerId = previousInputFertilizer.FertilizerId,
                                            BRETOrganicIntakeFreqId =
                                                previousInputFertilizer.BRETOrganicIntakeFreqId,
                                            GBRETOrganicIntakeFreqId = previousInputFertilizer
                                                .GBRETOrganicIntakeFreqId,
                                            GBRETGCOrganicIntakeFreq =
                                                previousInputFertilizer.GBRETGCOrganicIntakeFreq,
                                            NumberOfYearsOfOrgaIntakesId =
                                                previousInputFertilizer
                                                    .NumberOfYearsOfOrgaIntakesId,
                                            PreviousDose = previousInputFertilizer.PreviousDose *
                                                           unit.Conversion,
                                            PenultimateDose =
                                                previousInputFertilizer.PenultimateDose *
                                                unit.Conversion,
                                            AntePenultimateDose =
                                                previousInputFertilizer.AntePenultimateDose *
                                                unit.Conversion,
                                            UnitId = fertilizer.SupplyDescription.UnitId,
                                            SupplyKindId = fertilizer.SupplyDescription.SupplyKindId,
                                            PreviousDoseInjected =
                                                previousInputFertilizer.PreviousDoseInjected,
                                            PreviousIntakeDate =
                                                previousInputFertilizer.PreviousIntakeDate,
                                            UnitKind = unit.UnitKind,
                                            FertiFertilizerId =
                                                fertilizer.Description.FertiFertilizerId,
                                            FertilizerName = fertilizer.SupplyDescription.Name,

                                            PreviousOrganicSupplyNumber =
                                                previousInputFertilizer
                                                    .PreviousOrganicSupplyNumber,
                                            PenultimateOrganicSupplyNumber =
                                                previousInputFertilizer
                                                    .PenultimateOrganicSupplyNumber,
                                            AntePenultimateOrganicSupplyNumber =
                                                previousInputFertilizer
                                                    .AntePenultimateOrganicSupplyNumber,

                                            Minus3Dose = previousInputFertilizer.Minus3Dose *
                                                         unit.Conversion,
                                            Minus4Dose = previousInputFertilizer.Minus4Dose *
                                                         unit.Conversion,
                                            Minus5Dose = previousInputFertilizer.Minus5Dose *
                                                         unit.Conversion
                                        };

                                    // Inputs are added in the order of PreviousInputFertilizers. A
                                    // fertilizer that appears twice produces two entries.
                                    tempPreviousFertilizerDatas.Add(previousFertilizerData);
                                }
                            }
                        }
                    }
                }
            }

            // Assigned on every call, so a ferti plot without previous inputs replaces any earlier
            // collection with an empty one.
            this._currentFertiEngineData.FertiEngineDataIn.PreviousFertilizerDatas.Value =
                tempPreviousFertilizerDatas;
        }

        /// <summary>
        /// Copies ferti plot values that need no lookup, a few of them with conversions, then calls
        /// the pluviometry, result, remains and soil analysis mappers.
        /// </summary>
        private void MapOthers(FertiPlot fertiPlot)
        {
            // Note : l'enumeration ne change pas suivant la langue
            this._currentFertiEngineData.FertiEngineDataIn.ActionStatus.Value =
                ActionStatuses.IN_PROGRESS.ToString().ToUpper(CultureInfo.InvariantCulture);

            this._currentFertiEngineData.FertiEngineDataIn.EastSoilCharacteristics.Value =
                fertiPlot.FertiPlotDescription.EastSoilCharacteristicsId;
            this._currentFertiEngineData.FertiEngineDataIn.CenterBourgogneSoilCharacteristics.Value =
                fertiPlot.FertiPlotDescription.CenterBourgogneSoilCharacteristicsId;
            this._currentFertiEngineData.FertiEngineDataIn.LorraineSoilCharacteristics.Value =
                fertiPlot.FertiPlotDescription.LorraineSoilCharacteristicsId;
            this._currentFertiEngineData.FertiEngineDataIn.MassifCentralSoilCharacteristics.Value =
                fertiPlot.FertiPlotDescription.MassifCentralSoilCharacteristicsId;

            // The same ranked lookup as in MapFertiLists. Here the whole mode is kept, because
            // both its coefficient-use id and its yield rate are sent.
            MeadowFarmingMode meadowFarmingMode1 = null;
            MeadowFarmingMode meadowFarmingMode2 = null;
            MeadowFarmingMode meadowFarmingMode3 = null;
            if (fertiPlot.FertiPlotDescription.MeadowFarmingModes.IsNotNullOrEmpty())
            {
                meadowFarmingMode1 =
                    FertilizingRule.GetMeadowFarmingMode(fertiPlot.FertiPlotDescription.MeadowFarmingModes, 1);
                meadowFarmingMode2 =
                    FertilizingRule.GetMeadowFarmingMode(fertiPlot.FertiPlotDescription.MeadowFarmingModes, 2);
                meadowFarmingMode3 =
                    FertilizingRule.GetMeadowFarmingMode(fertiPlot.FertiPlotDescription.MeadowFarmingModes, 3);
            }

            // Null when the rank is missing, so the field is cleared rather than left at an
            // earlier value.
            this._currentFertiEngineData.FertiEngineDataIn.MeadowFarmingModeAppCoeffUse1.Value =
                meadowFarmingMode1?.MeadowFarmingModeAppCoeffUseId;
            this._currentFertiEngineData.FertiEngineDataIn.MeadowFarmingModeAppCoeffUse2.Value =
                meadowFarmingMode2?.MeadowFarmingModeAppCoeffUseId;
            this._currentFertiEngineData.FertiEngineDataIn.MeadowFarmingModeAppCoeffUse3.Value =
                meadowFarmingMode3?.MeadowFarmingModeAppCoeffUseId;

            // The yield distribution rates follow the same ranks 1 to 3 as the coefficient-use ids
            // above.
            this._currentFertiEngineData.FertiEngineDataIn.ObjectiveYieldDistribRate1.Value =
                meadowFarmingMode1?.MeadowFarmingModeYieldRate;
            this._currentFertiEngineData.FertiEngineDataIn.ObjectiveYieldDistribRate2.Value =
                meadowFarmingMode2?.MeadowFarmingModeYieldRate;
            this._currentFertiEngineData.FertiEngineDataIn.ObjectiveYieldDistribRate3.Value =
                meadowFarmingMode3?.MeadowFarmingModeYieldRate;

            this._currentFertiEngineData.FertiEngineDataIn.LivestockUnitDays.Value =
                fertiPlot.FertiPlotDescription.LivestockUnitDaysFarmingMode;
            this._currentFertiEngineData.FertiEngineDataIn.LivestockUnitFarmingMode.Value =
                fertiPlot.FertiPlotDescription.LivestockUnitFarmingMode;

            this._currentFertiEngineData.FertiEngineDataIn.IrrigationConcentrationNO3.Value =
                fertiPlot.FertiPlotDescription.IrrigationConcentrationNO3;
            this._currentFertiEngineData.FertiEngineDataIn.IrrigationConcentrationP2O5.Value =
                fertiPlot.FertiPlotDescription.IrrigationConcentrationP2O5;
            this._currentFertiEngineData.FertiEngineDataIn.NBalanceStartDensity.Value =
                fertiPlot.FertiPlotDescription.NBalanceStartDensity;
            this._currentFertiEngineData.FertiEngineDataIn.NBalanceStartingDate.Value =
                fertiPlot.FertiPlotDescription.NBalanceStartingDate;

            // A null IsIrrigated is sent as false rather than null.
            this._currentFertiEngineData.FertiEngineDataIn.IsIrrigated.Value =
                fertiPlot.FertiPlotDescription.IsIrrigated == null
                    ? false
                    : fertiPlot.FertiPlotDescription.IsIrrigated.Value;

            this._currentFertiEngineData.FertiEngineDataIn.NAbsorbedCereals.Value =
                fertiPlot.FertiPlotDescription.NAbsorbedCereals;

            // Each of the three NBalanceStartNAbsKind fields is written only for a defined source
            // kind, as its resource string. NotDefined leaves the previous value in place.
            if (fertiPlot.FertiPlotDescription.CerealsNBalanceStartNAbsKind !=
                FertiDataSourceKind.NotDefined)
            {
                this._currentFertiEngineData.FertiEngineDataIn.CerealsNBalanceStartNAbsKind.Value =
                    fertiPlot.FertiPlotDescription.CerealsNBalanceStartNAbsKind.GetResourceString();
            }

            if (fertiPlot.FertiPlotDescription.CanolaNBalanceStartNAbsKind != FertiDataSourceKind.NotDefined)
            {
                this._currentFertiEngineData.FertiEngineDataIn.CanolaNBalanceStartNAbsKind.Value =
                    fertiPlot.FertiPlotDescription.CanolaNBalanceStartNAbsKind.GetResourceString();
            }

            this._currentFertiEngineData.FertiEngineDataIn.CanolaFreshWeightBegWinter.Value =
                fertiPlot.FertiPlotDescription.CanolaFreshWeightBegWinter;
            this._currentFertiEngineData.FertiEngineDataIn.CanolaFreshWeightEndWinter.Value =
                fertiPlot.FertiPlotDescription.CanolaFreshWeightEndWinter;
            this._currentFertiEngineData.FertiEngineDataIn.NAbsorbedCanola.Value =
                fertiPlot.FertiPlotDescription.NAbsorbedCanola;
            this._currentFertiEngineData.FertiEngineDataIn.LinNBalanceStartDevelopment.Value =
                fertiPlot.FertiPlotDescription.LinNBalanceStartDevelopmentId;
            this._currentFertiEngineData.FertiEngineDataIn.NAbsorbedLin.Value =
                fertiPlot.FertiPlotDescription.NAbsorbedLin;

            if (fertiPlot.FertiPlotDescription.LinNBalanceStartNAbsKind != FertiDataSourceKind.NotDefined)
            {
                this._currentFertiEngineData.FertiEngineDataIn.LinNBalanceStartNAbsKind.Value =
                    fertiPlot.FertiPlotDescription.LinNBalanceStartNAbsKind.GetResourceString();
            }

            this._currentFertiEngineData.FertiEngineDataIn.InputLittleStoneContent.Value =
                fertiPlot.FertiPlotDescription.LittleStoneContent;
            this._currentFertiEngineData.FertiEngineDataIn.IrrigationQuantity.Value =
                fertiPlot.FertiPlotDescription.IrrigationQuantity;
            this._currentFertiEngineData.FertiEngineDataIn.CNRatio.Value =
                fertiPlot.FertiPlotDescription.CNRatio;
            this._currentFertiEngineData.FertiEngineDataIn.MeadowDestrSince10Years.Value =
                fertiPlot.FertiPlotDescription.MeadowDestrSince10Years;
            this._currentFertiEngineData.FertiEngineDataIn.Surface.Value =
                fertiPlot.FertiPlotDescription.Surface;
            // PVPlotKind is sent as its enum name in upper case, using the invariant culture.
            this._currentFertiEngineData.FertiEngineDataIn.FieldKind.Value =
                fertiPlot.FertiPlotDescription.PVPlotKind.ToString().ToUpper(CultureInfo.InvariantCulture);
            this._currentFertiEngineData.FertiEngineDataIn.PreviousMineralizedNitrogen.Value =
                fertiPlot.FertiPlotDescription.PreviousMineralizedNitrogen;
            this._currentFertiEngineData.FertiEngineDataIn.PrevUndersownCropDestructDate.Value =
                fertiPlot.FertiPlotDescription.PrevUndersownCropDestructDate;
            this._currentFertiEngineData.FertiEngineDataIn.PrevNBalanceStartingDate.Value =
                fertiPlot.FertiPlotDescription.PrevNBalanceStartingDate;
            this._currentFertiEngineData.FertiEngineDataIn.RaisingDate.Value =
                fertiPlot.FertiPlotDescription.RaisingDate;
            this._currentFertiEngineData.FertiEngineDataIn.UsefulTank.Value =
                fertiPlot.FertiPlotDescription.UsefulTank;

            // The flag is cast to int? and compared with 1, so null, 0 or any other value gives
            // false. HasPreviousSulfurIntakes is handled the same way.
            this._currentFertiEngineData.FertiEngineDataIn.AssociatedPulse.Value =
                (int?)fertiPlot.FertiPlotDescription.IsFrostRivenPulseCropAssociated == 1;
            this._currentFertiEngineData.FertiEngineDataIn.PreviousRemainsAfterWinter.Value =
                fertiPlot.FertiPlotDescription.PreviousRemainsAfterWinter;
            this._currentFertiEngineData.FertiEngineDataIn.HasPreviousSulfurIntakes.Value =
                (int?)fertiPlot.FertiPlotDescription.HasPreviousSulfurIntakes == 1;
            this._currentFertiEngineData.FertiEngineDataIn.PreviousIrrigationIntakes.Value =
                fertiPlot.FertiPlotDescription.PreviousIrrigationIntakes;
            this._currentFertiEngineData.FertiEngineDataIn.MinValueDose.Value =
                fertiPlot.FertiPlotDescription.UseMinValueDose;
            this._currentFertiEngineData.FertiEngineDataIn.IsDrained.Value = fertiPlot.FertiPlotDescription.IsDrained;
            this._currentFertiEngineData.FertiEngineDataIn.HasVegetableRotation.Value =
                fertiPlot.FertiPlotDescription.HasVegetableRotation;
            

            // These calls run after all the direct copies above. MapAnalysisDatas(FertiPlot)
            // copies the analysis figures from the description as they are, without the engine
            // defaults used on the Plot path.
            MapPluvios(fertiPlot);
            MapResults(fertiPlot);
            MapRemains(fertiPlot);
            MapAnalysisDatas(fertiPlot);
        }

        /// <summary>
        /// On the Plot path, only the current and previous harvest years are mapped, and only when
        /// the plot's harvest year is in the loaded list. Otherwise HarvestYear,
        /// PreviousHarvestYear and the limit dates keep their earlier values.
        /// </summary>
        private void MapHarvestYears(Plot plot)
        {
            if (this._fedConverterLoader.HarvestYears == null || !this._fedConverterLoader.HarvestYears.Any())
            {
                return;
            }

            var currentHarvestYear =
                this._fedConverterLoader.HarvestYears.Find(item => item.Id == plot.PlotDescription.HarvestYearId);

            if (currentHarvestYear != null)
            {
                this._currentFertiEngineData.FertiEngineDataIn.HarvestYear =
                    GetHarvestYearDataValue(currentHarvestYear, null, 0);
                // The previous year is searched by YearId minus one. When it is not loaded,
                // GetHarvestYearDataValue still returns YearId minus one as Value, but without an
                // Id.
                var previousHarvestYear =
                    this._fedConverterLoader.HarvestYears.Find(
                        item => item.YearId == currentHarvestYear.YearId - 1);

                this._currentFertiEngineData.FertiEngineDataIn.PreviousHarvestYear =
                    GetHarvestYearDataValue(previousHarvestYear, currentHarvestYear, 1);

                this.MapLimitDates(currentHarvestYear);
            }
        }

        /// <summary>
        /// On the ferti plot path, up to five earlier years are looked up by YearId offsets 1 to 5.
        /// Unlike the Plot path, the five previous-year fields are always assigned. An unknown
        /// current year therefore clears them to empty values, while HarvestYear and the limit
        /// dates stay untouched.
        /// </summary>
        private void MapHarvestYears(FertiPlot fertiPlot)
        {
            if (this._fedConverterLoader.HarvestYears == null || !this._fedConverterLoader.HarvestYears.Any())
            {
                return;
            }

            var currentHarvestYear =
                this._fedConverterLoader.HarvestYears.Find(item => item.Id == fertiPlot.FertiPlotDescription.HarvestYearId);

            HarvestYear previousHarvestYear = null;
            HarvestYear penultimateHarvestYear = null;
            HarvestYear antePenultimateHarvestYear = null;
            HarvestYear minus4HarvestYear = null;
            HarvestYear minus5HarvestYear = null;

            // Only a current year that is found sets HarvestYear and the limit dates, and only
            // then are earlier years searched.
            if (currentHarvestYear != null)
            {
                this._currentFertiEngineData.FertiEngineDataIn.HarvestYear =
                    GetHarvestYearDataValue(currentHarvestYear, null, 0);

                this.MapLimitDates(currentHarvestYear);

                previousHarvestYear =
                    this._fedConverterLoader.HarvestYears.Find(
                        item => item.YearId == currentHarvestYear.YearId - 1);

                penultimateHarvestYear =
                    this._fedConverterLoader.HarvestYears.Find(
                        item => item.YearId == currentHarvestYear.YearId - 2);

                antePenultimateHarvestYear =
                    this._fedConverterLoader.HarvestYears.Find(
                        item => item.YearId == currentHarvestYear.YearId - 3);

                minus4HarvestYear =
                    this._fedConverterLoader.HarvestYears.Find(
                        item => item.YearId == currentHarvestYear.YearId - 4);

                minus5HarvestYear =
                    this._fedConverterLoader.HarvestYears.Find(
                        item => item.YearId == currentHarvestYear.YearId - 5);
            }

            // For example, with current YearId Y, Y-1 loaded and Y-2 missing, PreviousHarvestYear
            // gets the real Id and Y-1. PenultimateHarvestYear gets no Id and a Value of Y-2.
            this._currentFertiEngineData.FertiEngineDataIn.PreviousHarvestYear =
                GetHarvestYearDataValue(previousHarvestYear, currentHarvestYear, 1);

            this._currentFertiEngineData.FertiEngineDataIn.PenultimateHarvestYear =
                GetHarvestYearDataValue(penultimateHarvestYear, currentHarvestYear, 2);

            this._currentFertiEngineData.FertiEngineDataIn.AntePenultimateHarvestYear =
                GetHarvestYearDataValue(antePenultimateHarvestYear, currentHarvestYear, 3);

            this._currentFertiEngineData.FertiEngineDataIn.Minus4HarvestYear =
                GetHarvestYearDataValue(minus4HarvestYear, currentHarvestYear, 4);

            this._currentFertiEngineData.FertiEngineDataIn.Minus5HarvestYear =
                GetHarvestYearDataValue(minus5HarvestYear, currentHarvestYear, 5);
        }

        /// <summary>
        /// Residue ids are integers. Both residue slots are looked up in the same list and receive
        /// only its code.
        /// </summary>
        private void MapResidues(FertiPlot fertiPlot)
        {
            if (this._fedConverterLoader.Residues == null || !this._fedConverterLoader.Residues.Any())
            {
                return;
            }

            // Both slots are reassigned, so an id that is missing or not positive clears the slot
            // through GetResidueDataValue.
            this._currentFertiEngineData.FertiEngineDataIn.PreviousResidues =
                this.GetResidueDataValue(fertiPlot.FertiPlotDescription.PreviousResiduesId);
            this._currentFertiEngineData.FertiEngineDataIn.PenultimateResidues =
                this.GetResidueDataValue(fertiPlot.FertiPlotDescription.PenultimateResiduesId);
        }

        /// <summary>
        /// Every line reads through FertiPlotPluvio, so the description must carry one. The monthly
        /// figures are copied without conversion.
        /// </summary>
        private void MapPluvios(FertiPlot fertiPlot)
        {
            this._currentFertiEngineData.FertiEngineDataIn.AugustPluvioField.Value =
                fertiPlot.FertiPlotDescription.FertiPlotPluvio.PluvioAugust;
            this._currentFertiEngineData.FertiEngineDataIn.SeptemberPluvioField.Value =
                fertiPlot.FertiPlotDescription.FertiPlotPluvio.PluvioSeptember;
            this._currentFertiEngineData.FertiEngineDataIn.OctoberPluvioField.Value =
                fertiPlot.FertiPlotDescription.FertiPlotPluvio.PluvioOctober;
            this._currentFertiEngineData.FertiEngineDataIn.NovemberPluvioField.Value =
                fertiPlot.FertiPlotDescription.FertiPlotPluvio.PluvioNovember;
            this._currentFertiEngineData.FertiEngineDataIn.DecemberPluvioField.Value =
                fertiPlot.FertiPlotDescription.FertiPlotPluvio.PluvioDecember;
            this._currentFertiEngineData.FertiEngineDataIn.JanuaryPluvioField.Value =
                fertiPlot.FertiPlotDescription.FertiPlotPluvio.PluvioJanuary;
            this._currentFertiEngineData.FertiEngineDataIn.FebruaryPluvioField.Value =
                fertiPlot.FertiPlotDescription.FertiPlotPluvio.PluvioFebruary;
            this._currentFertiEngineData.FertiEngineDataIn.MarchPluvioField.Value =
                fertiPlot.FertiPlotDescription.FertiPlotPluvio.PluvioMarch;
            this._currentFertiEngineData.FertiEngineDataIn.PluvioApril.Value =
                fertiPlot.FertiPlotDescription.FertiPlotPluvio.PluvioApril;
            this._currentFertiEngineData.FertiEngineDataIn.PluvioMay.Value =
                fertiPlot.FertiPlotDescription.FertiPlotPluvio.PluvioMay;
            this._currentFertiEngineData.FertiEngineDataIn.PluvioJune.Value =
                fertiPlot.FertiPlotDescription.FertiPlotPluvio.PluvioJune;
            this._currentFertiEngineData.FertiEngineDataIn.PluvioJuly.Value =
                fertiPlot.FertiPlotDescription.FertiPlotPluvio.PluvioJuly;
            this._currentFertiEngineData.FertiEngineDataIn.PluvioYear.Value =
                fertiPlot.FertiPlotDescription.FertiPlotPluvio.PluvioYear;

            // When the N result uses the formula F_X_CAUCAPSW, the October-to-February rainfall is
            // the value stored on the description. Otherwise
            // FertilizingRule.SumPluvioOctoberToFebruary recomputes it from the same
            // FertiPlotPluvio the months came from. FieldOctoberAprilPluvio is always taken as
            // stored.
            if (fertiPlot.FertiPlotDescription.FertiPlotNResult != null
                && fertiPlot.FertiPlotDescription.FertiPlotNResult.MainFormulaCode ==
                FertiMainFormulaCode.F_X_CAUCAPSW)
            {
                this._currentFertiEngineData.FertiEngineDataIn.FieldOctoberFebruaryPluvio.Value =
                    fertiPlot.FertiPlotDescription.FieldOctoberFebruaryPluvio;
            }
            else
            {
                this._currentFertiEngineData.FertiEngineDataIn.FieldOctoberFebruaryPluvio.Value =
                    FertilizingRule.SumPluvioOctoberToFebruary(fertiPlot.FertiPlotDescription.FertiPlotPluvio);
            }

            this._currentFertiEngineData.FertiEngineDataIn.FieldOctoberAprilPluvio.Value =
                fertiPlot.FertiPlotDescription.FieldOctoberAprilPluvio;
        }

        /// <summary>
        /// Each nutrient result contributes its InclusiveDoseBeforeIntakeCrop as Value only. A
        /// missing result gives an empty value for that nutrient.
        /// </summary>
        private void MapResults(FertiPlot fertiPlot)
        {
            this._currentFertiEngineData.FertiEngineDataIn.InclusiveDoseBeforeIntakeOtherN =
                GetInclusiveDoseBeforeIntakeOtherDataValue(fertiPlot.FertiPlotDescription.FertiPlotNResult);

            bool isNInclusiveDoseModified = false;
            // IsNInclusiveDoseModified stays false when there is no N result, so the field is
            // always written as a bool and never left null.
            if (fertiPlot.FertiPlotDescription.FertiPlotNResult != null)
                isNInclusiveDoseModified = fertiPlot.FertiPlotDescription.FertiPlotNResult.IsInclusiveDoseModified;

            this._currentFertiEngineData.FertiEngineDataIn.IsNInclusiveDoseModified.Value =
                isNInclusiveDoseModified;

            this._currentFertiEngineData.FertiEngineDataIn.InclusiveDoseBeforeIntakeOtherP =
                GetInclusiveDoseBeforeIntakeOtherDataValue(
                    fertiPlot.FertiPlotDescription.FertiPlotPResult);
            this._currentFertiEngineData.FertiEngineDataIn.InclusiveDoseBeforeIntakeOtherK =
                GetInclusiveDoseBeforeIntakeOtherDataValue(
                    fertiPlot.FertiPlotDescription.FertiPlotKResult);
            this._currentFertiEngineData.FertiEngineDataIn.InclusiveDoseBeforeIntakeOtherS =
                GetInclusiveDoseBeforeIntakeOtherDataValue(
                    fertiPlot.FertiPlotDescription.FertiPlotSResult);
            this._currentFertiEngineData.FertiEngineDataIn.InclusiveDoseBeforeIntakeOtherMG =
                GetInclusiveDoseBeforeIntakeOtherDataValue(
                    fertiPlot.FertiPlotDescription.FertiPlotMGResult);
            this._currentFertiEngineData.FertiEngineDataIn.InclusiveDoseBeforeIntakeOtherCa =
                GetInclusiveDoseBeforeIntakeOtherDataValue(
                    fertiPlot.FertiPlotDescription.FertiPlotCaOResult);
        }

        /// <summary>
        /// RemainsDataSourceKind is written as a resource id, not as a resource string like the
        /// NBalanceStartNAbsKind fields, and only when it is defined. The remains amounts per
        /// horizon are copied as they are.
        /// </summary>
        private void MapRemains(FertiPlot fertiPlot)
        {
            if (fertiPlot.FertiPlotDescription.RemainsDataSourceKind != FertiDataSourceKind.NotDefined)
            {
                this._currentFertiEngineData.FertiEngineDataIn.RemainsDataSourceKind.Value =
                    fertiPlot.FertiPlotDescription.RemainsDataSourceKind.GetResourceId();
            }

            this._currentFertiEngineData.FertiEngineDataIn.EstimatedRemains.Value =
                fertiPlot.FertiPlotDescription.EstimatedRemains;

            this._currentFertiEngineData.FertiEngineDataIn.InputRemainsNH4Horizon1.Value =
                fertiPlot.FertiPlotDescription.InputRemainsNH4Horizon1;
            this._currentFertiEngineData.FertiEngineDataIn.InputRemainsNH4Horizon2.Value =
                fertiPlot.FertiPlotDescription.InputRemainsNH4Horizon2;

            this._currentFertiEngineData.FertiEngineDataIn.InputRemainsNO3Horizon1.Value =
                fertiPlot.FertiPlotDescription.InputRemainsNO3Horizon1;
            this._currentFertiEngineData.FertiEngineDataIn.InputRemainsNO3Horizon2.Value =
                fertiPlot.FertiPlotDescription.InputRemainsNO3Horizon2;
            this._currentFertiEngineData.FertiEngineDataIn.InputRemainsNO3Horizon3.Value =
                fertiPlot.FertiPlotDescription.InputRemainsNO3Horizon3;
            this._currentFertiEngineData.FertiEngineDataIn.InputRemainsNO3Horizon4.Value =
                fertiPlot.FertiPlotDescription.InputRemainsNO3Horizon4;

            // The bool is sent as the integer 1 or 0.
            this._currentFertiEngineData.FertiEngineDataIn.IsIrrigatedPrevious.Value =
                fertiPlot.FertiPlotDescription.IsIrrigatedPrevious ? 1 : 0;


            this._currentFertiEngineData.FertiEngineDataIn.RemainsBegWinter.Value =
                fertiPlot.FertiPlotDescription.RemainsBegWinter;
        }

        /// <summary>
        /// Copies the soil analysis figures stored on the ferti plot description. Missing values
        /// are not completed here, unlike on the Plot path.
        /// </summary>
        private void MapAnalysisDatas(FertiPlot fertiPlot)
        {
            // The analysis kind id is turned into its AnalysisMethod name in upper case.
            this._currentFertiEngineData.FertiEngineDataIn.P2O5AnalysisKind.Value =
                EnumHelperPV.EnumValueOf<AnalysisMethod>(
                    fertiPlot.FertiPlotDescription.P2O5AnalysisKindId.ToString()).ToString().ToUpper(CultureInfo.InvariantCulture);
            this._currentFertiEngineData.FertiEngineDataIn.CEC.Value = fertiPlot.FertiPlotDescription.CEC;
            this._currentFertiEngineData.FertiEngineDataIn.FineSilt.Value =
                fertiPlot.FertiPlotDescription.FineSilt;
            this._currentFertiEngineData.FertiEngineDataIn.CoarseSilt.Value =
                fertiPlot.FertiPlotDescription.CoarseSilt;
            this._currentFertiEngineData.FertiEngineDataIn.FineSand.Value =
                fertiPlot.FertiPlotDescription.FineSand;
            this._currentFertiEngineData.FertiEngineDataIn.CoarseSand.Value =
                fertiPlot.FertiPlotDescription.CoarseSand;
            this._currentFertiEngineData.FertiEngineDataIn.H2OpH.Value =
                fertiPlot.FertiPlotDescription.H2OpH;
            this._currentFertiEngineData.FertiEngineDataIn.TotalCaCO3Content.Value =
                fertiPlot.FertiPlotDescription.TotalCaCO3Content;
            this._currentFertiEngineData.FertiEngineDataIn.TotalCarbon.Value =
                fertiPlot.FertiPlotDescription.TotalCarbon;
            this._currentFertiEngineData.FertiEngineDataIn.OrganicMatter.Value =
                fertiPlot.FertiPlotDescription.OrganicMatter;
            this._currentFertiEngineData.FertiEngineDataIn.ClayContent.Value =
                fertiPlot.FertiPlotDescription.ClayContent;
        }

        /// <summary>
        /// The soil kind is translated to its own id and code. An empty list leaves SoilKind
        /// untouched, while an unknown id clears it.
        /// </summary>
        private void MapSoilKinds(FertiPlot fertiPlot)
        {
            if (this._fedConverterLoader.SoilKinds == null || !this._fedConverterLoader.SoilKinds.Any())
            {
                return;
            }

            this._currentFertiEngineData.FertiEngineDataIn.SoilKind =
                this.GetSoilKindDataValue(fertiPlot.FertiPlotDescription.SoilKindId);
        }


        /// <summary>
        /// Skipped when no varieties are loaded, which leaves Variety as it was.
        /// </summary>
        private void MapVarieties(FertiPlot fertiPlot)
        {
            if (this._fedConverterLoader.Varieties == null || !this._fedConverterLoader.Varieties.Any())
            {
                return;
            }

            // The engine receives the national variety id and code, not the local VarietyId.
            this._currentFertiEngineData.FertiEngineDataIn.Variety =
                this.GetVarietyDataValue(fertiPlot.FertiPlotDescription.VarietyId);
        }

        /// <summary>
        /// Yields and soil contents are scaled by the conversion of their own unit. See
        /// GetUnitDependData for what happens with a null value or a missing unit.
        /// </summary>
        private void MapUnitDependantDatas(FertiPlot fertiPlot)
        {
            this._currentFertiEngineData.FertiEngineDataIn.ObjectiveYield = this.GetUnitDependData(
                fertiPlot.FertiPlotDescription.ObjectiveYield,
                fertiPlot.FertiPlotDescription.YieldUnitId);
            this._currentFertiEngineData.FertiEngineDataIn.PreviousYield = this.GetUnitDependData(
                fertiPlot.FertiPlotDescription.PreviousYield,
                fertiPlot.FertiPlotDescription.PreviousYieldUnitId);
            this._currentFertiEngineData.FertiEngineDataIn.PenultimateYield = this.GetUnitDependData(
                fertiPlot.FertiPlotDescription.PenultimateYield,
                fertiPlot.FertiPlotDescription.PenultimateYieldUnitId);
            this._currentFertiEngineData.FertiEngineDataIn.P2O5SoilContent = this.GetUnitDependData(
                fertiPlot.FertiPlotDescription.P2O5SoilContent,
                fertiPlot.FertiPlotDescription.P2O5SoilContentUnitId);
            this._currentFertiEngineData.FertiEngineDataIn.K2OSoilContent = this.GetUnitDependData(
                fertiPlot.FertiPlotDescription.K2OSoilContent,
                fertiPlot.FertiPlotDescription.K2OSoilContentUnitId);
            this._currentFertiEngineData.FertiEngineDataIn.MgOSoilContent = this.GetUnitDependData(
                fertiPlot.FertiPlotDescription.MgOSoilContent,
                fertiPlot.FertiPlotDescription.MgOSoilContentUnitId);
            // Depths and residue yields have no unit id on the description. They are scaled by the
            // memorized unit whose Symbol is cm or t.
            this._currentFertiEngineData.FertiEngineDataIn.SoilDepth = this.GetUnitDependData(
                fertiPlot.FertiPlotDescription.SoilDepth,
                null,
                "cm");
            this._currentFertiEngineData.FertiEngineDataIn.SamplingDepth = this.GetUnitDependData(
                fertiPlot.FertiPlotDescription.SamplingDepth,
                null,
                "cm");
            this._currentFertiEngineData.FertiEngineDataIn.PreviousYieldResidues = this.GetUnitDependData(
                fertiPlot.FertiPlotDescription.PreviousYieldResidues,
                null,
                "t");
            this._currentFertiEngineData.FertiEngineDataIn.PenultimateYieldResidues = this.GetUnitDependData(
                fertiPlot.FertiPlotDescription.PenultimateYieldResidues,
                null,
                "t");
        }

        #endregion

        #region Dégrossissement

        /// <summary>
        /// Unlike the ferti plot version, this writes only the main Crop slot. The preceding,
        /// following and undersown slots keep their values.
        /// </summary>
        private void MapCrops(Plot plot)
        {
            if (this._fedConverterLoader.Crops.IsNullOrEmpty())
            {
                return;
            }

            // The id comes from PlotCrop rather than from the description.
            this._currentFertiEngineData.FertiEngineDataIn.Crop = this.GetCropDataValue(plot.PlotCrop.CropId);
        }

        private void MapSoilKinds(Plot plot)
        {
            if (this._fedConverterLoader.SoilKinds.IsNullOrEmpty())
            {
                return;
            }

            this._currentFertiEngineData.FertiEngineDataIn.SoilKind =
                this.GetSoilKindDataValue(plot.PlotDescription.SoilKindId);
        }

        /// <summary>
        /// Only the objective yield is mapped on the Plot path, scaled by its yield unit.
        /// </summary>
        private void MapUnitDependantDatas(Plot plot)
        {
            this._currentFertiEngineData.FertiEngineDataIn.ObjectiveYield = this.GetUnitDependData(
                plot.PlotCrop.ObjectiveYield,
                plot.PlotCrop.YieldUnitId);
        }

        /// <summary>
        /// CEC and water pH come from the soil analysis linked to the plot when there is one.
        /// Whichever is still missing is filled from engine reference values.
        /// </summary>
        private void MapAnalysisDatas(Plot plot)
        {
            bool cecIsCalculated = false;
            bool h2oPHIsCalculated = false;
            // The analysis is looked up only when the plot links one. A link to an analysis that
            // is not loaded behaves like no link.
            if (plot.PlotDescription.SoilAnalysisId.HasValue)
            {
                SoilAnalysis soilAnalysis = this._fedConverterLoader.SoilAnalysis.Find(
                    x => plot.PlotDescription.SoilAnalysisId == x.Id);

                if (soilAnalysis != null)
                {
                    this._currentFertiEngineData.FertiEngineDataIn.CEC.Value = soilAnalysis.Elements.CEC;
                    this._currentFertiEngineData.FertiEngineDataIn.H2OpH.Value = soilAnalysis.Elements.H2OpH;
                    cecIsCalculated = soilAnalysis.Elements.CEC.HasValue;
                    h2oPHIsCalculated = soilAnalysis.Elements.H2OpH.HasValue;
                }
            }

            // Both values were measured, so no engine call is needed.
            if (cecIsCalculated && h2oPHIsCalculated)
            {
                return;
            }

            // Without a soil kind the engine is not asked. A missing CEC or pH keeps whatever the
            // analysis step or earlier data left.
            if (plot.PlotDescription.SoilKindId.IsNullOrEmpty())
            {
                return;
            }

            // The engine is initialized on the current data for element N. Each GetReferenceValue
            // call below places its result in FertiEngineDataOut, and from there it is copied back
            // into the input.
            this.CurrentFertiEngine.Initialize(this._currentFertiEngineData, FertiElements.N);

            if (!cecIsCalculated)
            {
                this.CurrentFertiEngine.GetReferenceValue(
                    "DefaultCEC", this._currentFertiEngineData);
                this._currentFertiEngineData.FertiEngineDataIn.CEC.Value =
                    this._currentFertiEngineData.FertiEngineDataOut.DefaultCEC;
            }

            if (!h2oPHIsCalculated)
            {
                this.CurrentFertiEngine.GetReferenceValue(
                    "DefaultH2OpH", this._currentFertiEngineData);
                this._currentFertiEngineData.FertiEngineDataIn.H2OpH.Value =
                    this._currentFertiEngineData.FertiEngineDataOut.DefaultH2OpH;
            }
        }

        /// <summary>
        /// The N-balance start date and its source kind are written only when
        /// GetNBalanceStartingDate yields a date. Otherwise both keep their earlier values.
        /// </summary>
        private void MapOthers(Plot plot)
        {
            FertiDataSourceKind nBalanceStartingDateSourceKind;
            DateTime? tempDate = GetNBalanceStartingDate(
                plot.PlotDescription.RemainsAnalysisDate,
                this._currentFertiEngineData,
                out nBalanceStartingDateSourceKind);
            if (tempDate.HasValue)
            {
                this._currentFertiEngineData.FertiEngineDataIn.NBalanceStartingDate.Value = tempDate;
                this._currentFertiEngineData.FertiEngineDataIn.RemainsDataSourceKind.Value =
                    nBalanceStartingDateSourceKind.GetResourceId();
            }
        }

        /// <summary>Gets the n balance starting date.</summary>
        /// <param name="remainsAnalysisDate">Date of the remains analysis.</param>
        /// <param name="fertiEngineData">Data.</param>
        /// <param name="fertiDataSourceKind">drf values of the remains analysis date source.</param>
        /// <returns>Balance starting date</returns>
        internal DateTime? GetNBalanceStartingDate(
            DateTime? remainsAnalysisDate, FertiEngineData fertiEngineData, out FertiDataSourceKind fertiDataSourceKind)
        {
            // ByDefault is assigned first because an out parameter must be set on every path. It
            // is the kind reported when the engine supplies the date.
            fertiDataSourceKind = FertiDataSourceKind.ByDefault;

            // A remains analysis date, when present, is returned unchanged with ByResidueAnalysis,
            // and the engine is not touched.
            if (remainsAnalysisDate.HasValue)
            {
                fertiDataSourceKind = FertiDataSourceKind.ByResidueAnalysis;
                return remainsAnalysisDate;
            }

            // Otherwise the engine is initialized on the data passed in, which need not be
            // _currentFertiEngineData. InitFertiRemains.InitResiduAnalysisDate then computes the
            // date, and its nullable result is returned as is.
            this.CurrentFertiEngine.Initialize(fertiEngineData, FertiElements.N);

            return InitFertiRemains.InitResiduAnalysisDate(this.CurrentFertiEngine);
        }

        /// <summary>
        /// Only the harvesting date exists on the Plot path, and it passes through the same
        /// Replace29February call as the ferti plot dates.
        /// </summary>
        private void MapDates(Plot plot)
        {
            var commonRule = new CommonRule();
            this._currentFertiEngineData.FertiEngineDataIn.HarvestingDate.Value =
                commonRule.Replace29February(plot.PlotCrop.HarvestingDate);
        }

        #endregion

        #region Nettoyage des valeurs

        /// <summary>
        /// Resets the action fields by assigning new FertiEngineDataValue objects rather than
        /// clearing Value, so Id is reset as well. Only the fields listed here are reset; the
        /// FertilizerEquivalenceCoeffOther fields, for example, are not among them.
        /// </summary>
        private void CleanAction()
        {
            // ActionStatus is the one field given a value instead of being emptied: IN_PROGRESS in
            // upper case, using the invariant culture.
            this._currentFertiEngineData.FertiEngineDataIn.ActionStatus.Value =
                ActionStatuses.IN_PROGRESS.ToString().ToUpper(CultureInfo.InvariantCulture);

            this._currentFertiEngineData.FertiEngineDataIn.ActionId = new FertiEngineDataValue();
            this._currentFertiEngineData.FertiEngineDataIn.ActionStartingDate = new FertiEngineDataValue();
            this._currentFertiEngineData.FertiEngineDataIn.BurryingMode = new FertiEngineDataValue();
            this._currentFertiEngineData.FertiEngineDataIn.BurryingDelay = new FertiEngineDataValue();
            this._currentFertiEngineData.FertiEngineDataIn.WorkedSurface = new FertiEngineDataValue();
            this._currentFertiEngineData.FertiEngineDataIn.GrowthStage = new FertiEngineDataValue();
            this._currentFertiEngineData.FertiEngineDataIn.FertilizerId = new FertiEngineDataValue();
            this._currentFertiEngineData.FertiEngineDataIn.FertiFertilizer = new FertiEngineDataValue();
            this._currentFertiEngineData.FertiEngineDataIn.FertiSupplyKind = new FertiEngineDataValue();
            this._currentFertiEngineData.FertiEngineDataIn.TotalNitrogenContent = new FertiEngineDataValue();
            this._currentFertiEngineData.FertiEngineDataIn.NH4Content = new FertiEngineDataValue();
            this._currentFertiEngineData.FertiEngineDataIn.P2O5ContentFertilizer = new FertiEngineDataValue();
            this._currentFertiEngineData.FertiEngineDataIn.K2OContentFertilizer = new FertiEngineDataValue();
            this._currentFertiEngineData.FertiEngineDataIn.CaOContentFertilizer = new FertiEngineDataValue();
            this._currentFertiEngineData.FertiEngineDataIn.SupplyUnitKind = new FertiEngineDataValue();
            this._currentFertiEngineData.FertiEngineDataIn.OrganicSupply = new FertiEngineDataValue();
        }

        #endregion

        #region Méthodes à factoriser

        /// <summary>
        /// Returns a new empty value when the stage is unknown, never null. A found stage supplies
        /// its ReferentialId and ReferentialCode.
        /// </summary>
        private FertiEngineDataValue GetGrowthStageDataValue(Guid? growthStageId)
        {
            FertiEngineDataValue toReturn = new FertiEngineDataValue();
            LookupGrowthStage lookupGrowthStage = this._fedConverterLoader.GrowthStages.Find(
                item => item.Id == growthStageId);

            if (lookupGrowthStage == null)
            {
                return toReturn;
            }

            toReturn.Id = lookupGrowthStage.ReferentialId;
            toReturn.Value = lookupGrowthStage.ReferentialCode;
            return toReturn;
        }

        /// <summary>
        /// Shared by every crop slot and by MapMainPlotCrop. The callers check that the crop list
        /// is loaded, and a missing id or item gives a new empty value.
        /// </summary>
        private FertiEngineDataValue GetCropDataValue(Guid? cropId)
        {
            FertiEngineDataValue toReturn = new FertiEngineDataValue();
            LookupCrop lookupCrop = this._fedConverterLoader.Crops.Find(
                item => item.Id == cropId);

            if (lookupCrop == null)
            {
                return toReturn;
            }

            toReturn.Id = lookupCrop.FertiCropId;
            toReturn.Value = lookupCrop.FertiCropCode;
            return toReturn;
        }

        /// <summary>
        /// Translates a local burying delay into its national id and code, or into an empty value
        /// when it is not listed.
        /// </summary>
        private FertiEngineDataValue GetBurryingDelayDataValue(Guid? burryingDelayId)
        {
            FertiEngineDataValue toReturn = new FertiEngineDataValue();
            var burryingDelay = this._fedConverterLoader.BurryingDelays.Find(
                item => item.Id == burryingDelayId);

            if (burryingDelay == null)
            {
                return toReturn;
            }

            toReturn.Id = burryingDelay.NationalId;
            toReturn.Value = burryingDelay.NationalCode;
            return toReturn;
        }

        /// <summary>
        /// Same as GetBurryingDelayDataValue, using the burying mode list.
        /// </summary>
        private FertiEngineDataValue GetBurryingModeDataValue(Guid? burryingModeId)
        {
            FertiEngineDataValue toReturn = new FertiEngineDataValue();
            var burryingMode = this._fedConverterLoader.BurryingModes.Find(
                item => item.Id == burryingModeId);

            if (burryingMode == null)
            {
                return toReturn;
            }

            toReturn.Id = burryingMode.NationalId;
            toReturn.Value = burryingMode.NationalCode;
            return toReturn;
        }

        /// <summary>
        /// Lists are grouped by kind in a dictionary. For an item that is found, Id is the item's
        /// own id and Value is its Code.
        /// </summary>
        private FertiEngineDataValue GetFertiListDataValue(FertiListDataKind fertiListDataKind, Guid? itemId)
        {
            var output = new FertiEngineDataValue();

            // Testing ContainsKey before indexing makes an unloaded kind give an empty value
            // instead of a KeyNotFoundException.
            if (!this._fedConverterLoader.FertiLists.ContainsKey(fertiListDataKind))
            {
                return output;
            }

            LookupFertiListData lookupFertiListData = this._fedConverterLoader.FertiLists[fertiListDataKind].Find(
                result => result.Id == itemId);

            if (lookupFertiListData == null)
            {
                return output;
            }

            output.Id = lookupFertiListData.Id;
            output.Value = lookupFertiListData.Code;

            return output;
        }

        /// <summary>
        /// Same dictionary pattern as GetFertiListDataValue, applied to groups. The Value is
        /// numeric, not a code.
        /// </summary>
        private FertiEngineDataValue GetFertiGroupDataValue(FertiGroupKind fertiGroupKind, Guid? itemId)
        {
            var output = new FertiEngineDataValue();

            if (!this._fedConverterLoader.FertiGroups.ContainsKey(fertiGroupKind))
            {
                return output;
            }

            LookupFertiGroup lookupFertiGroup = this._fedConverterLoader.FertiGroups[fertiGroupKind].Find(
                result => result.Id == itemId);

            if (lookupFertiGroup == null)
            {
                return output;
            }

            output.Id = lookupFertiGroup.Id;
            // The group's range is reduced to a single number by GetFertiGroupValue.
            output.Value = GetFertiGroupValue(lookupFertiGroup.Min, lookupFertiGroup.Max);

            return output;
        }

        private FertiEngineDataValue GetSoilKindDataValue(Guid? soilKindId)
        {
            FertiEngineDataValue toReturn = new FertiEngineDataValue();
            LookupSoilKind lookupSoilKind = this._fedConverterLoader.SoilKinds.Find(
                item => item.Id == soilKindId);

            if (lookupSoilKind == null)
            {
                return toReturn;
            }

            toReturn.Id = lookupSoilKind.Id;
            toReturn.Value = lookupSoilKind.Code;
            return toReturn;
        }

        private FertiEngineDataValue GetVarietyDataValue(Guid? varietyId)
        {
            FertiEngineDataValue toReturn = new FertiEngineDataValue();
            LookupVariety lookupVariety = this._fedConverterLoader.Varieties.Find(
                item => item.Id == varietyId);

            if (lookupVariety == null)
            {
                return toReturn;
            }

            toReturn.Id = lookupVariety.NationalVarietyId;
            toReturn.Value = lookupVariety.NationalVarietyCode;
            return toReturn;
        }

        /// <summary>
        /// Only Value is set; Id stays at whatever a new FertiEngineDataValue holds.
        /// </summary>
        private static FertiEngineDataValue GetInclusiveDoseBeforeIntakeOtherDataValue(FertiPlotResult fertiPlotResult)
        {
            FertiEngineDataValue output = new FertiEngineDataValue();

            if (fertiPlotResult == null)
            {
                return output;
            }


            output.Value = fertiPlotResult.InclusiveDoseBeforeIntakeCrop;

            return output;
        }

        /// <summary>
        /// Gives the middle of a range, or a value just inside a one-sided range. For example, Min
        /// 2 and Max 6 give 4, only Max 5 gives 4.99, only Min 3 gives 3.01, and neither bound
        /// gives 0.
        /// </summary>
        private static decimal GetFertiGroupValue(decimal? minValue, decimal? maxValue)
        {
            decimal toReturn = new decimal(0);

            if (minValue == null && maxValue == null)
            {
                return toReturn;
            }

            if (minValue != null && maxValue != null)
            {
                toReturn = (minValue.Value + maxValue.Value) / 2;
            }
            else if (minValue == null)
            {
                toReturn = maxValue.Value - new decimal(0.01);
            }
            else
            {
                toReturn = minValue.Value + new decimal(0.01);
            }

            return toReturn;
        }

        /// <summary>
        /// A null value gives an empty result even when a unit is known. For example, 7 with a unit
        /// whose Conversion is 0.1 gives 0.7.
        /// </summary>
        private FertiEngineDataValue GetUnitDependData(decimal? value, Guid? unitId, string symbol = null)
        {
            FertiEngineDataValue output = new FertiEngineDataValue();

            if (value == null)
            {
                return output;
            }

            // A unit id takes priority over the symbol. First throws InvalidOperationException
            // when no memorized unit matches. With neither a unit id nor a symbol, a value that is
            // not null still yields an empty result.
            if (!unitId.IsNullOrEmpty())
            {
                output.Value =
                    value * this._memorizedUnits.First(u => u.Id == unitId).Conversion;
            }
            else if (!string.IsNullOrEmpty(symbol))
            {
                output.Value =
                    value * this._memorizedUnits.First(u => u.Symbol == symbol).Conversion;
            }

            return output;
        }

        /// <summary>
        /// A null, zero or negative id gives an empty value without any lookup. A residue that is
        /// found supplies only its Code, never an Id.
        /// </summary>
        private FertiEngineDataValue GetResidueDataValue(int? residueId)
        {
            var output = new FertiEngineDataValue();

            if (residueId.HasValue && residueId > 0)
            {
                LookupResidues residue = this._fedConverterLoader.Residues.Find(
                    item => item.Id == residueId);

                if (residue == null)
                {
                    return output;
                }

                output.Value = residue.Code;
            }

            return output;
        }

        /// <summary>
        /// There are three cases. A year that exists gives its Id and YearId. A missing year with a
        /// known current year gives a Value of current YearId minus previousYearsOld and no Id; for
        /// example, offset 3 with current year Y gives Y-3. When both are missing, the value stays
        /// empty. HarvestYear itself is built with offset 0 and no current year, so only the first
        /// case applies to it.
        /// </summary>
        private static FertiEngineDataValue GetHarvestYearDataValue(
            HarvestYear harvestYear, HarvestYear currentHarvestYear, int? previousYearsOld)
        {
            FertiEngineDataValue output = new FertiEngineDataValue();

            if (harvestYear != null)
            {
                output.Id = harvestYear.Id;
                output.Value = harvestYear.YearId;
            }
            else if (currentHarvestYear != null)
            {
                output.Value = currentHarvestYear.YearId - previousYearsOld;
            }

            return output;
        }
        #endregion

        #endregion
    }
}
