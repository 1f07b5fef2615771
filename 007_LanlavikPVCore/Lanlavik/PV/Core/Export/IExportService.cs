/*
 * Declares export operations that gather ids to export, such as farms, plots, islets, actions,
 * company labors, equipment maintenances and deleted elements, then load each set as MemoryStream
 * payloads, sometimes one per Guid. GetActionIds returns the dictionary shape that the action
 * loaders take back as fieldActionIds, so ids are gathered before the matching loads. Other
 * members save settings and planning parameters, record export history and tracking data, and
 * update farm identifiers.
 */
using Lanlavik.Data;
using Lanlavik.Progiciel.Data;
using Lanlavik.Progiciel.ServiceModel;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Action;
using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.PV.Common.Export;
using Lanlavik.PV.Common.Import;
using Lanlavik.PV.Common.List.HarvestYear;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Common.SIEX;
using Lanlavik.PV.Common.Task;
using Lanlavik.PV.Common.Third;
using Lanlavik.PV.Common.Third.Farm;
using Lanlavik.PV.Core.Parcels.Plot;
using Lanlavik.PV.Engine.Printing;
using Lanlavik.PV.Engine.Printing.DalFilters;
using Lanlavik.ServiceModel;
using Lanlavik.ServiceModel.Streaming;
using PV.Engine.Entities.Printing.DalFilters;
using System;
using System.Collections.Generic;
using System.IO;
using ExportActionHarvestMovement = Lanlavik.PV.Common.Export.ExportService.ExportActionHarvestMovement;

namespace Lanlavik.PV.Core.Export
{
    /// <summary>
    /// Contrat du service ExportService
    /// </summary>
    public interface IExportService
    {
        /// <summary>
        /// Returns only a status, with no payload.
        /// </summary>
        BusinessResult GetCertifcate();

        BusinessResult<Dictionary<Guid, List<Guid>>> GetCadastralPlotIds(List<Guid> selectedIds);

        BusinessResult<MemoryStream> LoadPlantingAndPlantedGrape(List<Guid> plotids);

        BusinessResult<Dictionary<Guid, List<Guid>>> GetPlantingAndPlantedGrapeIds(List<Guid> selectedIds, Guid harvestYearId);

        BusinessResult<ExportParameters> LoadParameter(Guid id, PVContextLevel context, bool isSettingsLoadNeeded);

        BusinessResult<List<FarmInfoExport>> LoadFarmInfos(List<Guid> selectedids, Concept selectedConcept);

        BusinessResult UpdateSiret(List<FarmInfoExport> farmInfos);

        /// <summary>
        /// Unlike UpdateSiret, this also takes a ManagedCountry.
        /// </summary>
        BusinessResult UpdatePacage(List<FarmInfoExport> farmInfos, ManagedCountry country);

        /// <summary>
        /// Takes the farm ids with a Concept, a harvest year Guid, an oADFertilizing Guid and an
        /// OADPhytoKind, and returns a single stream.
        /// </summary>
        BusinessResult<MemoryStream> LoadFarms(List<Guid> farmIds, Concept selectedConcept, Guid harvestYearId, Guid oADFertilizing, OADPhytoKind oADPhyto);

        BusinessResult<MemoryStream> LoadFarmLabors(List<Guid> farmIds, Concept selectedConcept);

        BusinessResult<MemoryStream> LoadCompanyLabors(List<Guid> companyLaborIds, Concept selectedConcept);

        /// <summary>
        /// Returns a count through isletCount alongside the id list.
        /// </summary>
        BusinessResult<List<Guid>> GetPlotIsletIds(List<Guid> plotIds, out int isletCount);

        /// <summary>
        /// Has the same shape as GetPlotIsletIds, but is scoped by farm ids and a harvest year.
        /// </summary>
        BusinessResult<List<Guid>> GetFarmIsletIds(List<Guid> farmIds, Guid harvestYearId, out int isletCount);

        BusinessResult<MemoryStream> LoadIslets(List<Guid> isletIds, Concept selectedConcept);

        BusinessResult<MemoryStream> LoadPlotDescriptions(PlotPrintingFilter filter);

        BusinessResult<MemoryStream> LoadCadastralPlotFromPlotIds(FilterBase filter);

        BusinessResult<MemoryStream> LoadCadastralPlotPlots(CadastralPlotPlotsFilter filter);

        /// <summary>
        /// Returns one MemoryStream per Guid instead of a single stream.
        /// </summary>
        BusinessResult<Dictionary<Guid, MemoryStream>> LoadFertiPlot(List<Guid> ids, bool loadFarmstarInfo);

        /// <summary>
        /// Takes a harvest year Guid, a symbol string and the needEcoDatas and needPmg flags, and
        /// returns one stream per Guid.
        /// </summary>
        BusinessResult<Dictionary<Guid, MemoryStream>> LoadPlotDetails(List<Guid> idPlots, Guid harvestYear, string symbol, bool needEcoDatas, bool needPmg);

        BusinessResult<bool> HasValidateCommand(Guid farmId, Guid oADFertilizingId, Guid harvestYearId, bool isExportSummaryOAD);

        /// <summary>
        /// Returns a plain list with no BusinessResult, as GetFarmIdsForExportSummaryOAD also does.
        /// </summary>
        List<Guid> GetFarmIdsWithOad(Guid oADFertilizingId, Guid harvestYearId);

        List<Guid> GetFarmIdsForExportSummaryOAD(Guid oADFertilizingId, Guid harvestYearId);

        /// <summary>
        /// Groups action ids under Guid keys, which is the shape the action loaders below take as
        /// fieldActionIds. actionCount comes back through an out parameter, and the last export
        /// timestamp is nullable.
        /// </summary>
        BusinessResult<Dictionary<Guid, List<Guid>>> GetActionIds(List<Guid> plotIds, ActionStatuses actionStatuses, DateTime? lastExportTimeStamp, bool hasSubscriptionCode, ExportFilterDatas exportCueParameters, out int actionCount);

        BusinessResult<MemoryStream> LoadActionDescriptions(Dictionary<Guid, List<Guid>> fieldActionIds);

        /// <summary>
        /// Each tuple holds two Guids and a stream, and the two bool flags carry the caller's farm
        /// labor and external third rights.
        /// </summary>
        BusinessResult<List<Tuple<Guid, Guid, MemoryStream>>> LoadActionThirds(Dictionary<Guid, List<Guid>> fieldActionIds, bool hasFarmLaborRight, bool hasExternalThirdRight);

        BusinessResult<List<Tuple<Guid, Guid, MemoryStream>>> LoadActionHarvests(Dictionary<Guid, List<Guid>> fieldActionIds);

        BusinessResult<List<ExportActionHarvestMovement>> LoadActionHarvestMovement(Dictionary<Guid, List<Guid>> fieldActionIds);

        BusinessResult<List<Tuple<Guid, Guid, MemoryStream>>> LoadActionEquipments(Dictionary<Guid, List<Guid>> fieldActionIds, bool needEcoDatas);

        /// <summary>
        /// countPartial is returned through an out parameter alongside the streams.
        /// </summary>
        BusinessResult<List<Tuple<Guid, Guid, MemoryStream>>> LoadActionSupplies(Dictionary<Guid, List<Guid>> fieldActionIds, Guid harvestYearId, out int countPartial);

        BusinessResult SaveSettings(IESettings settings, Guid idExport);

        BusinessResult<List<Guid>> GetPlotIds(List<Guid> farmIds, Guid harvestYearId, Guid oADFertilizingId);

        BusinessResult<List<Guid>> GetPlotIdAndUpdatePlotPACs(List<Guid> farmIds, Guid harvestYearId, Guid oADFertilizingId);

        /// <summary>
        /// farmCount is returned through an out parameter alongside the ids.
        /// </summary>
        BusinessResult<List<Guid>> GetFarmIds(List<Guid> plotIds, out int farmCount);

        /// <summary>
        /// Takes an int year and returns a HarvestYear in the result.
        /// </summary>
        BusinessResult<HarvestYear> GetHarvestYear(int yearId);

        BusinessResult<List<Guid>> GetPlotAuthorizedWithOAD(List<Guid> plotIds, Guid oADFertilizingId, Guid harvestYearId);

        BusinessResult<List<Farm>> GetFarms(List<Guid> farmIds);

        BusinessResult<List<Guid>> GetFarmIdsSorted(List<Guid> selectedIds);

        BusinessResult<ThirdCollection> GetThirds(List<Guid> thirdIds, bool needCompanyId);

        BusinessResult<List<Guid>> GetCompanyLaborIds(out int companyLaborCount);

        /// <summary>
        /// Maps farm Guids to bool flags for the given OADPhytoKind and harvest year.
        /// </summary>
        BusinessResult<Dictionary<Guid, bool>> GetFarmIdsWithOadPhytoValidate(OADPhytoKind oadPhyto, Guid harvestYearId);

        /// <summary>
        /// Takes an explicit Connect argument, as LoadExportHistory does.
        /// </summary>
        BusinessResult SaveUserInfoReport(List<Guid> farmsId, ExportKind exportKind, Guid harvestYearId, Guid exportHistoryId, Connect connect);

        BusinessResult SaveExportPlanificationParameters(ExportParameters exportParameters);

        BusinessResult<Lanlavik.PV.Common.Export.ExportHistory> LoadExportHistory(Guid exportHistoryId, Connect connect);

        BusinessResult<int> GetIEThreshold(Guid exportId, Concept conceptId);

        BusinessResult<MemoryStream> LoadDeletedElements(IEnumerable<Guid> idsToLoad);

        /// <summary>
        /// Returns a set of Guids, so each id appears once; the timestamp is nullable and the
        /// subscription code is a string.
        /// </summary>
        BusinessResult<HashSet<Guid>> GetDeletedElementsByConcept(Concept concept, DateTime? lastExportTimestamp, string subscriptionCode, List<Guid> farmIds, Guid harvestYearId);

        /// <summary>
        /// Returns ExportTaskEntityParameters for the given task instance variables and customer
        /// kind.
        /// </summary>
        BusinessResult<ExportTaskEntityParameters> LoadPlotIdsFromExportParameters(List<TaskPVInstanceVariable> variableFilter, CustomerKind customerKind);

        /// <summary>
        /// Streams are keyed by string rather than Guid.
        /// </summary>
        BusinessResult<Dictionary<string, MemoryStream>> LoadSecondaryObjectsByGeometryType(List<Guid> secondaryObjectIds, Guid sheetId);

        BusinessResult<List<Guid>> GetPlotIdsBasedOnLastExportTimeStamp(CustomerKind customerKind, IList<Guid> plotIds, DateTime? lastExportTimeStamp, bool hasSubscriptionCode);

        BusinessResult<List<Guid>> GetEquipmentMaintenanceIds(List<Guid> selectedIds, Guid harvestYearId);

        /// <summary>
        /// The equipment maintenance loaders take a HashSet of ids; descriptions come back as one
        /// stream and the others as one stream per Guid.
        /// </summary>
        BusinessResult<MemoryStream> LoadEquipmentMaintenanceDescriptions(HashSet<Guid> selectedIds);

        BusinessResult<Dictionary<Guid, MemoryStream>> LoadEquipmentMaintenanceFarmLabors(HashSet<Guid> selectedIds);

        BusinessResult<Dictionary<Guid, MemoryStream>> LoadEquipmentMaintenanceSupplies(HashSet<Guid> selectedIds);

        BusinessResult<Dictionary<Guid, MemoryStream>> LoadEquipmentMaintenanceSuppliers(HashSet<Guid> selectedIds);

        /// <summary>
        /// Tracking data is added for an export history id and a tracker id string, while error
        /// data is passed as one string and deleted with no arguments.
        /// </summary>
        BusinessResult AddExportHistorySiexTrackingData(Guid exportHistoryId, string trackerId);

        BusinessResult UpdateExportHistorySiexTrackingData(Guid userId);

        BusinessResult UpdateSiexDepositErrorDatas(string errorDatas);

        BusinessResult DeleteSiexDepositErrorDatas();

        BusinessResult<AutonomousCommunity> GetUrlFromFarmId(Guid farmId, SiexWebServiceKind webServiceKind);

        /// <summary>
        /// Returns a StreamResponse directly instead of a BusinessResult.
        /// </summary>
        StreamResponse SIEXExportCUE(SIEXExportCUEParameters sIEXExportCUEParameters);

        BusinessResult<MemoryStream> LoadMileosResultsFromPlotIds(FilterBase filter);
    }
}
