/*
 * Defines the main input contract for plots. It covers loading, counting, adding, updating,
 * cutting, merging, copying and deleting plots with their map objects, and generating parcels from
 * islets or plots into a destination harvest year. It also handles PAC numbering and crop
 * substitution, geometry transforms, surfaces, yield history, nitrogen needs and action checks.
 * Generation calls can be chained: GenerateParcelsFromPlots returns a PlotKey-to-PlotKey map of
 * the same type that GenerateActions takes. Most members return BusinessResult, but several older
 * ones use an out BusinessResult or take one as a parameter.
 */
using System;
using System.Collections.Generic;
using Lanlavik.Data;
using Lanlavik.IC.Common;
using Lanlavik.PV.Common.Fertilizing;
using Lanlavik.PV.Common.List.Crop;
using Lanlavik.PV.Common.Map;
using Lanlavik.PV.Common.Map.Copy;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.PV.Common.Settings;

namespace Lanlavik.PV.Core.Parcels.Plot
{
    /// <summary>
    /// Contrat du service InputPlotService
    /// </summary>
    public interface IInputPlotService
    {
        BusinessResult GenerateParcelsFromIslets(List<Guid> farmIds, Guid harvestYearSourceId, Guid harvestYearDestinationId, ParcelsGenerationSettings parcelsGenerationSettings);

        /// <summary>
        /// Both harvest year ids are nullable, and onlyPerennialAndMainPlots narrows which plots
        /// are counted.
        /// </summary>
        int CountFarmPlots(List<Guid> farmIds, Guid? harvestYearId, Guid? harvestYearDestinationId, PVPlotKinds pvPlotKinds, bool onlyPerennialAndMainPlots, out BusinessResult businessResult);

        Common.Parcels.Plot.PlotHistory LoadPlotHistory(Common.Parcels.Plot.Plot plot, out BusinessResult businessResult);

        int CountFarmIslets(List<Guid> farmIds, Guid? harvestYearId, out BusinessResult businessResult);

        /// <summary>
        /// One call carries added, merged and modified plots, new map objects, a sheet id and the
        /// plot and map object ids to delete. The whole merge is therefore expressed in a single
        /// request, and the call returns a list of PlotChange.
        /// </summary>
        BusinessResult<List<PlotChange>> MergePlots(PlotCollection addedPlots, PlotCollection mergedPlots, PlotCollection modifiedPlots, List<PVMapObject> newMapObjects, Guid sheetId, HashSet<Guid> deletedPlotIds, HashSet<Guid> mapObjectToDelete);

        /// <summary>
        /// Returns the count in the BusinessResult and also sets plotAndIsletDomainCount through
        /// out, the same pair of values LoadPlots produces.
        /// </summary>
        BusinessResult<int> GetCountTextPlots(PlotFilter plotFilter, PlotInfoLevels infoLevels, out int plotAndIsletDomainCount);

        /// <summary>
        /// Applies one Matrix2Dd to the geometries of every listed plot.
        /// </summary>
        Lanlavik.Data.BusinessResult TransformGeometries(IList<Guid> plotIds, Matrix2Dd m);

        Lanlavik.Data.BusinessResult<List<Guid>> AssociatePreviousPlot(PlotFilter filter);

        /// <summary>
        /// Each tuple pairs a plot id with the end date to set for that plot.
        /// </summary>
        Lanlavik.Data.BusinessResult SetCropCycleEnd(List<Tuple<Guid, DateTime>> plotIdsEndDates);

        Lanlavik.Data.BusinessResult<int> AddSpecifications(PlotFilter filter, List<PlotSpecification> specifications);

        Lanlavik.Data.BusinessResult<PlotCollection> CalculatePlotPACNumber(Guid farmId, Guid harvestYearId);

        /// <summary>
        /// modifyingPlotId is nullable. otherPlotsToUpdatePACNumbers is a list of nullable ints, so
        /// entries without a number can be included.
        /// </summary>
        Lanlavik.Data.BusinessResult<int> GetNextPACNumber(Guid isletId, Guid farmId, Guid? modifyingPlotId, List<int?> otherPlotsToUpdatePACNumbers);

        Lanlavik.Data.BusinessResult CheckPacNumberPlot(Common.Parcels.Plot.Plot plot);

        Lanlavik.Data.BusinessResult<List<Guid>> SoilAdvancesPlotIds(Guid farmId, DateTime endDate);

        /// <summary>
        /// Returns a KeyValuePair of two strings directly, with no BusinessResult, so errors are
        /// not reported through a result. The crop and soil kind ids are nullable.
        /// </summary>
        KeyValuePair<string,string> GetFertiMainFormulaCodeMethodCode(FertiElements fertiElement, Guid? fertiCropId, Guid? soilKindId, string cityId);

        Lanlavik.Data.BusinessResult CalcAndSavePlot(PlotCollection plots);

        Lanlavik.Data.BusinessResult<Dictionary<Guid, bool>> HasActions(List<Guid> plotIds);

        Lanlavik.Data.BusinessResult DeletePlotPACs(IEnumerable<Guid> plotIds);

        /// <summary>
        /// matchedPlots has the same type as the result of GenerateParcelsFromPlots. The call also
        /// takes the destination harvest year id, a year offset, a lastLoadedId and a cutThreshold,
        /// and returns an int paired with a Guid.
        /// </summary>
        Lanlavik.Data.BusinessResult<Tuple<int, Guid>> GenerateActions(Dictionary<PlotKey, PlotKey> matchedPlots, Guid hyDstId, int yearOffset, Guid lastLoadedId, int cutThreshold);

        Lanlavik.Data.BusinessResult<List<Guid>> LoadPlotIdsToCalc(Guid farmId, Guid harvestYearId);

        Lanlavik.Data.BusinessResult UpdateRSH(Dictionary<Guid, int> correctedRemainsByPlotId, DateTime? remainsAnalysisDate);

        /// <summary>
        /// Returns a nullable decimal paired with a bool, so a missing value and the flag come back
        /// together.
        /// </summary>
        Lanlavik.Data.BusinessResult<ValueTuple<decimal?, bool>> CalculateNNeeds(PlotPER plotPER, LookupNormCrop normCrop);

        SPEKindCollection LoadSPEKinds(out BusinessResult businessResult);

        List<System.Guid> LoadActionPlotIds(List<Guid> actionIds, out BusinessResult businessResult);

        Common.List.HarvestYear.HarvestYear GetLastHarvestYearWithPlots(List<Guid> farmIds, out BusinessResult businessResult);

        Common.List.HarvestYear.HarvestYear GetLastHarvestYearWithIslets(List<Guid> farmIds, out BusinessResult businessResult);

        bool CodeIsUsed(string code, bool isTrace, Guid farmId, Guid harverstYearId, out BusinessResult businessResult);

        bool HasActionsWithPieceWorkOperation(Lanlavik.PV.Engine.Printing.DalFilters.ActionsByPlotPrintingFilter filter, out BusinessResult businessResult);

        BusinessResult<PlotCadastralPlotCollection> LoadPlotCadastralPlots(Guid plotId);

        BusinessResult UpdateSurfaces(IList<Tuple<Guid, PlotSurfaces>> surfaces);

        BusinessResult<PlotYieldHistory> InitializeYieldHistory(Guid? cropId, Guid harvestYearId, Guid farmId, Guid yieldUnitId);

        /// <summary>
        /// excludePlotsHavingUsingWarning defaults to false. Callers that omit it get the behavior
        /// of the false case, and DeletePlots has the same default.
        /// </summary>
        BusinessResult<List<PlotChange>> Update(List<Common.Parcels.Plot.Plot> addedPlots, List<PVMapObject> addedMapObjects, List<Common.Parcels.Plot.Plot> updatedPlots, List<PVMapObject> updatedMapObjects, PlotInfoLevels infoLevels, HashSet<Guid> deletedIds, bool excludePlotsHavingUsingWarning = false);

        BusinessResult<List<PlotChange>> AddPlots(PlotCollection plots, List<PVMapObject> addedMapObjects);

        /// <summary>
        /// LoadPlots and LoadPlotsByBlocks share the same parameters and out count and differ only
        /// in the member called.
        /// </summary>
        BusinessResult<PlotCollection> LoadPlots(PlotFilter plotFilter, PlotInfoLevels infoLevels, out int plotAndIsletDomainCount);

        BusinessResult<PlotCollection> LoadPlotsByBlocks(PlotFilter plotFilter, PlotInfoLevels infoLevels, out int plotAndIsletDomainCount);

        BusinessResult<int> PlotAndIsletCount(List<Guid> farmIds);

        BusinessResult<int> InputThreshold();

        BusinessResult<int> Count(PlotFilter filter);

        BusinessResult<List<Common.Parcels.Plot.Plot>> Load(PlotFilter filter, PlotInfoLevels infoLevels);

        BusinessResult<PlotCollection> LoadCyclePlotsLinked(HashSet<Guid> ids, PlotInfoLevels infoLevels);

        BusinessResult<List<PlotChange>> UpdatePlots(PlotCollection plots, List<PVMapObject> mapObjects, PlotInfoLevels infoLevels);

        BusinessResult CheckPlotsUsed(HashSet<Guid> plotIds);

        BusinessResult DeletePlots(HashSet<Guid> plotIds, bool excludePlotsHavingUsingWarning = false);

        BusinessResult Delete(PlotFilter filter);

        /// <summary>
        /// The overload without update and the one with an explicit update flag both take a
        /// PlotCollection.
        /// </summary>
        BusinessResult PACCropSubstition(PlotCollection plots);

        BusinessResult PACCropSubstition(PlotCollection plots, bool update);

        /// <summary>
        /// Takes the plot being cut, a map from ids to the secondary plot ids affected, the new
        /// plots, their map objects and a sheet id.
        /// </summary>
        BusinessResult<List<PlotChange>> CutPlots(Guid cuttedPlotId, Dictionary<Guid, List<Guid>> cuttedSecondaryPlotIds, List<Common.Parcels.Plot.Plot> newPlots, List<PVMapObject> newMapObjects, Guid sheetId);

        BusinessResult<CopyToResult> CopyPlots(HashSet<Guid> plotIds, CopyToSettings copyToSettings);

        Dictionary<Guid, Guid> GetPlotIdInNewHarvestYear(List<Guid> plotIds, int oldHarvestYear, int newHarvestYear, out BusinessResult businessResult);

        BusinessResult<List<Guid>> LoadPlotIds(PlotFilter filter, PVPlotKinds? kinds);

        /// <summary>
        /// The BusinessResult is passed in rather than returned or sent out, so the caller owns the
        /// object that receives errors.
        /// </summary>
        string GetNewPlotCode(Lanlavik.PV.Common.Parcels.Plot.Plot plot, BusinessResult businessResult);

        BusinessResult LockPlotRecordWithSyncContext(IEnumerable<Guid> farmIds);

        BusinessResult<bool> CheckPlotUsedInInvoiceHarvestMovement(Guid plotId);

        BusinessResult<Dictionary<PlotKey, PlotKey>> GenerateParcelsFromPlots(Guid farmId, Guid harvestYearSourceId, Guid harvestYearDestinationId, ParcelsGenerationSettings parcelsGenerationSettings, Dictionary<Guid, Guid> isletsDic);

        /// <summary>
        /// Returns a list of Guids and reports its outcome through out businessResult.
        /// GroupedPlotInfoLevel selects which grouped plot data is applied.
        /// </summary>
        List<Guid> UpdatePlotsWithGroupedPlot(HashSet<Guid> plotIds, GroupedPlot groupedPlotData, GroupedPlotInfoLevel infoLevel, out BusinessResult businessResult);
    }
}
