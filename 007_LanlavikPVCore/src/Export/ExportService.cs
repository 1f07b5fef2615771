/*
 * Collects farm, plot, islet, action, supply, equipment-maintenance and secondary-object data for
 * export, and turns each result set into a MemoryStream-backed DataContainer that is returned
 * inside a business result. Many public methods simply forward to IEDalService. The others open a
 * data reader, optionally wrap it with DataContainerHelper.ColumnDescriptionDataContainer to get
 * translated column descriptions, append extra columns after the reader's own, fill them by
 * position, and rewind the stream before returning it. The per-action loaders walk a
 * plot-to-action-id dictionary and build one stream per action. Supply export uses thread-static
 * right flags and a partial-action counter: LoadActionSupplies resets them, HasNoRightSupply and
 * CreateDataContainerIntervSupply change them, and LoadActionSupplies reads them at the end.
 * Export history rows are read or deleted with inline SQL in a DataAccessSession, and the session
 * is completed only while the business result is successful.
 */
#region Imports

using Lanlavik.Data;
using Lanlavik.Data.SqlClient;
using Lanlavik.Diagnostics;
using Lanlavik.Progiciel.Data;
using Lanlavik.Progiciel.ServiceModel;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Action;
using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Equipment;
using Lanlavik.PV.Common.Export;
using Lanlavik.PV.Common.Import;
using Lanlavik.PV.Common.List.HarvestYear;
using Lanlavik.PV.Common.List.Unit;
using Lanlavik.PV.Common.Map;
using Lanlavik.PV.Common.Map.Secondary;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.PV.Common.Right;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Common.SIEX;
using Lanlavik.PV.Common.Supply;
using Lanlavik.PV.Common.Task;
using Lanlavik.PV.Common.Third;
using Lanlavik.PV.Common.Third.Farm;
using Lanlavik.PV.Common.Third.FarmLabor;
using Lanlavik.PV.Core.Import;
using Lanlavik.PV.Core.List.HarvestYear;
using Lanlavik.PV.Core.Map.Config.Sheet;
using Lanlavik.PV.Core.Parcels.Plot;
using Lanlavik.PV.Core.SIEX;
using Lanlavik.PV.Core.Third;
using Lanlavik.PV.Core.Third.Farm;
using Lanlavik.PV.Engine.DataAccess;
using Lanlavik.PV.Engine.Printing;
using Lanlavik.PV.Engine.Printing.DalFilters;
using Lanlavik.PV.Engine.Printing.PrintingSettingsService;
using Lanlavik.PV.SIEX;
using Lanlavik.Rights;
using Lanlavik.ServiceModel;
using Lanlavik.ServiceModel.Configuration;
using Lanlavik.ServiceModel.Streaming;
using Microsoft.Data.SqlClient;
using PV.Engine.Entities.Printing.DalFilters;
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using ExportActionHarvestMovement = Lanlavik.PV.Common.Export.ExportService.ExportActionHarvestMovement;

#endregion

namespace Lanlavik.PV.Core.Export
{
    /// <summary>
    /// The constructors wire only the export DAL and SIEX dependencies held in the fields below.
    /// Most data access in the class goes through static DAL helpers or DAL services created inside
    /// each method, so it does not depend on constructor injection.
    /// </summary>
    [BusinessProcess]
    public class ExportService : ServiceBase, IExportService
    {
        #region Fields

        /// <summary>
        /// Used only by SaveUserInfoReport to write export history rows. The parameterless
        /// constructor creates an ExportDalService, and the injecting constructor stores whatever
        /// it is given, including null.
        /// </summary>
        private readonly IExportDalService _exportDalService;
        /// <summary>
        /// Only passed into the SIEXIEService built in the constructors; no method of this class
        /// calls it directly.
        /// </summary>
        private readonly ISIEXIEAPIClient _siexAPIClient;
        /// <summary>
        /// Like the API client, only handed to the composed SIEXIEService and never called directly
        /// here.
        /// </summary>
        private readonly ISIEXIEDataAccess _siexDataAccess;
        /// <summary>
        /// Used by UpdateSiexDepositErrorDatas, DeleteSiexDepositErrorDatas, GetUrlFromFarmId and
        /// the two URL lookups in SIEXExportCUE. AddExportHistorySiexTrackingData,
        /// UpdateExportHistorySiexTrackingData and the final ExportCUE call build their own
        /// SIEXIEService, so they do not go through this field.
        /// </summary>
        private readonly ISIEXIEService _siexIEService;
        /// <summary>
        /// Used by SIEXExportCUE to read management units per farm, and passed into the composed
        /// SIEXIEService.
        /// </summary>
        private readonly ISiexRuleService _siexRuleService;

        #endregion

        #region Constructor

        /// <summary>
        /// Public constructor
        /// </summary>
        public ExportService()
        {
            // Default wiring: every dependency is a concrete instance created here, with no
            // configuration passed in.
            _exportDalService = new ExportDalService();
            _siexAPIClient = new SIEXIEAPIClient();
            _siexDataAccess = new SIEXIEDataAccess();
            _siexRuleService = new SiexRuleService();
            // Built last because it takes the three instances created just above, so the composed
            // service and the fields share the same objects.
            _siexIEService = new SIEXIEService(_siexDataAccess, _siexAPIClient, _siexRuleService);
        }

        /// <summary>
        /// Public constructor
        /// </summary>
        /// <param name="exportDalService" cref="IExportDalService">Export dal service</param>
        /// <param name="siexAPIClient" cref="ISIEXIEAPIClient">SIEX API client service</param>
        /// <param name="siexDataAccess" cref="ISIEXIEDataAccess">SIEX Data Access</param>
        /// <param name="siexRuleService" cref="ISiexRuleService">SIEXIE rule service</param>
        /// <param name="siexIEService" cref="ISIEXIEService">SIEXIE service</param>
        public ExportService(IExportDalService exportDalService, ISIEXIEAPIClient siexAPIClient = null, ISIEXIEDataAccess siexDataAccess = null, ISiexRuleService siexRuleService = null, ISIEXIEService siexIEService = null)
        {
            // There is no fallback for this dependency: a null argument is stored as null, and
            // SaveUserInfoReport is the only method that dereferences it.
            _exportDalService = exportDalService;
            // Each optional dependency falls back to a default instance when null is passed, so a
            // caller can replace any subset of them.
            _siexAPIClient = siexAPIClient ?? new SIEXIEAPIClient();
            _siexDataAccess = siexDataAccess ?? new SIEXIEDataAccess();
            _siexRuleService = siexRuleService ?? new SiexRuleService();
            // When no SIEXIEService is supplied, one is composed from the three values resolved
            // just above, whether they were injected or defaulted.
            _siexIEService = siexIEService ?? new SIEXIEService(_siexDataAccess, _siexAPIClient, _siexRuleService);
        }

        #endregion

        #region Services

        /// <summary> Retrieves certificates.</summary>
        /// <returns>
        /// A business result containing the certificates.
        /// </returns>
        [BusinessProcessMethod]
        public BusinessResult GetCertifcate()
        {
            Trace.WriteLine(@"#############   Exécution de la commande de récupération des certifcats #############", TraceLevel.Info);
            // The list is declared but the method reports only through trace output; the business
            // result returned at the end carries no value.
            List<System.Security.Cryptography.X509Certificates.X509Certificate2> certificates = [];

            // Opens the personal (My) store of the local machine account, not the store of the
            // current user.
            System.Security.Cryptography.X509Certificates.X509Store store = new(System.Security.Cryptography.X509Certificates.StoreName.My
                                                                                , System.Security.Cryptography.X509Certificates.StoreLocation.LocalMachine);
            try
            {
                Trace.WriteLine("step1", TraceLevel.Info);
                // OpenExistingOnly makes Open throw instead of creating the store when it does not
                // exist; the exception then propagates after the finally block has run.
                store.Open(System.Security.Cryptography.X509Certificates.OpenFlags.OpenExistingOnly);
                Trace.WriteLine("step2", TraceLevel.Info);
                int cptStore = 0;
                // Each certificate writes its issuer details at Info level; cptStore is only the
                // running index shown in the first trace line of each pass.
                foreach (var cert in store.Certificates)
                {
                    Trace.WriteLine(@"stepForeach Count" + cptStore, TraceLevel.Info);
                    Trace.WriteLine(@"Certificate.Issuer : " + cert.Issuer, TraceLevel.Info);
                    Trace.WriteLine(@"Certificate.IssuerName.Name : " + cert.IssuerName.Name, TraceLevel.Info);
                    Trace.WriteLine(@"Certificate.IssuerName.RawData: " + cert.IssuerName.RawData, TraceLevel.Info);
                    Trace.WriteLine(@"Certificate.IssuerName.OID : " + cert.IssuerName.Oid, TraceLevel.Info);
                    cptStore++;
                }
                Trace.WriteLine("stepEndForeach", TraceLevel.Info);
            }
            finally
            {
                Trace.WriteLine("stepFinally", TraceLevel.Info);
                // Close is in finally so the store handle is released even when opening or
                // enumerating throws.
                store.Close();
            }

            // The result has no value and no violations; a caller learns nothing beyond the fact
            // that no exception escaped.
            return new BusinessResult();
        }

        #region Import service

        /// <summary>
        /// Loads a collection of the dictionary[FarmId, the ids of the plots included] for all selected Farm Ids
        /// </summary>
        /// <param name="selectedIds">Selected ids</param>
        /// <returns>
        /// The business result containing the dictionary.
        /// </returns>
        public BusinessResult<Dictionary<Guid, List<Guid>>> GetCadastralPlotIds(List<Guid> selectedIds)
        {
            // Pure delegation: no filtering, validation or merging happens here, and the DAL's
            // result is returned unchanged.
            return IEDalService.GetCadastralPlotIds(selectedIds);
        }


        /// <summary>
        /// Loads plots planted grape
        /// </summary>
        /// <param name="plotids">List of plots ids</param>
        /// <example>
        /// Function to get the list of associated plots of the selected farm(s)
        /// </example>
        /// <returns>
        /// The business result containing the data container.
        /// </returns>
        public BusinessResult<MemoryStream> LoadPlantingAndPlantedGrape(List<Guid> plotids)
        {
            // Value is a separate stream from the working one below, because the using block
            // disposes the working stream before the method returns; its bytes are copied across
            // first. An empty or failed load still leaves Value as a valid, empty stream.
            BusinessResult<MemoryStream> businessResult = new() { Value = new MemoryStream() };
            using (MemoryStream stream = new())
            {
                var filter = new PlantedGrapePrintingFilter();
                filter.PlotIds = plotids;
                // The ORDER BY clause is passed as text to the DAL, so rows reach the container
                // sorted by planting date and then by surface.
                using (IDataReader reader = DataAccessDalService.LoadPlantedGrape(filter, "ORDER BY DATE_DE_PLANTATION ASC, SURFACE ASC ", null, businessResult))
                {
                    // columns starts null; the translation helper returns the translated
                    // descriptions through the out parameter and also returns the reader the
                    // container is built from.
                    IList<ColumnDescription>? columns = null;
                    // Get column descriptions with translated labels
                    using (IDataReader readerLanguageTraduction = DataContainerHelper.ColumnDescriptionDataContainer(columns, reader, out columns))
                    {
                        // CreateFrom writes every row of the translating reader into the working
                        // stream.
                        DataContainer.CreateFrom(readerLanguageTraduction, stream);
                        // Rewinding before CopyTo is needed because CopyTo starts at the current
                        // position; without it the copy would read from the end and transfer
                        // nothing.
                        stream.Position = 0;
                        stream.CopyTo(businessResult.Value);
                        // The caller receives the copy positioned at its start, ready to be read.
                        businessResult.Value.Position = 0;
                    }
                }
            }

            return businessResult;
        }


        /// <summary>
        /// Permettant de récupérer la liste des plots
        /// </summary>
        /// <param name="selectedIds">Farm ids</param>
        /// <param name="harvestYearId">Harvest year</param>
        /// <returns>
        /// The business result containing the dictionary.
        /// </returns>
        public BusinessResult<Dictionary<Guid, List<Guid>>> GetPlantingAndPlantedGrapeIds(List<Guid> selectedIds, Guid harvestYearId)
        {
            // Pure delegation to IEDalService with the farm ids and harvest year; the dictionary
            // and any violations come back unchanged.
            return IEDalService.GetPlantingAndPlantedGrapeIds(selectedIds, harvestYearId);
        }

        /// <summary>
        /// Loads the parameters and settings for an export.
        /// </summary>
        /// <param name="id">Export id</param>
        /// <param name="context">Requested context</param>
        /// <param name="isSettingsLoadNeeded">True if the function need the settings data too</param>
        /// <returns>
        /// The business result containing the import parameters.
        /// </returns>
        public BusinessResult<ExportParameters> LoadParameter(Guid id, PVContextLevel context, bool isSettingsLoadNeeded)
        {
            // The export parameters are loaded first; their result becomes the result of the whole
            // method.
            BusinessResult<ExportParameters> businessResult = IEDalService.LoadExportParameter(id);
            // Settings are loaded only when the caller asks for them and only when the parameter
            // load reported no violations, so settings are not looked up after a failed parameter
            // load.
            if (isSettingsLoadNeeded && !businessResult.HasViolations())
            {
                // LoadSettings returns a base type, and the 'as' cast yields null instead of
                // throwing when the stored settings are not IESettings. The settings load reports
                // through br, which is merged so its violations reach the caller.
                businessResult.Value.IESettings = new IESettingsDalService().LoadSettings(context, id, null, out BusinessResult br) as IESettings;
                businessResult.Merge(other: br);
            }
            return businessResult;
        }

        /// <summary>
        /// Loads Farm Infos
        /// </summary>
        /// <param name="selectedids">Farm Ids</param>
        /// <param name="selectedConcept">Concept</param>
        /// <returns>
        /// The business result containing the collection of FarmInfoExport.
        /// </returns>
        /// <example>
        /// Exemple de fonction pour recuperer les siret, design, formules associées aux exploitations
        /// </example>
        public Lanlavik.Data.BusinessResult<List<FarmInfoExport>> LoadFarmInfos(List<Guid> selectedids, Concept selectedConcept)
        {
            // Pure delegation; the concept is passed through and the DAL decides what it changes
            // in the returned FarmInfoExport list.
            return IEDalService.GetFarmInfos(selectedids, selectedConcept);
        }

        /// <summary>
        /// Update farms siret.
        /// </summary>
        /// <param name="farmInfos">FarmInfoExport object</param>
        /// <returns>
        /// The business result containing nothing.
        /// </returns>
        public BusinessResult UpdateSiret(List<FarmInfoExport> farmInfos)
        {
            // Validation and update are two phases. Every farm is checked first, and the update
            // runs only if none failed, so a single uniqueness violation blocks the whole batch
            // and nothing is written.
            BusinessResult businessResult = new();
            foreach (var farmInfo in farmInfos)
            {
                // The second argument is the resource prefix for the messages produced by the
                // uniqueness rule.
                var rule = FarmRuleService.CheckNationalIdentificationUnicity(farmInfo, "Core.Third.Farm.Message");
                businessResult.Merge(other: rule);
            }
            if (!businessResult.HasViolations())
            {
                // All farms are sent to the DAL in one call, and its result is merged into the
                // same business result.
                var result = IEDalService.UpdateFarmSiret(farmInfos);
                businessResult.Merge(other: result);
            }
            return businessResult;
        }

        /// <summary>
        /// Update farms pac number.
        /// </summary>
        /// <param name="farmInfos">Farm infos</param>
        /// <param name="country">Managed country</param>
        /// <returns>
        /// The business result containing nothing.
        /// </returns>
        public BusinessResult UpdatePacage(List<FarmInfoExport> farmInfos, ManagedCountry country)
        {
            // Unlike UpdateSiret, farms are checked and written one at a time against a business
            // result that keeps accumulating. Example: with farms A, B and C where only B fails, A
            // is saved, B is not, and C is also skipped because the result already holds B's
            // violation.
            BusinessResult businessResult = new();
            foreach (var farmInfo in farmInfos)
            {
                // Uniqueness of the PAC identifier is checked first and its outcome merged before
                // the format check.
                var rule = FarmRuleService.CheckPacageUnicity(farmInfo);
                businessResult.Merge(other: rule);

                // Format check of the Pacage value for the given managed country; an empty
                // FarmDescription is passed alongside it. Only IsSuccess is used, the rule's own
                // messages are not merged.
                if (!FarmRule.CheckPACIdentification(new FarmDescription(), farmInfo.Pacage, country).IsSuccess)
                {
                    // The error is bound to the Pacage property through the lambda and uses the
                    // field input-format error kind with a fixed resource key.
                    businessResult.AddError(() => farmInfo.Pacage, BusinessErrorKindsPV.FieldRef.InputFormat, "Core.Third.Farm.Message.PACIdentificationConsistencyError");
                }

                // This check sees violations from every farm processed so far, not only the
                // current one, which is what stops later farms after a failure.
                if (!businessResult.HasViolations())
                {
                    // Each farm is written alone, wrapped in a one-element list, so farms before a
                    // failure stay saved.
                    var result = IEDalService.UpdateFarmPacage(new List<FarmInfoExport>() { farmInfo });
                    businessResult.Merge(other: result);
                }
            }
            return businessResult;
        }

        /// <summary>
        /// Loads Farms into a data container
        /// </summary>
        /// <param name="farmIds">Farm ids</param>
        /// <param name="selectedConcept">Concept</param>
        /// <param name="harvestYearId">Harvest year id</param>		
        /// <param name="oADFertilizing">OAD fertilizer id</param>		
        /// <param name="oADPhyto">OAD pyto id</param>		
        /// <returns>
        /// The business result containing the data container.
        /// </returns>
        public BusinessResult<MemoryStream> LoadFarms(List<Guid> farmIds, Concept selectedConcept, Guid harvestYearId, Guid oADFertilizing, OADPhytoKind oADPhyto)
        {
            // Value stays null unless the concept is Exploitation; any other concept returns a
            // result with no value and no violations, and no query runs.
            BusinessResult<MemoryStream> businessResult = new();
            MemoryStream ms = null;
            if (selectedConcept == Concept.Exploitation)
            {
                // The same harvest year id is used both as the OAD harvest year and as the harvest
                // year of the filter, and the filter is marked as an export load.
                var filter = new FarmPrintingFilter
                {
                    FarmIds = farmIds,
                    OADHarvestYear = harvestYearId,
                    HarvestYearId = harvestYearId,
                    OADFertilizing = oADFertilizing,
                    OADPhyto = (int)oADPhyto,
                    IsExport = true
                };
                // dataResult receives the harvest-year lookup's violations and is kept apart from
                // businessResult; it is not merged into it.
                var dataResult = new BusinessResult();

                var lastHarvestYearReader = new DataAccessDalService().LoadHarvestYear(new HarvestYearPrintingFilter() { HarvestYearIds = new List<Guid>() { harvestYearId } }, string.Empty, null, dataResult);
                // Assumes the harvest year exists. Its LIBELLE is read as an int and written to
                // the CAMPAGNE column. The reader is disposed once the value is read.
                lastHarvestYearReader.Read();
                int lastHarvestYear = DataReaderHelper.GetValue<int>(lastHarvestYearReader, "LIBELLE");
                lastHarvestYearReader.Dispose();

                // Farm rows are sorted by EXPLOIT_GROUPE_EXPLOIT and then by
                // EXPLOIT_RAISONSOCIALE.
                string localSortString = "ORDER BY EXPLOIT_GROUPE_EXPLOIT,EXPLOIT_RAISONSOCIALE";

                // Appends 20 descriptions after the translated reader columns, and their order
                // fixes the offsets written below: FieldCount and +1 for the advice ids, +2 to +7
                // for the MO_ columns, +8 DOMAINID, +9 to +15 for the calculated counts and flags,
                // +16 CAMPAGNE. The three Object columns at the end are written by name.
                Func<IList<ColumnDescription>, IList<ColumnDescription>> getColumnDescription = columnDescriptions =>
                {
                    columnDescriptions.Add(new ColumnDescription("CONSEIL_COLLAB_IDT", ColumnType.UniqueIdentifier));
                    columnDescriptions.Add(new ColumnDescription("CONSEIL_CAMPAGNE_IDT", ColumnType.UniqueIdentifier));
                    // Mandataire recherché en PROGRAMMES.
                    columnDescriptions.Add(new ColumnDescription("MO_NOM", ColumnType.String));
                    columnDescriptions.Add(new ColumnDescription("MO_PRENOM", ColumnType.String));
                    columnDescriptions.Add(new ColumnDescription("MO_PORTABLE", ColumnType.String));
                    columnDescriptions.Add(new ColumnDescription("MO_MAIL", ColumnType.String));
                    columnDescriptions.Add(new ColumnDescription("MO_FAX", ColumnType.String));
                    columnDescriptions.Add(new ColumnDescription("MO_TELEPHONE", ColumnType.String));

                    columnDescriptions.Add(new ColumnDescription("DOMAINID", ColumnType.Int32));
                    columnDescriptions.Add(new ColumnDescription("NOMBRE_PARCELLES_PRINC", ColumnType.Int32));
                    columnDescriptions.Add(new ColumnDescription("NOMBRE_PARCELLES_PRINC_ET_SECOND", ColumnType.Int32));
                    columnDescriptions.Add(new ColumnDescription("EXPLOIT_SAU", ColumnType.Decimal));
                    columnDescriptions.Add(new ColumnDescription("EXPLOIT_SAU_PRINC_ET_SECOND", ColumnType.Decimal));
                    columnDescriptions.Add(new ColumnDescription("CONSEIL_EST_INIT_N_MOINS_1", ColumnType.Int32));
                    columnDescriptions.Add(new ColumnDescription("CONSEIL_EST_INIT_N", ColumnType.Int32));
                    columnDescriptions.Add(new ColumnDescription("CONSEIL_EST_TERMINE", ColumnType.Int32));
                    columnDescriptions.Add(new ColumnDescription("CAMPAGNE", ColumnType.Int32));
                    columnDescriptions.Add(new ColumnDescription("PREVENTIVE_MEASURE_IDS", ColumnType.Object));
                    columnDescriptions.Add(new ColumnDescription("FARMLABORS", ColumnType.Object));
                    columnDescriptions.Add(new ColumnDescription("FARM_CHARACTERISTIC_DATA", ColumnType.Object));
                    return columnDescriptions;
                };

                // The farm reader shares businessResult, so its violations reach the caller
                // directly.
                using (var operationDataReader = new DataAccessDalService().LoadFarm(filter, localSortString, null, businessResult))
                {
                    IList<ColumnDescription>? columns = null;
                    // The stream is created only once the farm reader exists, and it is handed
                    // back even when no rows are read.
                    ms = new MemoryStream();
                    //Traduction des libellés
                    using (IDataReader readerLanguageTraduction = DataContainerHelper.ColumnDescriptionDataContainer(columns, operationDataReader, out columns))
                    {
                        // Adding the descriptions after translation and before the container is
                        // built places the extra columns directly after the reader's FieldCount
                        // columns, which every offset write below relies on.
                        columns = getColumnDescription(columns);
                        var container = new DataContainer(ms, columns);

                        AdvicePrintingFilter printingFilter = new AdvicePrintingFilter();
                        // Read once for the whole export; it is written to DOMAINID only when
                        // positive, otherwise that column stays empty for every farm.
                        int currentDomainId = SqlQueryService.GetCurrentDomainId();
                        while (readerLanguageTraduction.Read())
                        {
                            // Append opens one row per farm and Post at the end commits it; every
                            // value written in between belongs to the current farm.
                            container.Append();
                            // Copies the reader's FieldCount columns into the container starting
                            // at position 0, so the extra columns begin exactly at FieldCount.
                            DataContainerHelper.CopyColumnToCount(container, readerLanguageTraduction.FieldCount, readerLanguageTraduction, 0);

                            Guid farmId = DataReaderHelper.GetGuidValue(readerLanguageTraduction, "EXPLOIT_IDT");
                            // The same filter object is reused for every farm; only its farm id
                            // and harvest year are reassigned on each pass.
                            printingFilter.FarmIds = [farmId];
                            printingFilter.HarvestYearId = harvestYearId;

                            using (IDataReader filterAdviceProgram = DataAccessDalService.LoadAdvice(printingFilter, null, businessResult))
                            {
                                // Only the first advice row is used; a farm without advice keeps
                                // both advice columns empty.
                                if (filterAdviceProgram.Read())
                                {
                                    container[readerLanguageTraduction.FieldCount] = DataReaderHelper.GetGuidValue(filterAdviceProgram, "CONSEIL_COLLAB_IDT");
                                    container[readerLanguageTraduction.FieldCount + 1] = DataReaderHelper.GetGuidValue(filterAdviceProgram, "CONSEIL_CAMPAGNE_IDT");
                                }
                            }
                            // mandataires recueillis en PROGRAMMES.
                            using (IDataReader filterMO = DataAccessDalService.LoadFarmLabor(new FarmLaborFilter() { FarmIds = [farmId], FarmLaborKinds = FarmLaborKinds.Administrator }, null, businessResult))
                            {
                                // The labor filter keeps only the Administrator kind for this
                                // farm, and only its first row fills the six MO_ columns.
                                if (filterMO.Read())
                                {
                                    container[readerLanguageTraduction.FieldCount + 2] = DataReaderHelper.GetStringValue(filterMO, "MO_NOM");
                                    container[readerLanguageTraduction.FieldCount + 3] = DataReaderHelper.GetStringValue(filterMO, "MO_PRENOM");
                                    container[readerLanguageTraduction.FieldCount + 4] = DataReaderHelper.GetStringValue(filterMO, "MO_PORTABLE");
                                    container[readerLanguageTraduction.FieldCount + 5] = DataReaderHelper.GetStringValue(filterMO, "MO_MAIL");
                                    container[readerLanguageTraduction.FieldCount + 6] = DataReaderHelper.GetStringValue(filterMO, "MO_FAX");
                                    container[readerLanguageTraduction.FieldCount + 7] = DataReaderHelper.GetStringValue(filterMO, "MO_TELEPHONE");
                                }
                            }

                            if (currentDomainId > 0)
                            {
                                container[readerLanguageTraduction.FieldCount + 8] = currentDomainId;
                            }
                            // UsedFields lists the calculated properties requested for this farm
                            // and harvest year; they map to offsets +9 to +15.
                            var filterCalculated = new FarmCalculatedPropertiesPrintingFilter()
                            {
                                FarmId = farmId,
                                HarvestYearId = harvestYearId,
                                UsedFields = new List<string>()
                                {
                                    "NOMBRE_PARCELLES_PRINC", "NOMBRE_PARCELLES_PRINC_ET_SECOND", "EXPLOIT_SAU", "EXPLOIT_SAU_PRINC_ET_SECOND", "CONSEIL_INIT_N_MOINS_UN",
                                    "CONSEIL_INIT_N", "CONSEIL_EST_TERMINE"
                                }
                            };

                            using (IDataReader reader = new DataAccessDalService().LoadFarmCalculatedProperties(filterCalculated, null, businessResult))
                            {
                                // CAMPAGNE is written inside this branch too, so a farm with no
                                // calculated row also gets no CAMPAGNE value.
                                if (reader.Read())
                                {
                                    // Values are written by position, so a source name such as
                                    // CONSEIL_INIT_N_MOINS_UN lands in the description added at
                                    // the same offset whatever its name. Reordering the appended
                                    // descriptions would misplace these values.
                                    container[readerLanguageTraduction.FieldCount + 9] = reader.GetValue<int>("NOMBRE_PARCELLES_PRINC");
                                    container[readerLanguageTraduction.FieldCount + 10] = reader.GetValue<int>("NOMBRE_PARCELLES_PRINC_ET_SECOND");
                                    container[readerLanguageTraduction.FieldCount + 11] = reader.GetValue<decimal>("EXPLOIT_SAU");
                                    container[readerLanguageTraduction.FieldCount + 12] = reader.GetValue<decimal>("EXPLOIT_SAU_PRINC_ET_SECOND");
                                    container[readerLanguageTraduction.FieldCount + 13] = reader.GetValue<int>("CONSEIL_INIT_N_MOINS_UN");
                                    container[readerLanguageTraduction.FieldCount + 14] = reader.GetValue<int>("CONSEIL_INIT_N");
                                    container[readerLanguageTraduction.FieldCount + 15] = reader.GetValue<int>("CONSEIL_EST_TERMINE");
                                    container[readerLanguageTraduction.FieldCount + 16] = lastHarvestYear;
                                }
                            }
                            // These three Object columns hold nested results for the farm and are
                            // addressed by name, so they do not depend on the offset arithmetic.
                            // All three loads share businessResult.
                            container["PREVENTIVE_MEASURE_IDS"] = new ExportDalService().LoadCuadernoFarmPreventiveMesasureInfos(farmId, null, businessResult);
                            container["FARMLABORS"] = ExportDalService.LoadFarmLaborNamesAndIdentifications(farmId, null, businessResult);
                            container["FARM_CHARACTERISTIC_DATA"] = DataAccessDalService.LoadCharacteristicsFromBusinessId(Concept.Exploitation, farmId, null, businessResult);

                            // Post commits the farm's row before the reader moves to the next
                            // farm.
                            container.Post();
                        }
                    }

                    // The stream is rewound so the caller reads it from the start.
                    ms.Position = 0;
                    businessResult.Value = ms;
                }
            }
            return businessResult;
        }

        /// <summary>
        /// Loads Farm Labors used for the export IE List
        /// </summary>
        /// <param name="farmIds">Farm Ids</param>
        /// <param name="selectedConcept">Selected concept</param>
        /// <returns>
        /// The business result containing the data container.
        /// </returns>
        public BusinessResult<MemoryStream> LoadFarmLabors(List<Guid> farmIds, Concept selectedConcept)
        {
            BusinessResult<MemoryStream> businessResult = new();
            // Loads only for the Exploitation concept with at least one farm id; null or empty
            // farmIds return a result with no value and without running a query.
            if (selectedConcept == Concept.Exploitation && farmIds is not null && farmIds.Count > 0)
            {
                var filter = new FarmLaborFilter
                {
                    FarmIds = farmIds,
                    FarmLaborKinds = FarmLaborKinds.Administrator
                };
                // Only Administrator labors are loaded, and the raw reader goes straight into the
                // container without column translation, unlike LoadFarms.
                using (var reader = DataAccessDalService.LoadFarmLabor(filter, null, businessResult))
                {
                    var stream = new MemoryStream();
                    DataContainer.CreateFrom(reader, stream);
                    stream.Position = 0;
                    businessResult.Value = stream;
                }
            }

            return businessResult;
        }

        /// <summary>
        /// Loads Machine Labors used for the export IE List
        /// </summary>
        /// <param name="companyLaborIds">Machine Ids</param>
        /// <param name="selectedConcept">Selected concept</param>
        /// <returns>
        /// The business result containing the data container.
        /// </returns>
        public BusinessResult<MemoryStream> LoadCompanyLabors(List<Guid> companyLaborIds, Concept selectedConcept)
        {
            BusinessResult<MemoryStream> businessResult = new();
            // Only the ExploiteMachine concept loads anything. Unlike LoadFarmLabors,
            // companyLaborIds is not checked, so a null or empty list is placed on the filter as
            // given.
            if (selectedConcept == Concept.ExploiteMachine)
            {
                var filter = new CompanyLaborPrintingFilter
                {
                    CompanyLaborIds = companyLaborIds,
                };
                using (var reader = DataAccessDalService.LoadCompanyLabor(filter, null, businessResult))
                {
                    var stream = new MemoryStream();
                    DataContainer.CreateFrom(reader, stream);
                    stream.Position = 0;
                    businessResult.Value = stream;
                }
            }

            return businessResult;
        }

        /// <summary>
        /// Loads Islet ids
        /// </summary>
        /// <param name="plotIds">Ids Plot</param>
        /// <param name="isletCount">Islet count</param>
        public BusinessResult<List<Guid>> GetPlotIsletIds(List<Guid> plotIds, out int isletCount)
        {
            // Delegation to IEDalService; isletCount is produced by the DAL through the out
            // parameter.
            return IEDalService.GetIsletIds(plotIds, out isletCount);
        }

        /// <summary>
        /// Loads Islet ids
        /// </summary>
        /// <param name="farmIds">Ids Farm</param>
        /// <param name="harvestYearId">Selected harvest year</param>
        /// <param name="isletCount">Islet count</param>
        public BusinessResult<List<Guid>> GetFarmIsletIds(List<Guid> farmIds, Guid harvestYearId, out int isletCount)
        {
            // Same DAL method name with a different overload: farm ids plus a harvest year instead
            // of plot ids.
            return IEDalService.GetIsletIds(farmIds, harvestYearId, out isletCount);
        }


        /// <summary>
        /// Loads Islets used for the export IE List
        /// </summary>
        /// <param name="isletIds">Islet ids</param>
        /// <param name="selectedConcept">Selected concept</param>
        /// <returns>
        /// The business result containing the data container.
        /// </returns>
        public BusinessResult<MemoryStream> LoadIslets(List<Guid> isletIds, Concept selectedConcept)
        {
            BusinessResult<MemoryStream> businessResult = new();
            // Any concept other than Islet returns a result with no value and no query.
            if (selectedConcept == Concept.Islet)
            {
                var filter = new IsletPrintingFilter
                {
                    IsletIds = isletIds
                };
                filter.IsTraceExcluded = true;
                // Passes string.Empty as the sort clause, so row order is whatever the DAL
                // returns.
                using (var reader = new DataAccessDalService().LoadIslet(filter, string.Empty, null, businessResult))
                {
                    IList<ColumnDescription>? columns = null;
                    //Traduction des libellés
                    var ms = new MemoryStream();
                    using (var rtsLanguageResponse = DataContainerHelper.ColumnDescriptionDataContainer(columns, reader, out columns))
                    {
                        // Three geometry columns are appended after the translated reader columns,
                        // at FieldCount, FieldCount+1 and FieldCount+2.
                        columns.Add(new ColumnDescription("GEOMETRIE_SRSID", ColumnType.String));
                        columns.Add(new ColumnDescription("GEOMETRIE_WKB", ColumnType.ByteArray));
                        columns.Add(new ColumnDescription("GEOMETRIE_SURFACE", ColumnType.Double));
                        var container = new DataContainer(ms, columns);
                        while (rtsLanguageResponse.Read())
                        {
                            container.Append();
                            DataContainerHelper.CopyColumnToCount(container, rtsLanguageResponse.FieldCount, rtsLanguageResponse, 0);
                            // ILOT_IDT_GEOMETRIE is read as an object so DBNull can be tested; an
                            // islet without geometry keeps all three geometry columns empty.
                            var idIsletGeometry = rtsLanguageResponse.GetValue(rtsLanguageResponse.GetOrdinal("ILOT_IDT_GEOMETRIE"));
                            if (idIsletGeometry != System.DBNull.Value)
                            {
                                // One map-object lookup per islet row, and only the first returned
                                // object supplies the SRID, WKB and area.
                                var businessResultMapObjectInfo = DataAccessDalService.LoadMapObjects(
                                    new List<Guid>() {
                                        (Guid) idIsletGeometry
                                    });
                                // A lookup that reports violations only leaves the geometry
                                // columns empty; its result is not merged into businessResult.
                                if (!businessResultMapObjectInfo.HasViolations())
                                {
                                    container[rtsLanguageResponse.FieldCount] = businessResultMapObjectInfo.Value.First().SrsId;
                                    container[rtsLanguageResponse.FieldCount + 1] = businessResultMapObjectInfo.Value.First().Wkb;
                                    container[rtsLanguageResponse.FieldCount + 2] = businessResultMapObjectInfo.Value.First().Area;
                                }
                            }
                            container.Post();
                        }
                    }
                    // Rewound after the translating reader is disposed, when all rows have been
                    // posted.
                    ms.Position = 0;
                    businessResult.Value = ms;
                }
            }

            return businessResult;
        }

        #endregion

        #region Export service

        /// <summary>
        /// Loads PlotDescription into a data container
        /// </summary>
        /// <param name="filter">Filter to know what we need to load</param>
        /// <returns>
        /// The business result containing the data container.
        /// </returns>
        public BusinessResult<MemoryStream> LoadPlotDescriptions(PlotPrintingFilter filter)
        {
            // Value is a separate stream because the working stream below is disposed at the end
            // of the using block; its bytes are copied across before that.
            BusinessResult<MemoryStream> businessResult = new() { Value = new MemoryStream() };

            using (MemoryStream stream = new())
            {
                // A null filter, null PlotIds or an empty list skip the query, and the caller
                // still receives an empty, rewound stream rather than a null Value.
                if (filter is not null && filter.PlotIds is not null && filter.PlotIds.Count > 0)
                {
                    // Rows are sorted by farm name, plot name, PARC_IDT_PRINC and
                    // PARC_IDT_TYPECULT before they are written to the container.
                    using (IDataReader reader = DataAccessDalService.LoadPlot(filter, "ORDER BY PARC_NOMEXPLOIT, PARC_NOM, PARC_IDT_PRINC, PARC_IDT_TYPECULT", null, businessResult))
                    {
                        DataContainer.CreateFrom(reader, stream);
                    }
                }
                // Rewinding before CopyTo is needed; without it the copy would start at the end of
                // the written data.
                stream.Position = 0;
                stream.CopyTo(businessResult.Value);
                businessResult.Value.Position = 0;
            }

            return businessResult;
        }

        /// <summary>
        /// Loads CadastralPlotFromPlotIds
        /// </summary>
        /// <param name="filter">Filter to know what we need to load</param>
        /// <returns>
        /// The business result containing the data container.
        /// </returns>
        public BusinessResult<MemoryStream> LoadCadastralPlotFromPlotIds(FilterBase filter)
        {
            BusinessResult<MemoryStream> businessResult = new();
            MemoryStream stream = new();
            // Same guard as LoadPlotDescriptions: with nothing to load, the caller still gets an
            // empty stream rather than a null Value.
            if (filter is not null && filter.Ids is not null && filter.Ids.Count > 0)
            {
                using (IDataReader reader = DataAccessDalService.LoadCadastralPlotFromPlotIds(filter, null, businessResult))
                {
                    DataContainer.CreateFrom(reader, stream);
                }
            }
            stream.Position = 0;
            businessResult.Value = stream;
            return businessResult;
        }

        /// <summary>
        /// Loads plot plots
        /// </summary>
        /// <param name="filter">Filter to know what we need to load</param>
        /// <returns> The business result containing the data container. </returns>
        public BusinessResult<MemoryStream> LoadCadastralPlotPlots(CadastralPlotPlotsFilter filter)
        {
            BusinessResult<MemoryStream> businessResult = new();
            // A fresh filter is built from the incoming one; only Ids, copied into PlotIds, and
            // PVPlotKindIds carry over. filter itself must not be null, since its members are read
            // without a check.
            var plotFilter = new CadastralPlotPlotsFilter();
            plotFilter.PlotIds = filter.Ids?.ToList();
            plotFilter.PVPlotKindIds = filter.PVPlotKindIds;
            // br collects the DAL's violations and is merged after the load, so businessResult
            // gets them whether or not the query ran.
            BusinessResult br = new();
            MemoryStream ms = new();
            // With null or empty Ids, no query runs and an empty rewound stream is returned.
            if (filter.Ids is not null && filter.Ids.Count > 0)
            {
                using (var reader = new DataAccessDalService().LoadCadastralPlotPlots(plotFilter, null, null, br))
                {
                    DataContainer.CreateFrom(reader, ms);
                }
            }

            ms.Position = 0;

            businessResult.Merge(other: br);
            businessResult.Value = ms;

            return businessResult;
        }


        /// <summary>
        /// Loads FertiPlot
        /// </summary>
        /// <param name="ids">List of action ids</param>
        /// <param name="loadFarmstarInfo">To know if we load data needed to generate farmstar file</param>
        /// <returns>A dictionary of [actionId, farmstar compliant stream]</returns>
        public BusinessResult<Dictionary<Guid, MemoryStream>> LoadFertiPlot(List<Guid> ids, bool loadFarmstarInfo)
        {
            // One DAL instance is reused for the main fertiPlot query of every pass.
            var actionStream = new DataAccessDalService();
            // Declared outside the loop and reassigned on each pass; each pass closes the readers
            // it opened.
            IDataReader fertiPlotActionOrganicReader = null, fertiPlotFertilizerReader = null, fertiPlotReader = null;
            // Shared across passes: the first pass builds the full column list, and every later
            // container reuses it, so all returned streams have the same layout.
            IList<ColumnDescription> columnsDescriptions = new List<ColumnDescription>();
            BusinessResult<Dictionary<Guid, MemoryStream>> businessResult = new();
            // Index of the first of the 16 calculated columns, recorded once on the first pass and
            // used by FertiPlotCalculate.
            int lastPlotColumns = 0;
            // Ordinals, within the main fertiPlot reader, of columns whose name was already
            // present in the layout; they are skipped when copying so each column name appears
            // once.
            List<int> columnsToDelete = new();
            // Each key maps to the id that is passed as FertiPlotId to the filters below and used
            // as the key of the returned dictionary. Value is used without checking the DAL result
            // for violations.
            Dictionary<Guid, Guid> fertiPlotIds = IEDalService.GetFertiPlotIds(ids, null).Value;
            Dictionary<Guid, MemoryStream> result = new();
            // With no ids, a single Guid.Empty entry is substituted so the loop still runs once;
            // the caller then gets one container with the full column layout, keyed by Guid.Empty.
            if (fertiPlotIds.Count == 0)
            {
                fertiPlotIds = new Dictionary<Guid, Guid>();
                fertiPlotIds.Add(Guid.Empty, Guid.Empty);
            }

            // True until the first pass has built the layout; CopyColumn and the merge below do
            // nothing on later passes.
            bool isFirstLoaded = true;
            foreach (Guid fertiPlotId in fertiPlotIds.Keys)
            {
                DataContainer fieldContainer = null;
                MemoryStream memoryStream = new();
                IList<ColumnDescription> planningActionColumnDescriptors = null;
                IList<ColumnDescription> fertiPlotActionOrganicColumnDescriptors = null;
                IList<ColumnDescription> fertiPlotFertilizerColumnDescriptors = null;
                // The value paired with the key; it is the id placed on all three filters of this
                // pass.
                Guid currentActionId = fertiPlotIds[fertiPlotId];
                var result1 = new BusinessResult();
                List<Guid> idsActions = new();
                idsActions.Add(currentActionId);
                var fertiPlotActionFilter = new FertiPlotActionPrintingFilter
                {
                    FertiPlotId = currentActionId
                };
                var fertiPlotFilter1 = new FertiPlotFertilizerPrintingFilter
                {
                    FertiPlotId = currentActionId
                };
                IDataReader fertiPlotTranslateLanguageReader = null, fertiPlotFertilizerTranslateLanguageReader = null;
                // In farmstar mode two extra readers come first in the layout: the organic action
                // reader, then the fertilizer reader. Each is read to its first row only, and
                // their columns are placed before the main fertiPlot columns.
                if (loadFarmstarInfo)
                {
                    fertiPlotActionOrganicReader = DataAccessDalService.LoadFertiPlotActionOrganic(fertiPlotActionFilter, string.Empty, null, result1);
                    //Traduction des libellés
                    fertiPlotTranslateLanguageReader = DataContainerHelper.ColumnDescriptionDataContainer(planningActionColumnDescriptors, fertiPlotActionOrganicReader, out planningActionColumnDescriptors);
                    fertiPlotTranslateLanguageReader.Read();
                    // On the first pass the organic action descriptions start the shared layout;
                    // later passes skip this copy.
                    CopyColumn(isFirstLoaded, planningActionColumnDescriptors, ref columnsDescriptions);

                    fertiPlotFertilizerReader = DataAccessDalService.LoadFertiPlotFertilizer(fertiPlotFilter1, string.Empty, null, result1);
                    //Traduction des libellés
                    fertiPlotFertilizerTranslateLanguageReader = DataContainerHelper.ColumnDescriptionDataContainer(fertiPlotActionOrganicColumnDescriptors, fertiPlotFertilizerReader, out fertiPlotActionOrganicColumnDescriptors);
                    fertiPlotFertilizerTranslateLanguageReader.Read();
                    // The fertilizer descriptions follow the organic ones in the layout, again
                    // only on the first pass.
                    CopyColumn(isFirstLoaded, fertiPlotActionOrganicColumnDescriptors, ref columnsDescriptions);
                }

                var filter = new FertiPlotPrintingFilter
                {
                    FertiPlotIds = idsActions
                };

                // Opened before the try so the finally below can close it however the container
                // work ends.
                fertiPlotReader = actionStream.LoadFertiPlot(filter, string.Empty, null, result1);
                try
                {
                    // result1 holds the violations of all loads made during this pass, and they
                    // are merged into the returned result here.
                    businessResult.Merge(result1);
                    //Traduction des libellés
                    using (IDataReader rtsLanguageResponse = DataContainerHelper.ColumnDescriptionDataContainer(fertiPlotFertilizerColumnDescriptors, fertiPlotReader, out fertiPlotFertilizerColumnDescriptors))
                    {
                        rtsLanguageResponse.Read();

                        // On the first pass each main-reader column is added only if its name is
                        // not already in the layout; otherwise its ordinal goes into
                        // columnsToDelete. Example: with main columns A, B, C where B came from a
                        // farmstar reader, A and C are added and columnsToDelete becomes [1].
                        if (isFirstLoaded)
                        {
                            var ordinalActionCount = 0;
                            foreach (var columns in fertiPlotFertilizerColumnDescriptors)
                            {
                                if (columnsDescriptions.Any(item => item.ColumnName == columns.ColumnName) == false)
                                {
                                    columnsDescriptions.Add(columns);
                                }
                                else
                                {
                                    columnsToDelete.Add(ordinalActionCount);
                                }
                                ordinalActionCount++;
                            }
                            // Captured before the 16 calculated columns are appended, so
                            // FertiPlotCalculate writes to lastPlotColumns through
                            // lastPlotColumns+15, in exactly the order of the descriptions added
                            // next.
                            lastPlotColumns = columnsDescriptions.Count;
                            // The 16 calculated columns are part of the layout in both modes, but
                            // only farmstar mode fills them; otherwise they stay empty.
                            columnsDescriptions.Add(new ColumnDescription("PARC_FUM_FREQ_APPORTS_ORGA_NF", ColumnType.String));
                            columnsDescriptions.Add(new ColumnDescription("OAD_RATTACHEMENT_VARIETE", ColumnType.Int32));
                            columnsDescriptions.Add(new ColumnDescription("PARC_FUM_MOY_RESIDUS", ColumnType.String));
                            columnsDescriptions.Add(new ColumnDescription("PARC_FUM_BIOMASSE_CIPAN", ColumnType.String));
                            columnsDescriptions.Add(new ColumnDescription("PARC_FUM_CIPAN_REGULIER", ColumnType.String));
                            columnsDescriptions.Add(new ColumnDescription("PARC_FUM_BIOMASSE_CIPAN_N_MOINS_1", ColumnType.String));
                            columnsDescriptions.Add(new ColumnDescription("PARC_FUM_TYPE_RETOURNEMENT_PRAIRIE_N_MOINS_1", ColumnType.String));
                            columnsDescriptions.Add(new ColumnDescription("PARC_FUM_EXPLOITATION_PRAIRIE_N_MOINS_1", ColumnType.String));
                            columnsDescriptions.Add(new ColumnDescription("PARC_FUM_AGE_RETOURNEMENT_PRAIRIE_N_MOINS_1", ColumnType.String));
                            columnsDescriptions.Add(new ColumnDescription("DOSE_AVT_HIVER", ColumnType.Decimal));
                            columnsDescriptions.Add(new ColumnDescription("PARC_FUM_FREQ_APPORTS_ORGA_GBRET", ColumnType.String));
                            columnsDescriptions.Add(new ColumnDescription("PARC_FUM_AGE_RETOURNEMENT_PRAIRIE_N_MOINS_1_GBRET", ColumnType.String));
                            columnsDescriptions.Add(new ColumnDescription("PARC_FUM_EXPLOITATION_PRAIRIE_N_MOINS_1_GBRET", ColumnType.String));
                            columnsDescriptions.Add(new ColumnDescription("PARC_FUM_MOY_RESIDUS_NOM", ColumnType.String));
                            columnsDescriptions.Add(new ColumnDescription("PARC_FUM_BIOMASSE_CIPAN_NOM", ColumnType.String));
                            columnsDescriptions.Add(new ColumnDescription("PARC_FUM_CIPAN_REGULIER_NOM", ColumnType.String));
                            isFirstLoaded = false;
                        }

                        // Each pass gets its own stream and container over the shared column list,
                        // holding a single row.
                        fieldContainer = new DataContainer(memoryStream, columnsDescriptions);
                        fieldContainer.Append();
                        if (loadFarmstarInfo)
                        {
                            // Organic action columns start at 0 and fertilizer columns follow at
                            // the organic reader's FieldCount. The main columns come after both,
                            // with the duplicate ordinals skipped.
                            DataContainerHelper.CopyColumnToCount(fieldContainer, fertiPlotTranslateLanguageReader.FieldCount, fertiPlotTranslateLanguageReader, 0);
                            DataContainerHelper.CopyColumnToCount(fieldContainer, fertiPlotFertilizerTranslateLanguageReader.FieldCount, fertiPlotFertilizerTranslateLanguageReader, fertiPlotTranslateLanguageReader.FieldCount);
                            DataContainerHelper.CopyColumnToCountWithDeleted(fieldContainer, rtsLanguageResponse.FieldCount, rtsLanguageResponse, fertiPlotTranslateLanguageReader.FieldCount + fertiPlotFertilizerTranslateLanguageReader.FieldCount, columnsToDelete);
                        }
                        else
                        {
                            // Without farmstar readers the main columns start at 0;
                            // columnsToDelete is empty here unless the main reader repeats a
                            // column name.
                            DataContainerHelper.CopyColumnToCountWithDeleted(fieldContainer, rtsLanguageResponse.FieldCount, rtsLanguageResponse, 0, columnsToDelete);
                        }

                    }
                }
                finally
                {
                    // The main reader is closed in finally even when building the container
                    // throws.
                    fertiPlotReader.Close();
                    fertiPlotReader.Dispose();
                }

                if (loadFarmstarInfo)
                {
                    // The farmstar readers are closed after the main reader, each translating
                    // wrapper before the reader it wraps.
                    fertiPlotFertilizerTranslateLanguageReader.Close();
                    fertiPlotFertilizerTranslateLanguageReader.Dispose();
                    fertiPlotFertilizerReader.Close();
                    fertiPlotFertilizerReader.Dispose();
                    fertiPlotTranslateLanguageReader.Close();
                    fertiPlotTranslateLanguageReader.Dispose();
                    fertiPlotActionOrganicReader.Close();
                    fertiPlotActionOrganicReader.Dispose();
                    // idsActions holds exactly the one id added at the start of the pass, so the
                    // calculated columns are filled on every farmstar pass.
                    if (idsActions.Count > 0)
                    {
                        fieldContainer = FertiPlotCalculate(fieldContainer, idsActions[0], lastPlotColumns);
                    }
                }

                // Post commits the single row of this pass before the stream is rewound and
                // stored.
                fieldContainer.Post();
                memoryStream.Position = 0;
                // Keyed by the dictionary key of this pass; each key appears once, so Add does not
                // meet a duplicate.
                result.Add(fertiPlotId, memoryStream);
            }
            businessResult.Value = result;

            return businessResult;
        }

        /// <summary>
        /// Loads PlotDetails
        /// </summary>
        /// <param name="idPlots">Action ids</param>
        /// <param name="harvestYear">Current harvest year</param>
        /// <param name="symbol">currency symbol</param>
        /// <returns>
        /// The business result containing the memory stream.
        /// </returns>
        public BusinessResult<Dictionary<Guid, MemoryStream>> LoadPlotDetails(List<Guid> idPlots, Guid harvestYear, string symbol, bool needEcoDatas, bool needPmg)
        {
            BusinessResult<Dictionary<Guid, MemoryStream>> businessResult = new();
            // Drives the layout build: the first plot adds the column descriptions, later plots
            // reuse them.
            bool isFirstLoaded = true;
            Dictionary<Guid, MemoryStream> result = new();
            // Index of the first appended column (GEOMETRIE_SRSID), set on the first pass by
            // InitFieldContainer and used for every offset write.
            int countColumn = 0;
            BusinessResult br = new();
            // Rights are read once for the whole call; fm serves both the economic-data check and
            // the currency symbol of every plot.
            FunctionManager fm = ComputeRightDalService.GetFunctions(null, br);

            // Shared across plots: soil analysis columns, then the PMG columns if requested, then
            // the 25 appended columns.
            IList<ColumnDescription> columnsDescriptions = new List<ColumnDescription>();
            // Both start null so the first translation fills them through the out parameters.
            IList<ColumnDescription> plotDetailsPmgColumnsDescriptions = null;
            IList<ColumnDescription> plotDetailsSoilAnalysisColumnsDescriptions = null;

            foreach (Guid currentPlotId in idPlots)
            {
                // Map object id per plot; a null or empty id leaves the three geometry columns
                // empty.
                Guid currentMapObjectId = IEDalService.GetMapObjectId(currentPlotId).Value;
                DataContainer fieldContainer = null;
                MemoryStream memoryStream = new();
                BusinessResult result1 = new();

                // One soil-analysis reader per plot; its violations go straight into
                // businessResult.
                IDataReader plotSoilAnalysisReader = DataAccessDalService.LoadPlotSoilAnalysis(new PlotSoilAnalysisPrintingFilter { PlotIds = [currentPlotId] }, string.Empty, null, businessResult);
                using (plotSoilAnalysisReader)
                {
                    using (IDataReader rtsLanguageResponseSoilAnalysis = DataContainerHelper.ColumnDescriptionDataContainer(plotDetailsSoilAnalysisColumnsDescriptions, plotSoilAnalysisReader, out plotDetailsSoilAnalysisColumnsDescriptions))
                    {
                        // Only the first soil-analysis row is used for the plot.
                        rtsLanguageResponseSoilAnalysis.Read();
                        // Soil-analysis columns come first in the layout and are copied at
                        // position 0.
                        CopyColumn(isFirstLoaded, plotDetailsSoilAnalysisColumnsDescriptions, ref columnsDescriptions);

                        PlotPrintingFilter filter = new PlotPrintingFilter { PlotIds = [currentPlotId], HarvestYearId = harvestYear };

                        // needPmg adds the first-action PMG columns right after the soil columns.
                        // Because it is one argument for the whole call, every plot gets the same
                        // layout; when it is false those columns are absent and countColumn
                        // shrinks accordingly.
                        if (needPmg)
                        {
                            using (var reader = DataAccessDalService.LoadPlotFirstActionWithPmg(filter, null, result1))
                            {
                                using (IDataReader rtsLanguageResponse = DataContainerHelper.ColumnDescriptionDataContainer(plotDetailsPmgColumnsDescriptions, reader, out plotDetailsPmgColumnsDescriptions))
                                {
                                    rtsLanguageResponse.Read();
                                    CopyColumn(isFirstLoaded, plotDetailsPmgColumnsDescriptions, ref columnsDescriptions);
                                    // The first call appends the 25 extra descriptions and records
                                    // countColumn; later calls only create the container and open
                                    // its row.
                                    fieldContainer = InitFieldContainer(columnsDescriptions, memoryStream, ref isFirstLoaded, ref countColumn);
                                    // information recolver
                                    DataContainerHelper.CopyColumnToCount(fieldContainer, rtsLanguageResponseSoilAnalysis.FieldCount, rtsLanguageResponseSoilAnalysis, 0);
                                    // PMG columns are copied right after the soil columns, at the
                                    // soil reader's FieldCount.
                                    DataContainerHelper.CopyColumnToCount(fieldContainer, rtsLanguageResponse.FieldCount, rtsLanguageResponse, rtsLanguageResponseSoilAnalysis.FieldCount);
                                }
                            }
                        }
                        else
                        {
                            // Without PMG the appended columns start straight after the soil
                            // columns.
                            fieldContainer = InitFieldContainer(columnsDescriptions, memoryStream, ref isFirstLoaded, ref countColumn);
                            // information recolver
                            DataContainerHelper.CopyColumnToCount(fieldContainer, rtsLanguageResponseSoilAnalysis.FieldCount, rtsLanguageResponseSoilAnalysis, 0);
                        }
                    }
                }

                // Only plots with a map object get geometry values.
                if (!GuidHelper.IsNullOrEmpty(currentMapObjectId))
                {
                    List<Guid> idsMapObject = [currentMapObjectId];
                    var ok = DataAccessDalService.LoadMapObjects(idsMapObject);
                    if (!ok.HasViolations())
                    {
                        // Offsets 0 to 2 from countColumn take SRID, WKB and area of the first map
                        // object returned.
                        fieldContainer[countColumn] = ok.Value[0].SrsId;
                        fieldContainer[countColumn + 1] = ok.Value[0].Wkb;
                        fieldContainer[countColumn + 2] = ok.Value[0].Area;
                    }
                }


                // Economic columns +4 to +21 are filled only when right code "143" is not of type
                // none and needEcoDatas is true; otherwise they stay empty.
                if (!FunctionManagerServerHelper.IsRightTypeNone(fm, "143") && needEcoDatas)
                {
                    InitFieldsEconomicData(fieldContainer, currentPlotId, countColumn, out result1);
                }
                // result1, as last set for this plot, is merged into br, which later flows into
                // businessResult.
                br.Merge(result1);

                // MONNAIE (+22) takes the currency symbol of the solution's managed country, read
                // through fm.
                fieldContainer[countColumn + 22] = FunctionManagerServerHelper.GetSolutionManagedCountryCurrencySymbol(fm, br);
                businessResult.Merge(br);

                // PREF_UNIT (+23) takes the symbol passed in by the caller, the same for every
                // plot.
                fieldContainer[countColumn + 23] = symbol;

                // Only PARC_CAHIERS_DES_CHARGES_NOMS is requested from the calculated properties,
                // and it lands at +3.
                var filterPlotCalculated = new PlotCalculatedPropertiesPrintingFilter()
                {
                    PlotId = currentPlotId,
                    UsedFields = ["PARC_CAHIERS_DES_CHARGES_NOMS"]
                };

                using (IDataReader reader = DataAccessDalService.LoadPlotCalculatedProperties(filterPlotCalculated, null, businessResult))
                {
                    reader.Read();
                    fieldContainer[countColumn + 3] = DataReaderHelper.GetStringValue(reader, "PARC_CAHIERS_DES_CHARGES_NOMS");

                    IDataReader plotCharacteristicDataReader = DataAccessDalService.LoadCharacteristicsFromBusinessId(Concept.Plot, currentPlotId, null, businessResult);
                    using (plotCharacteristicDataReader)
                    {
                        // The characteristic reader is stored in the Object column, and Post runs
                        // inside the using, before that reader is disposed; moving Post after the
                        // block would post a disposed reader.
                        fieldContainer["PLOT_CHARACTERISTIC_DATA"] = plotCharacteristicDataReader;

                        fieldContainer.Post();
                        memoryStream.Position = 0;
                        // Keyed by plot id; Dictionary.Add throws ArgumentException if idPlots
                        // holds the same id twice.
                        result.Add(currentPlotId, memoryStream);
                    }
                }
            }
            businessResult.Value = result;
            return businessResult;
        }

        /// <summary>
        /// Fills the 18 economic columns from countColumn+4 to countColumn+21 with the first row of
        /// the plot's support economic data. The supply cost and harvest price kinds come from the
        /// domain's economic user settings, and violations come back through the out parameter.
        /// </summary>
        private static void InitFieldsEconomicData(DataContainer fieldContainer, Guid plotId, int countColumn, out BusinessResult businessResult)
        {
            var filterEco = new SupportEconomicDataFilter();
            // Settings for a fixed id at domain level. spsPlot is dereferenced on the next line,
            // so this load must yield EconomicMarginPrintingSettings rather than null.
            var spsPlot = new EconomicMarginPrintingSettingsDalService().LoadSettings(PVContextLevel.Domain, new Guid("138268B7-E803-4793-BB47-1607036A4B0E"), null, out businessResult) as EconomicMarginPrintingSettings;
            spsPlot.EconomicUserSettings = (EconomicUserSettings)new EconomicUserSettingsDalService().LoadSettings(PVContextLevel.Domain, out BusinessResult br);
            // Violations from both settings loads end up in the out result.
            businessResult.Merge(br);

            // The plot is mapped to its support id, and only that support is queried.
            filterEco.SupportIds = [IEDalService.GetSupportId(plotId, null).Value];
            filterEco.SupplyCostKindId = spsPlot.EconomicUserSettings.SupplyCostKindId;
            filterEco.HarvestPriceKindId = spsPlot.EconomicUserSettings.HarvestPriceKindId;

            // A using declaration, so the reader is disposed when the method returns.
            using var supportEconomicDataReader = DataAccessDalService.LoadSupportEconomicData(filterEco, businessResult);
            // Only the first row is used; values are written by position from countColumn+4,
            // whatever their names.
            supportEconomicDataReader.Read();
            fieldContainer[countColumn + 4] = supportEconomicDataReader.GetNullableValue<decimal>("PRODUIT_RECOLTE");
            fieldContainer[countColumn + 5] = supportEconomicDataReader.GetNullableValue<decimal>("PRODUIT_ANNEXE");
            fieldContainer[countColumn + 6] = supportEconomicDataReader.GetNullableValue<decimal>("PRODUIT_BRUT");
            fieldContainer[countColumn + 7] = supportEconomicDataReader.GetNullableValue<decimal>("SEMENCES_PLANTS");
            fieldContainer[countColumn + 8] = supportEconomicDataReader.GetNullableValue<decimal>("FERTILISANTS");
            fieldContainer[countColumn + 9] = supportEconomicDataReader.GetNullableValue<decimal>("AUTRESAPPROS");
            fieldContainer[countColumn + 10] = supportEconomicDataReader.GetNullableValue<decimal>("PHYTOS");
            fieldContainer[countColumn + 11] = supportEconomicDataReader.GetNullableValue<decimal>("CHARGES_APPROS");
            fieldContainer[countColumn + 12] = supportEconomicDataReader.GetNullableValue<decimal>("CHARGES_ANNEXES");
            fieldContainer[countColumn + 13] = supportEconomicDataReader.GetNullableValue<decimal>("CHARGES_PROPO");
            fieldContainer[countColumn + 14] = supportEconomicDataReader.GetNullableValue<decimal>("MARGE_BRUTE");
            fieldContainer[countColumn + 15] = supportEconomicDataReader.GetNullableValue<decimal>("COUTOPERATION");
            fieldContainer[countColumn + 16] = supportEconomicDataReader.GetNullableValue<decimal>("COUTAPPROS");
            fieldContainer[countColumn + 17] = supportEconomicDataReader.GetNullableValue<decimal>("CHARGEMO");
            fieldContainer[countColumn + 18] = supportEconomicDataReader.GetNullableValue<decimal>("CHARGEMATERIEL");
            fieldContainer[countColumn + 19] = supportEconomicDataReader.GetNullableValue<decimal>("CHARGETRAVAUX");
            fieldContainer[countColumn + 20] = supportEconomicDataReader.GetNullableValue<decimal>("CHARGEDIRECT");
            fieldContainer[countColumn + 21] = supportEconomicDataReader.GetNullableValue<decimal>("MARGEDIRECT");
        }

        /// <summary>
        /// Init Field Container for Load Method PlotDetails
        /// </summary>
        private static DataContainer InitFieldContainer(IList<ColumnDescription> columnsDescriptions, MemoryStream ms, ref bool isFirstLoaded, ref int countColumn)
        {
            // countColumn is captured before the extra descriptions are added, so it is the index
            // of GEOMETRIE_SRSID. Example: 12 soil columns and 8 PMG columns give countColumn 20,
            // so MONNAIE lands at 42 and PREF_UNIT at 43.
            if (isFirstLoaded)
            {
                countColumn = columnsDescriptions.Count;
                AddFieldColumnsDescription(columnsDescriptions);
                isFirstLoaded = false;
            }
            // A new container per plot over the shared description list; Append opens the single
            // row that LoadPlotDetails posts later.
            DataContainer fieldContainer = new(ms, columnsDescriptions);
            fieldContainer.Append();

            return fieldContainer;
        }

        /// <summary>
        /// Add fieldColumns Description for LoadPlotDetails Method
        /// </summary>
        /// <param name="columnDescriptions">Columns Description</param>
        private static void AddFieldColumnsDescription(IList<ColumnDescription> columnDescriptions)
        {
            // The order of these 25 entries fixes the offsets used in LoadPlotDetails and
            // InitFieldsEconomicData: +0 to +2 geometry, +3 specification names, +4 to +21
            // economic values, +22 MONNAIE, +23 PREF_UNIT, +24 the characteristic data, written by
            // name.
            columnDescriptions.Add(new ColumnDescription("GEOMETRIE_SRSID", ColumnType.String));
            columnDescriptions.Add(new ColumnDescription("GEOMETRIE_WKB", ColumnType.ByteArray));
            columnDescriptions.Add(new ColumnDescription("GEOMETRIE_SURFACE", ColumnType.Double));
            columnDescriptions.Add(new ColumnDescription("PARC_CAHIERS_DES_CHARGES_NOMS", ColumnType.String));
            columnDescriptions.Add(new ColumnDescription("PRODUIT_RECOLTE", ColumnType.Decimal));
            columnDescriptions.Add(new ColumnDescription("PRODUIT_ANNEXE", ColumnType.Decimal));
            columnDescriptions.Add(new ColumnDescription("PRODUIT_BRUT", ColumnType.Decimal));
            columnDescriptions.Add(new ColumnDescription("SEMENCES_PLANTS", ColumnType.Decimal));
            columnDescriptions.Add(new ColumnDescription("FERTILISANTS", ColumnType.Decimal));
            columnDescriptions.Add(new ColumnDescription("AUTRESAPPROS", ColumnType.Decimal));
            columnDescriptions.Add(new ColumnDescription("PHYTOS", ColumnType.Decimal));
            columnDescriptions.Add(new ColumnDescription("CHARGES_APPROS", ColumnType.Decimal));
            columnDescriptions.Add(new ColumnDescription("CHARGES_ANNEXES", ColumnType.Decimal));
            columnDescriptions.Add(new ColumnDescription("CHARGES_PROPO", ColumnType.Decimal));
            columnDescriptions.Add(new ColumnDescription("MARGE_BRUTE", ColumnType.Decimal));
            columnDescriptions.Add(new ColumnDescription("COUTOPERATION", ColumnType.Decimal));
            columnDescriptions.Add(new ColumnDescription("COUTAPPROS", ColumnType.Decimal));
            columnDescriptions.Add(new ColumnDescription("CHARGEMO", ColumnType.Decimal));
            columnDescriptions.Add(new ColumnDescription("CHARGESMATERIEL", ColumnType.Decimal));
            columnDescriptions.Add(new ColumnDescription("CHARGETRAVAUX", ColumnType.Decimal));
            columnDescriptions.Add(new ColumnDescription("CHARGESDIRECTES", ColumnType.Decimal));
            columnDescriptions.Add(new ColumnDescription("MARGEDIRECTE", ColumnType.Decimal));
            columnDescriptions.Add(new ColumnDescription("MONNAIE", ColumnType.String));
            columnDescriptions.Add(new ColumnDescription("PREF_UNIT", ColumnType.String));
            columnDescriptions.Add(new ColumnDescription("PLOT_CHARACTERISTIC_DATA", ColumnType.Object));
        }

        /// <summary>
        /// Copy the specified columns Description if IsFirstLoaded is true
        /// </summary>
        /// <param name="isFirstLoaded">if it's the first Loaded value</param>
        /// <param name="columnsDescriptionsSource">columnsDescriptions that will be copied</param>
        /// <param name="columnsDescriptionsDest">columnsDescriptions that will receive the copy</param> 
        private static void CopyColumn(bool isFirstLoaded, IList<ColumnDescription> columnsDescriptionsSource, ref IList<ColumnDescription> columnsDescriptionsDest)
        {
            // Does nothing after the first pass, so repeated calls never grow the shared layout.
            if (!isFirstLoaded)
                return;

            // Appends in source order without checking names; the duplicate filtering in
            // LoadFertiPlot applies only to the main fertiPlot reader.
            foreach (var columnDescription in columnsDescriptionsSource)
            {
                columnsDescriptionsDest.Add(columnDescription);
            }
        }


        /// <summary>
        /// Add FertiPlotCalculate
        /// </summary>
        /// <param name="fieldContainer">Not null</param>
        /// <param name="fertiPlotId">fertiPlotId</param>
        /// <param name="countColumn">Numbers of column already use</param>
        /// <returns>data container with the calculate field add</returns>
        private static DataContainer FertiPlotCalculate(DataContainer fieldContainer, Guid fertiPlotId, int countColumn)
        {
            IDataReader reader;
            // Names of the calculated properties requested for the fertiPlot.
            List<string> UsedFields = ["OAD_RATTACHEMENT_VARIETE", "PARC_FUM_FREQ_APPORTS_ORGA_NF", "PARC_FUM_BIOMASSE_CIPAN"
                                                                        , "PARC_FUM_CIPAN_REGULIER", "PARC_FUM_BIOMASSE_CIPAN_N_MOINS_1", "PARC_FUM_TYPE_RETOURNEMENT_PRAIRIE_N_MOINS_1"
                                                                        , "PARC_FUM_EXPLOITATION_PRAIRIE_N_MOINS_1", "PARC_FUM_AGE_RETOURNEMENT_PRAIRIE_N_MOINS_1", "PARC_FUM_MOY_RESIDUS"
                                                                        , "DOSE_AVT_HIVER", "PARC_FUM_FREQ_APPORTS_ORGA_GBRET", "PARC_FUM_AGE_RETOURNEMENT_PRAIRIE_N_MOINS_1_GBRET"
                                                                        , "PARC_FUM_EXPLOITATION_PRAIRIE_N_MOINS_1_GBRET"];
            // The id received here is the one LoadFertiPlot used as FertiPlotId; the harvest year
            // is left as Guid.Empty.
            var calculateFilter = new FertiPlotCalculatedPropertiesPrintingFilter()
            {
                FertiPlotId = fertiPlotId,
                UsedFields = UsedFields,
                HarvestYearId = Guid.Empty
            };
            BusinessResult result = new();
            reader = new DataAccessDalService().LoadFertiPlotCalculatedProperties(calculateFilter, null, result);
            // Only when a row exists are the 16 columns set, from countColumn onward in the same
            // order LoadFertiPlot appended them. Each read passes a default: an empty string, -1
            // for OAD_RATTACHEMENT_VARIETE, or 0m for DOSE_AVT_HIVER.
            if (reader.Read())
            {
                fieldContainer[countColumn] = DataReaderHelper.GetValue<String>(reader, "PARC_FUM_FREQ_APPORTS_ORGA_NF", string.Empty);
                fieldContainer[countColumn + 1] = DataReaderHelper.GetValue<Int32>(reader, "OAD_RATTACHEMENT_VARIETE", -1);
                fieldContainer[countColumn + 2] = DataReaderHelper.GetValue<String>(reader, "PARC_FUM_MOY_RESIDUS", string.Empty);
                fieldContainer[countColumn + 3] = DataReaderHelper.GetValue<String>(reader, "PARC_FUM_BIOMASSE_CIPAN", string.Empty);
                fieldContainer[countColumn + 4] = DataReaderHelper.GetValue<String>(reader, "PARC_FUM_CIPAN_REGULIER", string.Empty);
                fieldContainer[countColumn + 5] = DataReaderHelper.GetValue<String>(reader, "PARC_FUM_BIOMASSE_CIPAN_N_MOINS_1", string.Empty);
                fieldContainer[countColumn + 6] = DataReaderHelper.GetValue<String>(reader, "PARC_FUM_TYPE_RETOURNEMENT_PRAIRIE_N_MOINS_1", string.Empty);
                fieldContainer[countColumn + 7] = DataReaderHelper.GetValue<String>(reader, "PARC_FUM_EXPLOITATION_PRAIRIE_N_MOINS_1", string.Empty);
                fieldContainer[countColumn + 8] = DataReaderHelper.GetValue<String>(reader, "PARC_FUM_AGE_RETOURNEMENT_PRAIRIE_N_MOINS_1", string.Empty);
                fieldContainer[countColumn + 9] = DataReaderHelper.GetValue<Decimal?>(reader, "DOSE_AVT_HIVER", 0m);

                fieldContainer[countColumn + 10] = DataReaderHelper.GetValue<String>(reader, "PARC_FUM_FREQ_APPORTS_ORGA_GBRET", string.Empty);
                fieldContainer[countColumn + 11] = DataReaderHelper.GetValue<String>(reader, "PARC_FUM_AGE_RETOURNEMENT_PRAIRIE_N_MOINS_1_GBRET", string.Empty);
                fieldContainer[countColumn + 12] = DataReaderHelper.GetValue<String>(reader, "PARC_FUM_EXPLOITATION_PRAIRIE_N_MOINS_1_GBRET", string.Empty);

                fieldContainer[countColumn + 13] = DataReaderHelper.GetValue<String>(reader, "PARC_FUM_MOY_RESIDUS_NOM", string.Empty);
                fieldContainer[countColumn + 14] = DataReaderHelper.GetValue<String>(reader, "PARC_FUM_BIOMASSE_CIPAN_NOM", string.Empty);
                fieldContainer[countColumn + 15] = DataReaderHelper.GetValue<String>(reader, "PARC_FUM_CIPAN_REGULIER_NOM", string.Empty);
            }
            // The reader is closed and disposed before the same container is returned to the
            // caller.
            reader.Close();
            reader.Dispose();
            return fieldContainer;
        }

        #region Action

        /// <summary>
        /// Check if the export request is OAD authorized for this farm
        /// </summary>
        /// <param name="farmId">farm Ids</param>
        /// <param name="oADFertilizingId">OAD fertilizer Id</param>
        /// <param name="harvestYearId">selected harvest year infos</param>
        /// <returns>
        /// The business result containing bool.
        /// </returns>
        public BusinessResult<bool> HasValidateCommand(Guid farmId, Guid oADFertilizingId, Guid harvestYearId, bool isExportSummaryOAD)
        {
            // Pure delegation; isExportSummaryOAD selects which kind of validation the DAL checks.
            return IEDalService.HasValidateCommand(farmId, oADFertilizingId, harvestYearId, isExportSummaryOAD);
        }

        /// <summary>
        /// Loads a collection of ids of farms having validateCommand as true
        /// </summary>
        /// <param name="oADFertilizingId">OAD fertilizer Id</param>
        /// <param name="harvestYearId">harvest year id</param>
        /// <returns>
        /// The business result containing a collection of farm ids.
        /// </returns>
        public List<Guid> GetFarmIdsWithOad(Guid oADFertilizingId, Guid harvestYearId)
        {
            List<Guid> ids = new();
            BusinessResult businessResult;
            // Starts from every farm of the current user and keeps those whose validation check
            // returns true with isExportSummaryOAD set to false.
            List<Guid> farmIds = new LoadThirdService().LoadCurrentUserFarmIds(out businessResult);
            foreach (var farmId in farmIds)
            {
                // Called through the interface, with one DAL round trip per farm; only Value
                // decides, the per-farm violations are not collected.
                var bResult = ((IExportService)this).HasValidateCommand(farmId, oADFertilizingId, harvestYearId, false);
                if (bResult.Value)
                {
                    ids.Add(farmId);
                }
            }
            return ids;
        }

        /// <summary>
        /// Loads a collection of ids of farms having exportSummaryOAD as true
        /// </summary>
        /// <param name="oADFertilizingId">OAD fertilizer Id</param>
        /// <param name="harvestYearId">harvest year id</param>
        /// <returns>
        /// The business result containing a collection of farm ids.
        /// </returns>
        public List<Guid> GetFarmIdsForExportSummaryOAD(Guid oADFertilizingId, Guid harvestYearId)
        {
            List<Guid> ids = new();
            BusinessResult businessResult;
            // Same scan as GetFarmIdsWithOad but with isExportSummaryOAD set to true.
            List<Guid> farmIds = new LoadThirdService().LoadCurrentUserFarmIds(out businessResult);
            foreach (var farmId in farmIds)
            {
                var bResult = ((IExportService)this).HasValidateCommand(farmId, oADFertilizingId, harvestYearId, true);
                if (bResult.Value)
                {
                    ids.Add(farmId);
                }
            }
            return ids;
        }

        /// <summary>
        /// Loads collection of action Id and a flag isModified
        /// </summary>
        /// <param name="plotIds">Plot Ids</param>
        /// <param name="actionStatuses">selected status id</param>
        /// <param name="lastExportTimeStamp">last Export Time Stamp</param>
        /// <param name="hasSubscriptionCode">Subscription code</param>
        /// <param name="exportCueParameters">Map of input filter parameters for the Cahier d'utilisation export</param>
        /// <param name="actionCount">nb of actions (output)</param>
        /// <returns>
        /// The business result containing a dictionnary of plot id key and action id list.
        /// </returns>
        public BusinessResult<Dictionary<Guid, List<Guid>>> GetActionIds(List<Guid> plotIds, ActionStatuses actionStatuses, DateTime? lastExportTimeStamp, bool hasSubscriptionCode, ExportFilterDatas exportCueParameters, out int actionCount)
        {
            // Pure delegation; actionCount is produced by the DAL through the out parameter.
            return IEDalService.GetActionIds(plotIds, actionStatuses, lastExportTimeStamp, hasSubscriptionCode, exportCueParameters, out actionCount);
        }

        /// <summary>
        /// Loads Action Descriptions
        /// </summary>
        /// <param name="fieldActionIds">list of action Ids</param>
        /// <returns>
        /// The business result containing the data container.
        /// </returns>
        public BusinessResult<MemoryStream> LoadActionDescriptions(Dictionary<Guid, List<Guid>> fieldActionIds)
        {
            BusinessResult<MemoryStream> businessResult = new();
            // One filter object reused for every plot; plot id, action ids and AllExportFields are
            // set on each pass.
            PlotActionPrintingFilter actionFilter = new PlotActionPrintingFilter();
            // All plots write into a single stream and container, unlike the per-action loaders
            // below that return one stream per action.
            MemoryStream memoryStream = new MemoryStream();
            IDataReader plotActionDataReader = null;
            DataContainer fieldActionContainer = null;

            foreach (Guid plotId in fieldActionIds.Keys)
            {
                actionFilter.PlotId = plotId;
                actionFilter.ActionIds = fieldActionIds[plotId];
                actionFilter.AllExportFields = true;
                //Recueil des informations relatives aux actions
                plotActionDataReader = DataAccessDalService.LoadPlotAction(actionFilter, string.Empty, businessResult: businessResult);

                // The container is created only once, from the first plot's reader, so its layout
                // comes from that reader and later plots' rows are appended to it.
                if (fieldActionContainer is null)
                {
                    fieldActionContainer = DataContainer.CreateFrom(plotActionDataReader, memoryStream);
                }
                // Rows are appended and posted one by one, copying the reader's FieldCount columns
                // from position 0.
                while (plotActionDataReader.Read())
                {
                    fieldActionContainer.Append();
                    DataContainerHelper.CopyColumnToCount(fieldActionContainer, plotActionDataReader.FieldCount, plotActionDataReader, 0);
                    fieldActionContainer.Post();
                }
                // Each plot's reader is disposed before the next plot's query.
                plotActionDataReader.Dispose();
            }

            // With an empty dictionary no container is created and the caller receives an empty,
            // rewound stream.
            memoryStream.Position = 0;
            businessResult.Value = memoryStream;

            return businessResult;
        }

        /// <summary>
        /// Loads Action Thirds.
        /// </summary>
        /// <param name="fieldActionIds">list of action Ids</param>
        /// <param name="hasFarmLaborRight">true if user has right on plot.</param>
        /// <param name="hasExternalThirdRight">true if user has right on plot.</param>
        /// <returns>
        /// The business result containing the data container.
        /// </returns>
        public BusinessResult<List<Tuple<Guid, Guid, MemoryStream>>> LoadActionThirds(Dictionary<Guid, List<Guid>> fieldActionIds, bool hasFarmLaborRight, bool hasExternalThirdRight)
        {
            BusinessResult<List<Tuple<Guid, Guid, MemoryStream>>> businessResult = new();
            // Value is set up front, so an empty dictionary yields an empty list rather than null.
            businessResult.Value = new List<Tuple<Guid, Guid, MemoryStream>>();

            foreach (Guid plotId in fieldActionIds.Keys)
            {
                // Support id resolved once per plot; every action of the plot is then loaded
                // against that support.
                Guid supportId = IEDalService.GetSupportId(plotId, null).Value;
                List<Guid> currentPlotId = new List<Guid>();
                currentPlotId.Add(plotId);
                foreach (Guid actionId in fieldActionIds[plotId])
                {
                    // One stream per plot and action; the tuple keeps both ids beside the stream.
                    // The helper keeps its own business result local, so only the stream comes
                    // back.
                    MemoryStream containerIntervThird = CreateDataContainerIntervThird(supportId, actionId, hasFarmLaborRight, hasExternalThirdRight);
                    containerIntervThird.Position = 0;

                    businessResult.Value.Add(Tuple.Create(plotId, actionId, containerIntervThird));
                }
            }

            return businessResult;
        }

        /// <summary>
        /// Loads Action Harvests
        /// </summary>
        /// <param name="fieldActionIds">list of action Ids</param>
        /// <returns>
        /// The business result containing the data container.
        /// </returns>
        public BusinessResult<List<Tuple<Guid, Guid, MemoryStream>>> LoadActionHarvests(Dictionary<Guid, List<Guid>> fieldActionIds)
        {

            BusinessResult<List<Tuple<Guid, Guid, MemoryStream>>> businessResult = new();
            businessResult.Value = new List<Tuple<Guid, Guid, MemoryStream>>();

            foreach (Guid plotId in fieldActionIds.Keys)
            {
                // Same per-plot support lookup as LoadActionThirds.
                Guid supportId = IEDalService.GetSupportId(plotId, null).Value;
                List<Guid> currentPlotId = new List<Guid>();
                currentPlotId.Add(plotId);
                foreach (Guid actionId in fieldActionIds[plotId])
                {
                    // One harvest stream per plot and action, rewound before being stored.
                    MemoryStream containerIntervHarv = CreateDataContainerIntervHarvest(supportId, actionId);
                    containerIntervHarv.Position = 0;

                    businessResult.Value.Add(Tuple.Create(plotId, actionId, containerIntervHarv));
                }
            }

            return businessResult;
        }

        /// <summary>
        /// Loads Action Harvest Movement
        /// </summary>
        /// <param name="fieldActionIds">list of action Ids</param>
        public BusinessResult<List<ExportActionHarvestMovement>> LoadActionHarvestMovement(Dictionary<Guid, List<Guid>> fieldActionIds)
        {
            BusinessResult<List<ExportActionHarvestMovement>> businessResult = new();
            businessResult.Value = new List<ExportActionHarvestMovement>();

            foreach (Guid plotId in fieldActionIds.Keys)
            {
                Guid supportId = IEDalService.GetSupportId(plotId, null).Value;
                List<Guid> currentPlotId = new List<Guid>();
                currentPlotId.Add(plotId);

                foreach (Guid actionId in fieldActionIds[plotId])
                {
                    // Harvest ids for this action on the support; their violations are merged. An
                    // action with no harvest adds no entry.
                    var harvestBusinessResult = IEDalService.GetHarvestIds(actionId, supportId, null);
                    businessResult.Merge(harvestBusinessResult);
                    // Each harvest gets its own movement stream, so the output holds one entry per
                    // plot, action and harvest.
                    foreach (Guid harvestId in harvestBusinessResult.Value)
                    {
                        MemoryStream containerIntervHarvestMovement = CreateDataContainerIntervHarvestMovement(supportId, actionId, harvestId);
                        containerIntervHarvestMovement.Position = 0;

                        businessResult.Value.Add(
                            new ExportActionHarvestMovement
                            {
                                PlotId = plotId,
                                ActionId = actionId,
                                HarvestId = harvestId,
                                ActionHarvestMovementContainer = containerIntervHarvestMovement,
                            }
                        );
                    }
                }
            }
            return businessResult;
        }

        /// <summary>
        /// Recueil des informations à exporter relatives aux materiels associés à l'action
        /// </summary>
        /// <param name="fieldActionIds">list of action Ids</param> 
        /// <param name="needEcoDatas">To know if we load eco datas</param>
        /// <returns>
        /// The business result containing the data container.
        /// </returns>
        public BusinessResult<List<Tuple<Guid, Guid, MemoryStream>>> LoadActionEquipments(Dictionary<Guid, List<Guid>> fieldActionIds, bool needEcoDatas)
        {
            BusinessResult<List<Tuple<Guid, Guid, MemoryStream>>> businessResult = new();
            businessResult.Value = new List<Tuple<Guid, Guid, MemoryStream>>();

            foreach (Guid plotId in fieldActionIds.Keys)
            {
                Guid supportId = IEDalService.GetSupportId(plotId, null).Value;
                List<Guid> currentPlotId = new List<Guid>();
                currentPlotId.Add(plotId);
                foreach (Guid actionId in fieldActionIds[plotId])
                {
                    // needEcoDatas is passed down into the equipment filter of every action.
                    MemoryStream containerIntervEquipment = CreateDataContainerIntervEquipment(supportId, actionId, needEcoDatas);
                    containerIntervEquipment.Position = 0;

                    businessResult.Value.Add(Tuple.Create(plotId, actionId, containerIntervEquipment));
                }
            }

            return businessResult;
        }

        /// <summary>
        /// Recueil des informations à exporter relatives aux supplies associés à l'action
        /// </summary>
        /// <param name="fieldActionIds">list of action Ids</param>
        /// <param name="harvestYearId">Guid Selected harvest year id</param>
        /// <param name="countPartial">count of plots with a content non harmonized with PV treatment</param>
        /// <returns>
        /// The business result containing the data container.
        /// </returns>
        public BusinessResult<List<Tuple<Guid, Guid, MemoryStream>>> LoadActionSupplies(Dictionary<Guid, List<Guid>> fieldActionIds, Guid harvestYearId, out int countPartial)
        {
            BusinessResult<List<Tuple<Guid, Guid, MemoryStream>>> businessResult = new();
            businessResult.Value = new List<Tuple<Guid, Guid, MemoryStream>>();
            // Shared across all actions of the call: the first action defines the supply column
            // layout and later actions reuse it.
            IList<ColumnDescription> columnsDescriptionsIntervSupply = null;
            // The thread-static state is reset before the loop because HasNoRightSupply only ever
            // clears the flags and CreateDataContainerIntervSupply only ever increments the
            // counter.
            _countActionPartial = 0;
            _hasRightFertilizer = true;
            _hasRightPhyto = true;
            _hasRightSeed = true;
            _hasRightOther = true;

            foreach (Guid plotId in fieldActionIds.Keys)
            {
                // The plot id itself is used as the support id here, whereas the other action
                // loaders look up the support id first.
                Guid supportId = plotId;
                List<Guid> currentPlotId = new List<Guid>();
                currentPlotId.Add(plotId);
                foreach (Guid actionId in fieldActionIds[plotId])
                {
                    // The layout list is passed by ref so the first action can create it and later
                    // actions reuse it.
                    MemoryStream containerIntervSupply = CreateDataContainerIntervSupply(supportId, actionId, harvestYearId, ref columnsDescriptionsIntervSupply);
                    containerIntervSupply.Position = 0;

                    businessResult.Value.Add(Tuple.Create(plotId, actionId, containerIntervSupply));
                }
            }
            // _countActionPartial is reset at the start of this call, so countPartial counts
            // only this call.
            countPartial = _countActionPartial;
            //si pas les droit alors warning
            if (!_hasRightFertilizer)
            {
                // One warning per category whose right was missing at least once, carrying the
                // concept name, however many supply lines were withheld.
                businessResult.AddWarning(BusinessErrorKinds.Empty, Concept.Fertilizer.ToString());
            }
            if (!_hasRightPhyto)
            {
                businessResult.AddWarning(BusinessErrorKinds.Empty, Concept.Phytosanitary.ToString());
            }
            if (!_hasRightSeed)
            {
                businessResult.AddWarning(BusinessErrorKinds.Empty, Concept.Seed.ToString());
            }
            if (!_hasRightOther)
            {
                businessResult.AddWarning(BusinessErrorKinds.Empty, Concept.OtherSupply.ToString());
            }
            return businessResult;
        }

        /// <summary>
        /// Create Container with datas areas for an action
        /// </summary>
        /// <param name="supportId">Guid select support id</param>
        /// <param name="actionId">Guid action id</param>
        /// <returns>
        /// Data container with datas areas.
        /// </returns>
        private static MemoryStream CreateDataContainerIntervHarvest(Guid supportId, Guid actionId)
        {
            // The helper's business result stays local; only the rewound stream is returned.
            var result = new BusinessResult();
            var harvestFilter = new PlotActionSupportHarvestPrintingFilter
            {
                SupportId = supportId,
                ActionId = actionId,
                IsExport = true
            };
            MemoryStream memoryStream = new();
            using (var harvestReader = DataAccessDalService.LoadPlotActionSupportHarvest(harvestFilter, string.Empty, businessResult: result))
            {
                DataContainer.CreateFrom(harvestReader, memoryStream);
            }
            memoryStream.Position = 0;
            return memoryStream;
        }

        /// <summary>
        /// Create Container with datas areas for an action harvest Movement
        /// </summary>
        /// <param name="supportId">Guid select support id</param>
        /// <param name="actionId">Guid action id</param>
        /// <param name="harvestId">Guid harvest id</param>
        /// <returns>
        /// Data container with datas areas.
        /// </returns>
        private static MemoryStream CreateDataContainerIntervHarvestMovement(Guid supportId, Guid actionId, Guid harvestId)
        {
            var result = new BusinessResult();
            // Narrows the movement load to one support, action and harvest, with ByAction set to
            // false.
            var harvestFilter = new ActionSupportHarvestMovementPrintingFilter
            {
                ByAction = false,
                ActionId = actionId,
                SupportId = supportId,
                HarvestId = harvestId
            };
            MemoryStream memoryStream = new();
            using (var harvestReader = DataAccessDalService.LoadPlotActionSupportHarvestMovement(harvestFilter, string.Empty, businessResult: result))
            {
                DataContainer.CreateFrom(harvestReader, memoryStream);
            }
            memoryStream.Position = 0;
            return memoryStream;
        }


        /// <summary>
        /// Create Container with datas third for an action
        /// </summary>
        /// <param name="supportId">Guid select support id</param>
        /// <param name="actionId">Guid action id</param>
        /// <param name="hasFarmLaborRight">true if user has right on plot.</param>
        /// <param name="hasExternalThirdRight">true if user has right on plot.</param>
        /// <returns>
        /// Data container with datas external third.
        /// </returns>
        private static MemoryStream CreateDataContainerIntervThird(Guid supportId, Guid actionId, bool hasFarmLaborRight, bool hasExternalThirdRight)
        {
            var result = new BusinessResult();
            // The two right flags are placed on the filter so the DAL query receives them.
            var actionThirdFilter = new PlotActionSupportThirdFilter
            {
                SupportId = supportId,
                ActionId = actionId,
                IsExport = true,
                HasFarmLaborRight = hasFarmLaborRight,
                HasExternalThirdRight = hasExternalThirdRight
            };
            MemoryStream memoryStream = new();
            using (var actionThirdReader = new DataAccessDalService().LoadPlotActionSupportThird(actionThirdFilter, string.Empty, businessResult: result))
            {
                DataContainer.CreateFrom(actionThirdReader, memoryStream);
            }
            memoryStream.Position = 0;
            return memoryStream;
        }

        /// <summary>
        /// Create Container with datas equipment for an action
        /// </summary>
        /// <param name="supportId">Guid select support id</param>
        /// <param name="actionId">Guid action id</param>
        /// <param name="needEcoDatas">To know if we load computed datas</param>
        /// <returns>
        /// Data container with datas equipment.
        /// </returns>
        private static MemoryStream CreateDataContainerIntervEquipment(Guid supportId, Guid actionId, bool needEcoDatas)
        {
            var result = new BusinessResult();
            // NeedEcoDatas on the filter is set from the caller's choice.
            var actionEqpFilter = new PlotActionSupportEquipmentFilter
            {
                SupportId = supportId,
                ActionId = actionId,
                IsExport = true,
                NeedEcoDatas = needEcoDatas
            };
            MemoryStream memoryStream = new();
            using (var actionEqpReader = new DataAccessDalService().LoadPlotActionSupportEquipment(actionEqpFilter, string.Empty, businessResult: result))
            {
                DataContainer.CreateFrom(actionEqpReader, memoryStream);
            }
            memoryStream.Position = 0;
            return memoryStream;
        }

        /// <summary>
        /// Create Container with datas supply for an action
        /// </summary>
        /// <param name="plotId">Guid select plot id</param>
        /// <param name="actionId">Guid action id</param>
        /// <param name="harvestYearId">Guid Selected harvest year id</param>
        /// <param name="columnsDescriptionsIntervSupply">( Used to Put ColumnDescription if there is no information in the request)</param>
        /// <returns>
        /// Data container with supply datas.
        /// </returns>
        private static MemoryStream CreateDataContainerIntervSupply(Guid plotId, Guid actionId, Guid harvestYearId, ref IList<ColumnDescription> columnsDescriptionsIntervSupply)
        {
            // Created lazily by FillInfoSupply on the first row, so every row of this action
            // shares one container.
            DataContainer contenerIntervSupply = null;
            var successBR = new BusinessResult();
            MemoryStream containerIntervSupplyDataReader = new();
            IDataReader fieldActionSupportSupplyReader;
            // Supply lines are sorted by PINTERVAPPRO_CODECIBLE in descending order.
            const string CONST_ORDER_SUPPLY = " ORDER BY PINTERVAPPRO_CODECIBLE DESC";
            BusinessResult brFromGetUnitPreference;
            EconomicMarginPrintingSettings spsSupply = new();
            // Economic user settings are loaded for every action to get the supply cost kind
            // placed on the filter.
            spsSupply.EconomicUserSettings = (EconomicUserSettings)new EconomicUserSettingsDalService().LoadSettings(PVContextLevel.Domain, out brFromGetUnitPreference);
            successBR.Merge(other: brFromGetUnitPreference);

            var plotSupplyFilter = new PlotActionSupportSupplyPrintingFilter
            {
                SelectedPlotIds = [plotId],
                ActionId = actionId,
                HarvestYearId = harvestYearId,
                IsExport = true,
                SupplyCostKindId = spsSupply.EconomicUserSettings.SupplyCostKindId
            };
            var actionFilter = new ActionTotalSupplyFilter
            {
                ActionId = actionId,
                HarvestYearId = harvestYearId,
                AllExportFields = true
            };
            // The using disposes the reader returned by Load, even though the variable may be
            // reassigned to the translating wrapper below.
            using (fieldActionSupportSupplyReader = PlotActionSupportSupplyDalService.Load(plotSupplyFilter, CONST_ORDER_SUPPLY, businessResult: successBR))
            {
                bool needDescColumn = false;
                // Only the first action of a LoadActionSupplies call finds the layout null; it
                // translates the reader here and sets needDescColumn so FillInfoSupply appends the
                // supply columns once.
                if (columnsDescriptionsIntervSupply is null)
                {
                    fieldActionSupportSupplyReader = DataContainerHelper.ColumnDescriptionDataContainer(columnsDescriptionsIntervSupply, fieldActionSupportSupplyReader, out columnsDescriptionsIntervSupply);
                    needDescColumn = true;
                }

                int countNoSupplyExported = 0;
                bool foundData = false;
                while (fieldActionSupportSupplyReader.Read())
                {
                    // Read as an object so a DBNull supply can be passed to FillInfoSupply
                    // unchanged.
                    object supplyValue = fieldActionSupportSupplyReader.GetValue(fieldActionSupportSupplyReader.GetOrdinal("PINTERVAPPRO_IDAPPRO"));
                    // GetGuid expects PINTERVAPPRO_IDSUPPORT to be non-null on every supply line.
                    Guid supportId = fieldActionSupportSupplyReader.GetGuid(fieldActionSupportSupplyReader.GetOrdinal("PINTERVAPPRO_IDSUPPORT"));
                    foundData = true;
                    //envoi les précision
                    FillInfoSupply(supplyValue, supportId, actionId, harvestYearId, ref columnsDescriptionsIntervSupply, ref contenerIntervSupply, containerIntervSupplyDataReader, fieldActionSupportSupplyReader, ref needDescColumn, ref countNoSupplyExported);
                }
                // An action counts once as partial when at least one line was withheld for lack of
                // rights. Example: three lines with two withheld give countNoSupplyExported 2 and
                // add 1 to _countActionPartial.
                if (countNoSupplyExported > 0)
                {
                    _countActionPartial++;
                }

                // An action without any supply line still yields a stream holding one row, so
                // every action id gets a container.
                if (!foundData)
                {
                    // Add action supply columns to container
                    FillInfoSupply(DBNull.Value, Guid.Empty, actionId, harvestYearId, ref columnsDescriptionsIntervSupply, ref contenerIntervSupply, containerIntervSupplyDataReader, fieldActionSupportSupplyReader, ref needDescColumn, ref countNoSupplyExported);
                }
            }

            // The stream is rewound here, and the callers rewind it again before storing it.
            containerIntervSupplyDataReader.Position = 0;
            return containerIntervSupplyDataReader;
        }

        /// <summary>
        /// Fill Info Supply to export.
        /// </summary>
        /// <param name="supplyValue">supply Id</param>
        /// <param name="supportId">support Id</param>
        /// <param name="actionId">action Id</param>
        /// <param name="harvestYearId">harvest Year Id</param>
        /// <param name="columnsDescriptionsIntervSupply">columns Descriptions</param>
        /// <param name="intervSupplyContainer">result container for export</param>
        /// <param name="msIntervSupply">temporary stream (for performance)</param>
        /// <param name="fieldActionSupportSupplyReader">geds the action supply records</param>
        /// <param name="needDescColumn">True if the columnsDescriptionsIntervSupply  has already been filled</param>
        private static void FillInfoSupply(object supplyValue, Guid supportId, Guid actionId, Guid harvestYearId, ref IList<ColumnDescription> columnsDescriptionsIntervSupply, ref DataContainer intervSupplyContainer, MemoryStream msIntervSupply, IDataReader fieldActionSupportSupplyReader, ref bool needDescColumn, ref int countNoSupplyExported)
        {
            var supplyGuid = Guid.Empty;
            IDataReader supplyDataReader;
            var br = new BusinessResult();
            var themesIntervSupply = new DataAccessDalService();
            supplyDataReader = null;
            using (supplyDataReader)
            {
                bool hasNoRight = false;
                // Rights are checked only for real supply lines, using the category column of the
                // current action row.
                if (supplyValue != DBNull.Value)
                {
                    hasNoRight = HasNoRightSupply((SupplyCategories)fieldActionSupportSupplyReader.GetValue(fieldActionSupportSupplyReader.GetOrdinal("PINTERVAPPRO_IDCATEGORIEAPPRO")));
                    if (hasNoRight)
                    {
                        // Counts withheld lines for this action; the caller turns a non-zero count
                        // into one partial action.
                        countNoSupplyExported = countNoSupplyExported + 1;
                    }
                }
                var supplyFilter = new SupplyPrintingFilter
                {
                    SupplyIds = new List<Guid>(),
                    IsExport = true
                };
                // Supply details are loaded only for a real supply the user may see; otherwise
                // supplyDataReader stays null unless the layout still has to be built.
                if (!(supplyValue == DBNull.Value || hasNoRight))
                {
                    supplyGuid = (Guid)supplyValue;
                    supplyFilter.SupplyIds.Add(supplyGuid);
                    supplyFilter.HarvestYearId = harvestYearId;
                    supplyDataReader = themesIntervSupply.LoadSupply(supplyFilter, string.Empty, null, br);
                }
                if (needDescColumn)
                {
                    // When the layout needs the supply columns but no real supply was loaded, a
                    // supply query with Guid.Empty is run only to obtain its column descriptions.
                    if (supplyDataReader is null)
                    {
                        supplyFilter.SupplyIds.Add(supplyGuid);
                        supplyFilter.HarvestYearId = harvestYearId;
                        supplyDataReader = themesIntervSupply.LoadSupply(supplyFilter, string.Empty, null, br);
                    }
                    // Receives the existing action column list and returns the combined list
                    // through the out parameter. Supply values are later copied at the action
                    // reader's FieldCount, which relies on the supply columns following the action
                    // columns directly.
                    supplyDataReader = DataContainerHelper.ColumnDescriptionDataContainer(columnsDescriptionsIntervSupply, supplyDataReader, out columnsDescriptionsIntervSupply);
                    // Cleared through ref so later rows of the same action do not append the
                    // columns again.
                    needDescColumn = false;

                    // These five columns are the last in the layout, and
                    // FillSupplyReaderWithCalculatedFields addresses them as Count-5 to Count-1,
                    // so nothing may be appended after them.
                    columnsDescriptionsIntervSupply.Add(new ColumnDescription("PARC_APPRO_DENSITE", ColumnType.Decimal));
                    columnsDescriptionsIntervSupply.Add(new ColumnDescription("PARC_APPRO_LISTE_NUMEROS_LOT", ColumnType.String));
                    columnsDescriptionsIntervSupply.Add(new ColumnDescription("PARC_APPRO_LISTE_SUBSTANCES_ACTIVES_COMPOSITION", ColumnType.String));
                    columnsDescriptionsIntervSupply.Add(new ColumnDescription("PARC_APPRO_LISTE_SUBSTANCES_ACTIVES_CODES_SIEX", ColumnType.String));
                    columnsDescriptionsIntervSupply.Add(new ColumnDescription("PARC_APPRO_DAR", ColumnType.Int32));
                }
                //alimentation de la data container avec le nom des colonnes
                if (intervSupplyContainer is null)
                {
                    // The container is built on the first row only, which fixes the layout for the
                    // rest of the action's rows.
                    intervSupplyContainer = new DataContainer(msIntervSupply, columnsDescriptionsIntervSupply);
                }
                // Every call adds exactly one row, posted at the end of the method.
                intervSupplyContainer.Append();
                //si l'action n'est pas en terrain on ne recupere pas les informations
                if (!hasNoRight && !GuidHelper.IsNullOrEmpty(supportId))
                {
                    // Action columns are copied at position 0 only for a line the user may see
                    // that has a real support id.
                    DataContainerHelper.CopyColumnToCount(intervSupplyContainer, fieldActionSupportSupplyReader.FieldCount, fieldActionSupportSupplyReader, 0);
                }

                //si on recupere les infos du supply
                if (supplyDataReader != null)
                {
                    // Calculated fields go into the last five columns, which lie beyond the action
                    // and supply columns copied around them.
                    FillSupplyReaderWithCalculatedFields(supportId, actionId, harvestYearId, columnsDescriptionsIntervSupply, intervSupplyContainer, supplyGuid);
                    if (supplyDataReader.Read())
                    {
                        // Supply columns start right after the action reader's columns.
                        DataContainerHelper.CopyColumnToCount(intervSupplyContainer, supplyDataReader.FieldCount, supplyDataReader, fieldActionSupportSupplyReader.FieldCount);
                    }
                    supplyDataReader.Close();
                }
            }
            // Post commits the row whether or not any reader values were copied into it.
            intervSupplyContainer.Post();
        }

        /// <summary>
        /// Completes a supply data reader with calculated properties
        /// </summary>
        /// <param name="supportId">support Id</param>
        /// <param name="actionId">action Id</param>
        /// <param name="harvestYearId">harvest Year Id</param>
        /// <param name="columnsDescriptionsIntervSupply">columns Descriptions</param>
        /// <param name="intervSupplyContainer">result container for export</param>
        /// <param name="supplyId">current supply Id</param>
        private static void FillSupplyReaderWithCalculatedFields(Guid supportId, Guid actionId, Guid harvestYearId, IList<ColumnDescription> columnsDescriptionsIntervSupply, DataContainer intervSupplyContainer, Guid supplyId)
        {
            // Violations from the calculated queries stay local to this method.
            var successBR = new BusinessResult();
            var calculatedFilter = new PlotActionSupportSupplyCalculatedPropertiesPrintingFilter
            {
                ActionId = actionId,
                HarvestYearId = harvestYearId,
                SupplyId = supplyId,
                SupportId = supportId
            };

            DataView dv = null;
            try
            {
                decimal? conversionUnit = null;
                // Density is written to Count-5 only when the Density query returns exactly one
                // row; zero or several rows leave it empty.
                var dataTable = DataAccessDalService.LoadPlotActionSupportSupplyCalculatedProperties(calculatedFilter, null, PlotActionSupportSupplyCalculatedPlotInfoLevel.Density, successBR);
                // Set after the density query, so only the queries below get the ';' separator on
                // the filter.
                calculatedFilter.SeparatorField = ";";
                if (dataTable != null && dataTable.Rows.Count > 0)
                {
                    dv = new DataView(dataTable);
                    if (dv.Count == 1)
                    {
                        intervSupplyContainer[columnsDescriptionsIntervSupply.Count - 5] = ComputeDensity(ref conversionUnit, dv);
                    }
                }

                dataTable = DataAccessDalService.LoadPlotActionSupportSupplyCalculatedProperties(calculatedFilter, null, PlotActionSupportSupplyCalculatedPlotInfoLevel.LotNumberSeparatedBySemicolon, successBR);
                if (dataTable != null && dataTable.Rows.Count > 0)
                {
                    dv = new DataView(dataTable);
                    // The first cell of the first row is written to Count-4.
                    intervSupplyContainer[columnsDescriptionsIntervSupply.Count - 4] = dv[0][0];
                }
                dataTable = DataAccessDalService.LoadPlotActionSupportSupplyCalculatedProperties(calculatedFilter, null, PlotActionSupportSupplyCalculatedPlotInfoLevel.QuantitySepareparedBySemicolon, successBR);
                if (dataTable != null && dataTable.Rows.Count > 0)
                {
                    dv = new DataView(dataTable);
                    // The same pattern fills Count-3 from the QuantitySepareparedBySemicolon
                    // level.
                    intervSupplyContainer[columnsDescriptionsIntervSupply.Count - 3] = dv[0][0];
                }
                dataTable = DataAccessDalService.LoadPlotActionSupportSupplyCalculatedProperties(calculatedFilter, null, PlotActionSupportSupplyCalculatedPlotInfoLevel.UnitSepareparedBySemicolon, successBR);
                if (dataTable != null && dataTable.Rows.Count > 0)
                {
                    dv = new DataView(dataTable);
                    // And Count-2 from the UnitSepareparedBySemicolon level.
                    intervSupplyContainer[columnsDescriptionsIntervSupply.Count - 2] = dv[0][0];
                }
                try
                {
                    // DarValue is tried first and DarValueFromFamily only when that returns no
                    // rows; the first cell goes to the last column. A SqlException from either
                    // query leaves that column empty, and the method carries on.
                    dataTable = DataAccessDalService.LoadPlotActionSupportSupplyCalculatedProperties(calculatedFilter, null, PlotActionSupportSupplyCalculatedPlotInfoLevel.DarValue, successBR);
                    if (dataTable is null || dataTable.Rows.Count == 0)
                    {
                        dataTable = DataAccessDalService.LoadPlotActionSupportSupplyCalculatedProperties(calculatedFilter, null, PlotActionSupportSupplyCalculatedPlotInfoLevel.DarValueFromFamily, successBR);
                    }
                    if (dataTable != null && dataTable.Rows.Count > 0)
                    {
                        dv = new DataView(dataTable);
                        intervSupplyContainer[columnsDescriptionsIntervSupply.Count - 1] = dv[0][0];
                    }
                }
                catch (SqlException)
                {
                }
            }
            finally
            {
                // Disposes the DataView held in dv when the method ends, even if a query throws.
                if (dv is not null)
                {
                    dv.Dispose();
                }
            }
        }

        /// <summary>
        /// Computes a dose value only for the Seed category from the single calculated row; other
        /// categories give 0. A non-null ConversionUnit divides the result at the end, and a zero
        /// ConversionUnit makes that division throw DivideByZeroException.
        /// </summary>
        private static decimal ComputeDensity(ref decimal? conversionUnit, DataView dv)
        {
            const int CONST_CONVERT_KG_TO_ML_OR_G = 1000;
            decimal density = 0;
            decimal? numberOfBatch;
            // Values are read from the first row by enum ordinal. Each cast expects a non-null
            // value of that type, except NumberOfBatch and ConversionUnit, which are tested for
            // DBNull first.
            string name = (string)dv[0][(int)Data.PlotActionSupportSupplyCalculatedPropertyColumn.UnitName];
            decimal unitSize = (decimal)dv[0][(int)Data.PlotActionSupportSupplyCalculatedPropertyColumn.UnitSize];//taille
            if (dv[0][(int)Data.PlotActionSupportSupplyCalculatedPropertyColumn.NumberOfBatch] == DBNull.Value)
            {
                numberOfBatch = null;
            }
            else
            {
                numberOfBatch = (decimal)dv[0][(int)Data.PlotActionSupportSupplyCalculatedPropertyColumn.NumberOfBatch];//unite conditionnnement
            }

            decimal quantity = (decimal)dv[0][(int)Data.PlotActionSupportSupplyCalculatedPropertyColumn.QuantityInSaUnit];//quantite en unités PV
            decimal quantityByLot = (decimal)dv[0][(int)Data.PlotActionSupportSupplyCalculatedPropertyColumn.QuantityInProductUnitByLot];//quantité en unités produit par lot
            int SupplyCategoryId = (int)dv[0][(int)Data.PlotActionSupportSupplyCalculatedPropertyColumn.SupplyCategory];
            int BatchNumberOfUnit = (int)dv[0][(int)Data.PlotActionSupportSupplyCalculatedPropertyColumn.BatchNumberOfUnit];//nombre de lots
            if (dv[0][(int)Data.PlotActionSupportSupplyCalculatedPropertyColumn.ConversionUnit] != DBNull.Value)
            {
                conversionUnit = (decimal)dv[0][(int)Data.PlotActionSupportSupplyCalculatedPropertyColumn.ConversionUnit];//prise en compte du champ NULLABLE volume à pourcentage masse de densité umg de dosemax
            }
            // The Seed category is matched by converting the enum's string value to an int with
            // the invariant culture.
            if (SupplyCategoryId == Convert.ToInt32(EnumHelperPV.StringValueOf(SupplyCategories.Seed), CultureInfo.InvariantCulture))
            {
                // quantityOfUnit is fixed at 1, so dividing by it changes nothing, and
                // cubicContenance is zero only when unitSize is zero.
                decimal quantityOfUnit = 1;
                decimal cubicContenance = unitSize * CONST_CONVERT_KG_TO_ML_OR_G;
                // quantityByLot / unitSize / quantity. Example: quantityByLot 20, unitSize 5,
                // quantity 2 gives 20/5/2 = 2. A zero unitSize or quantity gives 0.
                decimal volumePondereHA = (unitSize != 0 && quantity != 0) ? quantityByLot / unitSize / (quantity / quantityOfUnit) : 0;// quantité de solution (l) utilisé sur l'intervention par hectare
                if (quantityOfUnit != 0 && cubicContenance != 0)
                {
                    // Volume units use cubicContenance and NumberOfBatch. Example: volumePondereHA
                    // 2, unitSize 5 (cubicContenance 5000) and NumberOfBatch 4 give 2 × 5000 / 4 =
                    // 2500, then × 1000 = 2,500,000.
                    if (name == EnumHelperPV.StringValueOf(UnitKinds.Volume))//name == "Volume" describe an unit of type volume
                    {
                        // A null or zero NumberOfBatch gives 0 instead of dividing.
                        if (numberOfBatch.HasValue && numberOfBatch != 0)
                        {
                            density = volumePondereHA / quantityOfUnit * cubicContenance / (decimal)numberOfBatch;
                            density = density * CONST_CONVERT_KG_TO_ML_OR_G;//pour Siex il faut dose max DOSE EN KG ou l /HA 
                        }
                        else
                        {
                            density = 0;
                        }
                    }
                    else
                    {
                        //Unit.Size est en g et il faut des kgs pour siex
                        if (BatchNumberOfUnit != 0)
                        {
                            // Other units multiply by BatchNumberOfUnit. Example: volumePondereHA
                            // 2 and BatchNumberOfUnit 3 give 6.
                            density = volumePondereHA / quantityOfUnit * BatchNumberOfUnit;
                        }
                        else
                        {
                            density = 0;
                        }
                    }
                }
                else
                {
                    density = 0;
                }
            }
            else
            {
                density = 0;
            }
            if (conversionUnit.HasValue)
            {
                // Example: 2,500,000 with ConversionUnit 10 becomes 250,000.
                density = density / (decimal)conversionUnit;
            }
            return density;
        }


        /// <summary>
        /// Check if current profil has right to categorySupply. if has no right returns true
        /// </summary>
        /// <param name="supplyCategory">category of action supply</param>
        /// <returns></returns>
        private static bool HasNoRightSupply(SupplyCategories supplyCategory)
        {
            // Rights are fetched on every call, so once per supply line that reaches this check.
            var success = new BusinessResult();
            var fm = ComputeRightDalService.GetFunctions(null, success);
            bool hasNoRight = false;
            // A category is refused only when none of consultation, creation or modification is
            // granted on any of its right codes; a single granted type on a single code is enough
            // to allow it.
            switch (supplyCategory)
            {
                case SupplyCategories.Fertilizer:
                    if (!FunctionManagerServerHelper.IsRightTypeConsultation(fm, "42") &&
                       !FunctionManagerServerHelper.IsRightTypeCreation(fm, "42") &&
                       !FunctionManagerServerHelper.IsRightTypeModification(fm, "42") &&
                       !FunctionManagerServerHelper.IsRightTypeConsultation(fm, "41") &&
                       !FunctionManagerServerHelper.IsRightTypeCreation(fm, "41") &&
                       !FunctionManagerServerHelper.IsRightTypeModification(fm, "41"))
                    {
                        hasNoRight = true;
                        // Besides the return value, the thread-static flag is cleared so
                        // LoadActionSupplies adds that category's warning.
                        _hasRightFertilizer = false;
                    }
                    break;
                case SupplyCategories.Phytosanitary:
                    if (!FunctionManagerServerHelper.IsRightTypeConsultation(fm, "44") &&
                       !FunctionManagerServerHelper.IsRightTypeCreation(fm, "44") &&
                       !FunctionManagerServerHelper.IsRightTypeModification(fm, "44"))
                    {
                        _hasRightPhyto = false;
                        hasNoRight = true;
                    }
                    break;
                case SupplyCategories.Seed:
                    if (!FunctionManagerServerHelper.IsRightTypeConsultation(fm, "43") &&
                       !FunctionManagerServerHelper.IsRightTypeCreation(fm, "43") &&
                       !FunctionManagerServerHelper.IsRightTypeModification(fm, "43") &&
                       !FunctionManagerServerHelper.IsRightTypeConsultation(fm, "45") &&
                       !FunctionManagerServerHelper.IsRightTypeCreation(fm, "45") &&
                       !FunctionManagerServerHelper.IsRightTypeModification(fm, "45"))
                    {
                        hasNoRight = true;
                        _hasRightSeed = false;
                    }
                    break;
                case SupplyCategories.OtherSupply:
                    if (!FunctionManagerServerHelper.IsRightTypeConsultation(fm, "111") &&
                       !FunctionManagerServerHelper.IsRightTypeCreation(fm, "111") &&
                       !FunctionManagerServerHelper.IsRightTypeModification(fm, "111") &&
                       !FunctionManagerServerHelper.IsRightTypeConsultation(fm, "112") &&
                       !FunctionManagerServerHelper.IsRightTypeCreation(fm, "112") &&
                       !FunctionManagerServerHelper.IsRightTypeModification(fm, "112"))
                    {
                        hasNoRight = true;
                        _hasRightOther = false;
                    }
                    break;
                // Equipment, and any category not listed, returns false and changes no flag.
                case SupplyCategories.Equipment:
                    //equipment n'est jamais appelé
                    break;
            }
            return hasNoRight;
        }
        #endregion
        #endregion

        #region Import service

        /// <summary>
        /// Saves the settings for an import.
        /// </summary>
        /// <param name="settings">Settings to save</param>
        /// <param name="idExport">Export id</param>
        /// <returns>
        /// The business result.
        /// </returns>
        public BusinessResult SaveSettings(IESettings settings, Guid idExport)
        {
            BusinessResult businessResult;
            BusinessResult result = new();
            // The current third is resolved first; if that fails, its result is returned and
            // nothing is saved.
            var id = PVContextService.GetCurrentThird(null, result);
            if (result.IsSuccess)
            {
                // Saved at domain level for this export, third and current domain, with no
                // explicit connection. The save's result replaces result.
                new IESettingsDalService().SaveSettings(PVContextLevel.Domain, idExport, id, ServiceContext.Current.DomainId, settings, connect: null, businessResult: out businessResult);
                result = businessResult;
            }

            return result;
        }

        #endregion

        #region Parcel service

        public BusinessResult<List<Guid>> GetPlotIds(List<Guid> farmIds, Guid harvestYearId, Guid oADFertilizingId)
        {
            // Pure delegation with the farm ids, harvest year and OAD fertilizing id.
            return IEDalService.GetPlotIds(farmIds, harvestYearId, oADFertilizingId);
        }

        public BusinessResult<List<Guid>> GetPlotIdAndUpdatePlotPACs(List<Guid> farmIds, Guid harvestYearId, Guid oADFertilizingId)
        {
            // PAC numbers are recalculated for each farm before the plot ids are read. result
            // collects those outcomes, and the method returns the GetPlotIds result.
            BusinessResult result = new();
            foreach (var farmId in farmIds)
            {
                result.Merge(new InputPlotService().CalculatePlotPACNumber(farmId, harvestYearId));
            }
            return IEDalService.GetPlotIds(farmIds, harvestYearId, oADFertilizingId);
        }

        #endregion
        /// <summary>
        /// Get a collection of farms ids
        /// </summary>
        /// <param name="plotIds">list of plots ids</param>
        /// <returns>
        /// The business result containing a collection of farm ids.
        /// </returns>
        public BusinessResult<List<Guid>> GetFarmIds(List<Guid> plotIds, out int farmCount)
        {
            // Pure delegation; farmCount is produced by the DAL.
            return IEDalService.GetFarmIds(plotIds, out farmCount);
        }

        /// <summary>
        /// Gets the harvest year information.
        /// </summary>
        /// <param name="yearId">Year of the harvest year.</param>
        /// <returns>Data result referencing the detail of the harvest year.</returns>
        public BusinessResult<HarvestYear> GetHarvestYear(int yearId)
        {
            // Looks up the harvest year by its integer year value.
            return HarvestYearDalService.GetHarvestYear(yearId);
        }

        /// <summary>
        /// Get a collection of plots ids for which the OAD export is allowed
        /// </summary>
        /// <param name="plotIds">list of plots ids</param>
        /// <returns>
        /// A business result containing a collection of plots ids.
        /// </returns>
        public BusinessResult<List<Guid>> GetPlotAuthorizedWithOAD(List<Guid> plotIds, Guid oADFertilizingId, Guid harvestYearId)
        {
            // Pure delegation; the DAL keeps the plots allowed for the given OAD and harvest year.
            return IEDalService.GetPlotAuthorizedWithOAD(plotIds, oADFertilizingId, harvestYearId);
        }

        /// <summary>
        /// Get a collection of farms
        /// </summary>
        /// <param name="farmIds">list of selected farms ids</param>
        /// <returns>
        /// The business result containing farms.
        /// </returns>
        public BusinessResult<List<Farm>> GetFarms(List<Guid> farmIds)
        {
            var br = new BusinessResult<List<Farm>>();
            // One filter reused for every farm, asking for all info levels at the Enhanced loading
            // level.
            FarmFilter filter = new();
            filter.FarmInfoLevels = FarmInfoLevels.All;
            filter.LoadingLevel = LoadingLevel.Enhanced;
            List<Farm> farms = new();
            foreach (var farmId in farmIds)
            {
                filter.FarmId = farmId;
                // br is shared by all loads, so once any farm reports a violation no further farms
                // are added, though the remaining loads still run.
                var loadedFarms = FarmDalService.LoadFarms(filter, br);
                if (!br.HasViolations())
                {
                    // Only the first farm of each load is kept, one per requested id.
                    farms.Add(((List<Farm>)loadedFarms)[0]);
                }
            }
            // Value is left unset when any load reported a violation, so the caller never gets a
            // partial list.
            if (!br.HasViolations())
            {
                br.Value = farms;
            }

            return br;
        }

        public BusinessResult<List<Guid>> GetFarmIdsSorted(List<Guid> selectedIds)
        {
            // Returns the given ids sorted by farm group name, as ordered by the DAL.
            return FarmDalService.GetFarmIdsSortedByFarmGroupName(selectedIds, null);
        }


        /// <summary>
        /// Load all not deleted thirds with current domain filter
        /// </summary>
        /// <param name="thirdIds">list of thirds ids</param>
        /// <param name="needCompanyId">if the thirdIds are from the same company</param>
        /// <returns></returns>
        public BusinessResult<ThirdCollection> GetThirds(List<Guid> thirdIds, bool needCompanyId)
        {
            BusinessResult<ThirdCollection> br;
            // Without needCompanyId the ids are loaded directly. With it, each id is first mapped
            // to its company id and the companies are loaded instead; ids whose lookup fails are
            // skipped, and thirds of the same company give repeated ids.
            if (!needCompanyId)
            {
                br = IEDalService.GetThirds(thirdIds);
            }
            else
            {
                List<Guid> companyIds = new();
                foreach (var thirdId in thirdIds)
                {
                    var companyIdBusinessResult = IEDalService.GetCompanyId(thirdId);
                    if (!companyIdBusinessResult.HasViolations())
                    {
                        companyIds.Add(companyIdBusinessResult.Value);
                    }
                }
                br = IEDalService.GetThirds(companyIds);
            }
            return br;
        }

        public BusinessResult<List<Guid>> GetCompanyLaborIds(out int companyLaborCount)
        {
            // Pure delegation; the count is produced through the out parameter.
            return IEDalService.GetCompanyLaborIds(out companyLaborCount);
        }

        public BusinessResult<Dictionary<Guid, bool>> GetFarmIdsWithOadPhytoValidate(OADPhytoKind oadPhyto, Guid harvestYearId)
        {
            // Returns, per farm id, the boolean flag produced by the DAL for that OAD phyto kind
            // and harvest year.
            return IEDalService.GetFarmIdsWithOADPhytoValidate(oadPhyto, harvestYearId);
        }

        /// <summary>
        /// Save the user report infomations
        /// </summary>
        /// <param name="farmsId">Guid list of farm ids</param>
        /// <param name="exportKind">The export kind</param>
        /// <param name="harvestYearId">The harvest year Id</param>
        /// <param name="exportHistoryId">The export history Id</param>
        /// <param name="connect">connexion data - if null value the get by the context</param>
        /// <returns></returns>
        public BusinessResult SaveUserInfoReport(List<Guid> farmsId, ExportKind exportKind, Guid harvestYearId, Guid exportHistoryId, Connect connect)
        {
            BusinessResult br = new();

            // The history header is written first; on failure the method returns before any farm
            // rows are added.
            br.Merge(other: _exportDalService.AddExportHitoryData(exportKind, harvestYearId, exportHistoryId, connect: connect));
            if (!br.IsSuccess)
                return br;

            // Save the other parameters only if there is not selection for a 3rd level object.
            if (farmsId.IsNotNullOrEmpty())
            {
                // Farm rows use the same history id and connection as the header.
                br.Merge(other: _exportDalService.AddExportHistoryFarmDatas(farmsId, exportHistoryId, connect: connect));
            }


            return br;
        }

        /// <summary>
        /// Delete the info report based on the user ID or on the farm ID
        /// </summary>
        /// <param name="farmsId">the farm IDs</param>
        /// <param name="usersIds">the user IDs</param>
        /// <param name="connect">connection data</param>
        public static BusinessResult DeleteInforeport(List<Guid> farmsId, List<Guid> usersIds = null, ConnectBase connect = null)
        {
            BusinessResult br = new();
            string sqlQuery;
            List<Guid> ids;

            // farmsId takes precedence: when it is non-null, usersIds is ignored even if the farm
            // list is empty, in which case nothing is deleted.
            if (farmsId is not null)
            {
                ids = farmsId;
            }
            else
            {
                ids = usersIds;
            }

            // Complete is called only when br is still successful after the command, so the
            // deletes are committed together.
            using (DataAccessSession<SqlDataExceptionHandler<List<Guid>>> session = new DataAccessSession<SqlDataExceptionHandler<List<Guid>>>(connect, br))
            {
                if (farmsId is not null)
                {
                    // Child tables are deleted before ExportHistory_Farm. The last statement
                    // removes only the histories of these farms left with no farm row.
                    sqlQuery = @"
                            DECLARE @ExportHistoryIds TABLE (Id UNIQUEIDENTIFIER)
                            INSERT INTO @ExportHistoryIds (Id)
                            SELECT DISTINCT ExportHistoryId FROM PV.ExportHistory_Farm WHERE FarmId IN (SELECT Id FROM @Ids)

                            DELETE PV.ExportHistory_SIEXTracking
                            FROM PV.ExportHistory_SIEXTracking EH_ST
	                            INNER JOIN PV.ExportHistory_Farm EH_F ON EH_F.ExportHistoryId = EH_ST.ExportHistoryId AND EH_F.DomainId = EH_ST.DomainId
                            WHERE EH_F.FarmId IN (SELECT Id FROM @Ids) 

                            DELETE PV.ExportHistory_TrackerState
                            FROM PV.ExportHistory_TrackerState EH_TS
                            	INNER JOIN PV.ExportHistory_Farm EH_F ON EH_F.ExportHistoryId = EH_TS.ExportHistoryId AND EH_F.DomainId = EH_TS.DomainId
                            WHERE EH_F.FarmId IN (SELECT Id FROM @Ids)

                            DELETE PV.ExportHistory_TrackerResult
                            FROM PV.ExportHistory_TrackerResult EH_TR
                            	INNER JOIN PV.ExportHistory_Farm EH_F ON EH_F.ExportHistoryId = EH_TR.ExportHistoryId AND EH_F.DomainId = EH_TR.DomainId
                            WHERE EH_F.FarmId IN (SELECT Id FROM @Ids) 
                            
                            DELETE PV.ExportHistory_Farm
                            FROM PV.ExportHistory_Farm EH_F
                                INNER JOIN PV.ExportHistory EH ON EH_F.ExportHistoryId = EH.Id AND EH_F.DomainId = EH.DomainId
                            WHERE FarmId IN (SELECT Id FROM @Ids)

                            DELETE PV.ExportHistory                            
                            FROM PV.ExportHistory EH
                                LEFT OUTER JOIN PV.ExportHistory_Farm EH_F ON EH_F.ExportHistoryId = EH.Id AND EH_F.DomainId = EH.DomainId
                            WHERE EH_F.ExportHistoryId IS NULL AND EH.Id IN (SELECT Id FROM @ExportHistoryIds) ";
                }
                else
                {
                    // By user: rows are matched on the ThirdId of the ExportHistory header; child
                    // tables are cleared first and the headers last, so no child row is left
                    // pointing at a deleted history.
                    sqlQuery = @"
                            DELETE PV.ExportHistory_SIEXTracking
                            FROM PV.ExportHistory_SIEXTracking EH_ST
                                INNER JOIN PV.ExportHistory EH ON EH_ST.ExportHistoryId = EH.Id AND EH_ST.DomainId = EH.DomainId
                            WHERE ThirdId IN (SELECT Id From @Ids)

                            DELETE PV.ExportHistory_TrackerState
                            FROM PV.ExportHistory_TrackerState EH_TS
                                INNER JOIN PV.ExportHistory EH ON EH_TS.ExportHistoryId = EH.Id AND EH_TS.DomainId = EH.DomainId
                            WHERE ThirdId IN (SELECT Id From @Ids)

                            DELETE PV.ExportHistory_TrackerResult
                            FROM PV.ExportHistory_TrackerResult EH_TR
                                INNER JOIN PV.ExportHistory EH ON EH_TR.ExportHistoryId = EH.Id AND EH_TR.DomainId = EH.DomainId
                            WHERE ThirdId IN (SELECT Id From @Ids)

                            DELETE PV.ExportHistory_Farm
                            FROM PV.ExportHistory_Farm EH_F
                                INNER JOIN PV.ExportHistory EH ON EH_F.ExportHistoryId = EH.Id AND EH_F.DomainId = EH.DomainId
                            WHERE ThirdId IN (SELECT Id From @Ids)

                            DELETE FROM PV.ExportHistory
                            WHERE ThirdId IN (SELECT Id FROM @Ids); ";
                }

                using (var command = session.CreateSqlCommand(sqlQuery))
                {
                    // The id list goes in as one table-valued parameter named @Ids, which both
                    // scripts read.
                    command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@Ids", ids));
                    command.ExecuteNonQuery();
                }

                if (br.IsSuccess)
                {
                    session.Complete();
                }
            }
            return br;
        }

        /// <summary>
        /// Save export params for export planification
        /// </summary>
        /// <param name="exportParameters">export params</param>
        /// <returns>BusinessResult</returns>
        public BusinessResult SaveExportPlanificationParameters(ExportParameters exportParameters)
        {
            // Saves with an empty IEFilter and no explicit connection.
            return IEDalService.SaveIEPlanificationParameters(exportParameters, new IEFilter(), null);
        }

        /// <summary>
        /// Load an export history entry
        /// </summary>
        /// <param name="exportHistoryId">Export history id</param>
        /// <param name="connect">connection data</param>
        /// <returns>BusinessResult</returns>
        public BusinessResult<Lanlavik.PV.Common.Export.ExportHistory> LoadExportHistory(Guid exportHistoryId, Connect connect)
        {
            var br = new BusinessResult<Lanlavik.PV.Common.Export.ExportHistory>();
            // The INNER JOIN means a history with no farm rows returns nothing; the result then
            // holds only the Id and an empty farm set.
            const string sqlQuery = @"
                    SELECT EH.Id, EH.Date, EH.ExportKindId, EH.HarvestYearId, EH.ThirdId, EH_F.FarmId
                    FROM PV.ExportHistory EH
                        INNER JOIN PV.ExportHistory_Farm EH_F ON EH_F.ExportHistoryId = EH.Id AND EH_F.DomainId = EH.DomainId
                    WHERE EH.DomainId = @DomainId AND EH.Id = @ExportHistoryId ";

            using (DataAccessSession<SqlDataExceptionHandler<object>> session = new DataAccessSession<SqlDataExceptionHandler<object>>(connect, br))
            {
                using (DataAccessCommand command = session.CreateSqlCommand(sqlQuery))
                {
                    command.Parameters.Clear();
                    // Scoped to the current domain and to the requested history id.
                    command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                    command.Parameters.Add(SqlQueryService.CreateGuidParameter("@ExportHistoryId", exportHistoryId));
                    using (DataAccessReaderResult dataReader = command.ExecuteReader())
                    {
                        Lanlavik.PV.Common.Export.ExportHistory exportHistory = new Lanlavik.PV.Common.Export.ExportHistory();
                        exportHistory.FarmIds = new HashSet<Guid>();
                        exportHistory.Id = exportHistoryId;
                        // Header fields come from the first row only; every row, the first
                        // included, adds one FarmId, and the HashSet drops repeats.
                        if (dataReader.Read())
                        {
                            exportHistory.Date = dataReader.GetValue<DateTime>("Date");
                            exportHistory.ExportKindId = (ExportKind)dataReader.GetValue<int>("ExportKindId");
                            exportHistory.HarvestYearId = dataReader.GetValue<Guid>("HarvestyearId");
                            exportHistory.ThirdId = dataReader.GetValue<Guid>("ThirdId");
                            exportHistory.FarmIds.Add(dataReader.GetValue<Guid>("FarmId"));
                            while (dataReader.Read())
                            {
                                exportHistory.FarmIds.Add(dataReader.GetValue<Guid>("FarmId"));
                            }
                        }
                        // Value is set even when no row matched, so callers check its fields, not
                        // null.
                        br.Value = exportHistory;
                    }
                }
                if (br.IsSuccess)
                {
                    session.Complete();
                }
            }

            return br;
        }

        /// <summary>
        /// Get the Max Size and the Max File Size from the database (and sets 0 if database empty)
        /// </summary>
        /// <returns>The Max Values from the database</returns>
        public BusinessResult<int> GetIEThreshold(Guid exportId, Concept conceptId)
        {
            BusinessResult<int> ok;
            ConfigurationType deplMode = DeploymentMode.ConfigType;
            // Tries with the fourth argument true first and retries with false only when the first
            // value is 0. Example: first call 0, second call 500, returns 500. The retry's result
            // replaces the first one entirely.
            ok = IEDalService.GetIEThresholds(exportId, conceptId, deplMode, true, null);
            if (ok.Value == 0)
                ok = IEDalService.GetIEThresholds(exportId, conceptId, deplMode, false, null);

            return ok;
        }

        /// <summary>
        /// Loads deleted elements
        /// </summary>
        /// <param name="idsToLoad">ids to load</param>
        /// <returns>deleted elements in the memory stream</returns>
        public BusinessResult<MemoryStream> LoadDeletedElements(IEnumerable<Guid> idsToLoad)
        {
            BusinessResult<MemoryStream> br = new BusinessResult<MemoryStream>();
            // The ids are copied into a HashSet, so duplicate ids are sent once.
            BusinessResult<IDataReader> daBR = IEUnsubscriptionElementDalService.Load(new HashSet<Guid>(idsToLoad));
            br.Merge(daBR);
            // A stream is built only when the load succeeded and returned a reader; otherwise
            // Value stays null and the violations are already merged into br.
            if (daBR.IsSuccess && daBR.Value is not null)
            {
                using (IDataReader deletedElements = daBR.Value)
                {
                    MemoryStream stream = new MemoryStream();
                    DataContainer.CreateFrom(deletedElements, stream);
                    stream.Position = 0;
                    br.Value = stream;
                }
            }
            return br;
        }

        /// <summary>
        /// Gets the deleted elements to load given a search function
        /// </summary>
        /// <param name="concept">concept to search</param>
        /// <param name="lastExportTimestamp">the timestamp of the last export</param>
        /// <param name="subscriptionCode">the export's subscription code</param>
        /// <param name="farmIds">farm ids</param>
        /// <param name="harvestYearId">harvest year id</param>
        /// <returns>the ids of the deleted elements that fit in the search function</returns>
        public BusinessResult<HashSet<Guid>> GetDeletedElementsByConcept(Concept concept, DateTime? lastExportTimestamp, string subscriptionCode, List<Guid> farmIds, Guid harvestYearId)
        {
            // Pure delegation; the DAL filters deleted elements by concept, timestamp,
            // subscription code, farms and harvest year.
            return IEUnsubscriptionElementDalService.GetIdsbyConcept(concept, lastExportTimestamp, subscriptionCode, farmIds, harvestYearId);
        }

        /// <summary>
        /// Loads all the plot ids
        /// </summary>
        /// <param name="variableFilter">Task variable filters</param>
        /// <param name="customerKind">Customer kind</param>
        /// <returns>The possible plot ids</returns>
        public BusinessResult<ExportTaskEntityParameters> LoadPlotIdsFromExportParameters(List<TaskPVInstanceVariable> variableFilter, CustomerKind customerKind)
        {
            BusinessResult<ExportTaskEntityParameters> result = new();
            ExportTaskEntityParameters exportParameter = new();

            // Task variables come back as a map of variable name to its values.
            // VAR_HARVESTYEAR_NAME must be present with at least one value, since it is read
            // without a check.
            BusinessResult<Dictionary<string, List<string>>> businessResult = IEDalService.GetValuesFromVariable(variableFilter);
            result.Merge(businessResult);
            string harvestYearPropertyStr = businessResult.Value["VAR_HARVESTYEAR_NAME"].First();
            // Parsed with the invariant culture; a non-numeric value makes int.Parse throw
            // FormatException.
            HarvestYear harvestYear = ((IExportService)this).GetHarvestYear(int.Parse(harvestYearPropertyStr, CultureInfo.InvariantCulture)).Value;
            // Without a resolved harvest year or a VAR_FARM_SIRET entry, Value stays unset.
            if ((harvestYear is not null) && (businessResult.Value.ContainsKey("VAR_FARM_SIRET")))
            {
                string subscriptionCode = string.Empty;
                // The first subscription code value is used, or an empty string when the variable
                // is absent.
                if (businessResult.Value.TryGetValue("VAR_SPECIFICATION_SUBSCRIPTIONCODE", out List<string> propList))
                {
                    subscriptionCode = propList.FirstOrDefault();
                }
                else
                {
                    subscriptionCode = string.Empty;
                }

                if (businessResult.Value.ContainsKey("VAR_FARM_SIRET"))
                {
                    // Farms are found from the SIRET values, the customer kind and the
                    // subscription code.
                    List<Guid> farmIds = IEDalService.GetFarmIds(businessResult.Value["VAR_FARM_SIRET"], customerKind, subscriptionCode).Value;
                    // With no farm found, Value stays unset and no plots are loaded.
                    if (farmIds.Count > 0)
                    {
                        List<Guid> plotIds = IEDalService.GetPlotIds(farmIds, subscriptionCode, harvestYear.Id).Value;
                        int actionStatus = 0;
                        if (businessResult.Value.ContainsKey("VAR_ACTIONSTATUS_ID"))
                        {
                            // A missing or unparsable status leaves 0, because TryParse sets 0 on
                            // failure.
                            Int32.TryParse(businessResult.Value["VAR_ACTIONSTATUS_ID"].FirstOrDefault(), out actionStatus);
                        }
                        exportParameter.HarvestYearId = harvestYear.Id;
                        exportParameter.FarmIds = farmIds;
                        exportParameter.PlotIds = plotIds;
                        exportParameter.SubcriptionCode = subscriptionCode;
                        exportParameter.ActionStatuse = actionStatus;
                        DateTime lastExportTimestamp;
                        // DateTime.TryParse uses the current culture; an unparsable timestamp
                        // leaves LastExportTimestamp unset.
                        if (businessResult.Value.ContainsKey("VAR_IE_LASTEXPORTTIMESTAMP") && DateTime.TryParse(businessResult.Value["VAR_IE_LASTEXPORTTIMESTAMP"].FirstOrDefault(), out lastExportTimestamp))
                        {
                            exportParameter.LastExportTimestamp = lastExportTimestamp;
                        }
                        result.Value = exportParameter;
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Loads secondaryObjects
        /// </summary>
        /// <param name="secondaryObjectIds">list of secondaryObjectId</param>
        /// <returns>A dictionary of [GeometryType Names and Id, stream containing the associated SecondaryObjects]</returns>
        public BusinessResult<Dictionary<string, MemoryStream>> LoadSecondaryObjectsByGeometryType(List<Guid> secondaryObjectIds, Guid sheetId)
        {
            // Value is initialized first, so the early return and a query with no rows both give
            // an empty dictionary.
            BusinessResult<Dictionary<string, MemoryStream>> businessResult = new() { Value = new Dictionary<string, MemoryStream>() };
            // Cas null ou vide
            if (secondaryObjectIds.IsNullOrEmpty())
            {
                return businessResult;
            }

            // The ids are deduplicated through the HashSet, and the sheet's right link level
            // decides which tables the geometry-type query joins.
            SecondaryObjectFilter filter = new()
            {
                Ids = new HashSet<Guid>(secondaryObjectIds),
                SheetRightLinkLevel = SheetDalService.GetRightLinkLevel(null, businessResult, sheetId),
                SheetId = sheetId
            };

            // Load Geometry types dictionary (Unique id => geotype name)
            Dictionary<Guid, string> geoTypeIdsAndNames = LoadGeometryTypeIdsAndNames(filter, businessResult);

            // Opened here and disposed by the using block below.
            IDataReader secondaryObjectDataReader = DataAccessDalService.LoadSecondaryObjectsByGeometryType(filter, businessResult);
            // One column list object is shared by every container created below.
            var columnDescriptions = GetColumnsDescriptions();
            // Maps each geometry-type name to its stream and container, so every type gets its own
            // output stream.
            Dictionary<string, Tuple<MemoryStream, DataContainer>> datacontainerByAlias = [];

            using (secondaryObjectDataReader)
            {
                while (secondaryObjectDataReader.Read())
                {
                    // Get geotype(orig) from Id using dictionary
                    Guid geoTypeId = DataReaderHelper.GetGuidValue(secondaryObjectDataReader, "GEOMETRY_TYPE_ID");
                    // Linear lookup of the display name for the row's type id; an id missing from
                    // the map gives null.
                    string geoTypeName = geoTypeIdsAndNames.Where(item => item.Key == geoTypeId).Select(item => item.Value).FirstOrDefault();

                    // The first row of a type creates its stream and container; later rows of that
                    // type are appended to it.
                    if (!datacontainerByAlias.ContainsKey(geoTypeName))
                    {
                        // Create data container + memory stream
                        MemoryStream memoryStream = new();
                        DataContainer container = new(memoryStream, columnDescriptions);
                        FillDataContainer(secondaryObjectDataReader, container);
                        datacontainerByAlias.Add(geoTypeName, new Tuple<MemoryStream, DataContainer>(memoryStream, container));
                    }
                    else
                    {
                        // Fill data container whith data readers
                        DataContainer dataContainer = datacontainerByAlias
                                                        .Where(item => item.Key == geoTypeName)
                                                        .Select(item => item.Value.Item2)
                                                        .FirstOrDefault();
                        FillDataContainer(secondaryObjectDataReader, dataContainer);
                    }
                }
            }

            // Get containers stream and add to output dictionary
            foreach (var item in datacontainerByAlias)
            {
                // Each stream is rewound before being handed back under its type name.
                item.Value.Item1.Position = 0;
                businessResult.Value.Add(item.Key, item.Value.Item1);
            }

            return businessResult;
        }

        private static List<ColumnDescription> GetColumnsDescriptions()
        {
            // Six fixed columns, with the same names FillDataContainer writes.
            return new List<ColumnDescription>() {
                            new ColumnDescription("GEOMETRY_TYPE_OBJ_SECONDAIRE", ColumnType.Int32),
                            new ColumnDescription("WKB_OBJ_SECONDAIRE", ColumnType.ByteArray),
                            new ColumnDescription("NOM_OBJ_SECONDAIRE", ColumnType.String),
                            new ColumnDescription("COMMENT_OBJ_SECONDAIRE", ColumnType.String),
                            new ColumnDescription("NOM_GROUPE_EXPLOITATION", ColumnType.String),
                            new ColumnDescription("EXPLOIT_SIRET", ColumnType.String),
                         };
        }

        private static void FillDataContainer(IDataReader secondaryObjectDataReader, DataContainer dataContainer)
        {
            // One row per secondary object, each value read by column name and committed by Post.
            dataContainer.Append();
            dataContainer["GEOMETRY_TYPE_OBJ_SECONDAIRE"] = secondaryObjectDataReader.GetInt32FromDataReader("GEOMETRY_TYPE_OBJ_SECONDAIRE");
            dataContainer["WKB_OBJ_SECONDAIRE"] = secondaryObjectDataReader.GetSqlBytesFromDataReader("WKB_OBJ_SECONDAIRE");
            dataContainer["NOM_OBJ_SECONDAIRE"] = secondaryObjectDataReader.GetStringFromDataReader("NOM_OBJ_SECONDAIRE");
            dataContainer["COMMENT_OBJ_SECONDAIRE"] = secondaryObjectDataReader.GetStringFromDataReader("COMMENT_OBJ_SECONDAIRE");
            dataContainer["NOM_GROUPE_EXPLOITATION"] = secondaryObjectDataReader.GetStringFromDataReader("NOM_GROUPE_EXPLOITATION");
            dataContainer["EXPLOIT_SIRET"] = secondaryObjectDataReader.GetStringFromDataReader("EXPLOIT_SIRET");
            dataContainer.Post();
        }

        private static Dictionary<Guid, string> LoadGeometryTypeIdsAndNames(SecondaryObjectFilter filter, BusinessResult businessResult)
        {
            // Geometry-type id to display name, where names are made unique below.
            Dictionary<Guid, string> geoTypeIdsAndNames = [];
            // Per base name, the suffix number reached so far.
            Dictionary<string, int> geoTypeNameCount = [];
            using (DataAccessSession<SqlDataExceptionHandler<object>> session = new DataAccessSession<SqlDataExceptionHandler<object>>(null, businessResult))
            {
                // The query text depends on the right link level; an unsupported level yields an
                // empty query string.
                string query = GetGeometryTypeIdsAndNamesQuery(filter.SheetRightLinkLevel);
                using (DataAccessCommand command = session.CreateSqlCommand(query))
                {
                    command.Parameters.Clear();
                    command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                    // Ids, domain and sheet are bound as parameters rather than concatenated into
                    // the SQL.
                    command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@SecondaryObjectIds", new List<Guid>(filter.Ids)));
                    command.Parameters.Add(SqlQueryService.CreateGuidParameter("@SheetId", filter.SheetId));
                    using (DataAccessReaderResult reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            string currentName = SqlQueryService.GetStringFromDataReader(reader, "Name");
                            Guid currentId = SqlQueryService.GetGuidFromDataReader(reader, "Id");

                            // Add geotype Ids and names to dictionnary
                            if (!geoTypeIdsAndNames.ContainsKey(currentId))
                            {
                                geoTypeIdsAndNames.Add(currentId, currentName);
                            }
                            // Manage duplication of names
                            if (!geoTypeNameCount.Keys.Contains(currentName))
                            {
                                geoTypeNameCount.Add(currentName, 1);
                            }
                            // When a second id shares a name, both get numbered suffixes. Example:
                            // id1 and id2 both named Road; after id2, id1 becomes Road_1 and id2
                            // Road_2, and the count for Road is 2.
                            if (geoTypeIdsAndNames.ContainsValue(currentName) && geoTypeIdsAndNames.Count(item => item.Value == currentName) > 1)
                            {
                                if (geoTypeNameCount.Where(item => item.Key == currentName).Select(item => item.Value).FirstOrDefault() == 1)
                                {
                                    Guid guid = geoTypeIdsAndNames.Where(item => item.Value == currentName).Select(item => item.Key).First();
                                    geoTypeIdsAndNames[guid] = currentName + "_" + geoTypeNameCount[currentName].ToString();
                                }
                                geoTypeNameCount[currentName] += 1;
                                geoTypeIdsAndNames[currentId] = currentName + "_" + geoTypeNameCount[currentName].ToString();
                            }
                        }
                    }
                }
                // The session is completed only when the business result is still successful.
                if (businessResult.IsSuccess)
                {
                    session.Complete();
                }
            }

            return geoTypeIdsAndNames;
        }

        private static string GetGeometryTypeIdsAndNamesQuery(RightLinkLevel level)
        {
            // The name falls back to a resource string built from OBK.ResourceId when OBK.Name is
            // null.
            string query = "SELECT OBK.Id, (CASE\r\n                                            WHEN OBK.Name IS NULL\r\n                                            THEN " + SqlQueryService.GetResourceString("OBK.ResourceId") + " ELSE OBK.Name\r\n                                            END) AS Name ";
            string from = " FROM PV.ObjectBusinessKind OBK ";
            string joins = " INNER JOIN PV_System.ObjectKind OK ON OK.Id = OBK.ObjectKindId ";
            // The WHERE clause uses aliases SO and MO that only exist once a join branch below has
            // added them.
            string where = " WHERE SO.Id IN (SELECT Id FROM @SecondaryObjectIds)\r\n                            AND MO.SheetId = @SheetId ;";

            // ParcelRelation joins the map object and secondary object tables, DomainRelation
            // joins their domain counterparts under the same aliases, and any other level returns
            // an empty string.
            switch (level)
            {
                case RightLinkLevel.ParcelRelation:
                    joins += " INNER JOIN PV.MapObject MO ON MO.ObjectBusinessKindId = OBK.Id\r\n                               INNER JOIN PV.SecondaryObject SO ON SO.MapObjectId = MO.Id ";
                    break;
                case RightLinkLevel.DomainRelation:
                    joins += " INNER JOIN PV.MapObjectSecondaryDomain MO ON MO.ObjectBusinessKindId = OBK.Id\r\n                               INNER JOIN PV.SecondaryObjectDomain SO ON SO.MapObjectId = MO.Id ";
                    break;
                default:
                    return string.Empty;
            }

            return query + from + joins + where;
        }

        /// <summary>
        /// Gets the plot ids from the given filter
        /// </summary>
        /// <param name="customerKind">customer kind</param>
        /// <param name="plotIds">plot ids</param>
        /// <param name="lastExportTimeStamp">last export time stamp</param>
        /// <param name="hasSubscriptionCode">true if there is a subscription code</param>
        /// <returns>the plot ids</returns>
        public BusinessResult<List<Guid>> GetPlotIdsBasedOnLastExportTimeStamp(CustomerKind customerKind, IList<Guid> plotIds, DateTime? lastExportTimeStamp, bool hasSubscriptionCode)
        {
            // Pure delegation; the DAL filters the plot ids by customer kind, timestamp and
            // subscription code.
            return IEDalService.GetPlotIdsBasedOnLastExportTimeStamp(customerKind, plotIds, lastExportTimeStamp, hasSubscriptionCode);
        }


        #region Equipment export.

        /// <summary>
        /// Loads a collection of ids of the EquipmentMaintenance
        /// </summary>
        /// <param name="selectedIds">the selected farm ids</param>
        /// <param name="harvestYearId">The harvest year id</param>
        /// <returns>The business result containing the collection of EquipmentMaintenance ids.</returns>
        public BusinessResult<List<Guid>> GetEquipmentMaintenanceIds(List<Guid> selectedIds, Guid harvestYearId)
        {
            // Pure delegation with the selected farm ids and harvest year.
            return IEDalService.GetEquipmentMaintenanceIds(selectedIds, harvestYearId);
        }

        /// <summary>
        /// Loads equipment maintenance descriptions
        /// </summary>
        /// <param name="selectedIds">selected ids</param>
        /// <returns>The business result containing the data container.</returns>
        public BusinessResult<MemoryStream> LoadEquipmentMaintenanceDescriptions(HashSet<Guid> selectedIds)
        {
            BusinessResult<MemoryStream> businessResult = new BusinessResult<MemoryStream>();
            // A null or empty selection returns no stream and opens no connection.
            if (selectedIds.IsNotNullOrEmpty())
            {
                // A dedicated connection is opened, handed to the DAL, and disposed when the using
                // block ends.
                using (Connect connect = new Connect())
                {
                    connect.Open();

                    using (IDataReader reader = DataAccessDalService.LoadEquipmentMaintenanceDescription(new EquipmentMaintenanceFilter { Ids = selectedIds }, businessResult, connect))
                    {
                        MemoryStream stream = new();
                        DataContainer.CreateFrom(reader, stream);
                        stream.Position = 0;
                        businessResult.Value = stream;
                    }
                }
            }
            return businessResult;
        }

        /// <summary>
        /// Loads equipment maintenance farmLabors
        /// </summary>
        /// <param name="selectedIds">selected ids</param>
        /// <returns>A dictionary of [MaintenanceId, data container stream]</returns>
        public BusinessResult<Dictionary<Guid, MemoryStream>> LoadEquipmentMaintenanceFarmLabors(HashSet<Guid> selectedIds)
        {
            BusinessResult<Dictionary<Guid, MemoryStream>> businessResult = new();
            businessResult.Value = new Dictionary<Guid, MemoryStream>();

            using (Connect connect = new Connect())
            {
                connect.Open();

                // One connection and one session cover every maintenance id; the session is
                // completed only if businessResult is still successful after all loads.
                using (DataAccessSession<SqlDataExceptionHandler<object>> session = new DataAccessSession<SqlDataExceptionHandler<object>>(connect, businessResult))
                {
                    foreach (Guid maintenanceId in selectedIds)
                    {
                        // One filter per id, so each stream holds the rows of a single
                        // maintenance.
                        EquipmentMaintenanceFilter filter = new EquipmentMaintenanceFilter
                        {
                            Ids = new HashSet<Guid>()
                        };
                        filter.Ids.Add(maintenanceId);
                        MemoryStream stream = null;
                        using (IDataReader reader = DataAccessDalService.LoadEquipmentMaintenanceFarmLabor(filter, businessResult, connect))
                        {
                            stream = new MemoryStream();
                            DataContainer.CreateFrom(reader, stream);
                            stream.Position = 0;
                            // The HashSet input holds no duplicate ids, so Dictionary.Add never
                            // meets the same key twice.
                            businessResult.Value.Add(maintenanceId, stream);
                        }
                    }
                    if (businessResult.IsSuccess)
                    {
                        session.Complete();
                    }
                }
            }

            return businessResult;
        }

        /// <summary>
        /// Loads equipment maintenance supplies
        /// </summary>
        /// <param name="selectedIds">selected ids</param>
        /// <returns>A dictionary of [MaintenanceId, data container stream]</returns>
        public BusinessResult<Dictionary<Guid, MemoryStream>> LoadEquipmentMaintenanceSupplies(HashSet<Guid> selectedIds)
        {
            BusinessResult<Dictionary<Guid, MemoryStream>> businessResult = new();
            businessResult.Value = new Dictionary<Guid, MemoryStream>();

            using (Connect connect = new Connect())
            {
                connect.Open();

                using (DataAccessSession<SqlDataExceptionHandler<object>> session = new DataAccessSession<SqlDataExceptionHandler<object>>(connect, businessResult))
                {
                    foreach (Guid maintenanceId in selectedIds)
                    {
                        EquipmentMaintenanceFilter filter = new EquipmentMaintenanceFilter
                        {
                            Ids = new HashSet<Guid>()
                        };
                        filter.Ids.Add(maintenanceId);
                        MemoryStream stream = null;
                        // Unlike the farm-labor loader, null is passed as the connection here.
                        using (IDataReader reader = DataAccessDalService.LoadEquipmentMaintenanceSupply(filter, businessResult, null))
                        {
                            stream = new MemoryStream();
                            DataContainer.CreateFrom(reader, stream);
                            stream.Position = 0;
                            businessResult.Value.Add(maintenanceId, stream);
                        }
                    }
                    if (businessResult.IsSuccess)
                    {
                        session.Complete();
                    }
                }
            }

            return businessResult;
        }

        /// <summary>
        /// Loads equipment maintenance suppliers
        /// </summary>
        /// <param name="selectedIds">selected ids</param>
        /// <returns>A dictionary of [MaintenanceId, data container stream]</returns>
        public BusinessResult<Dictionary<Guid, MemoryStream>> LoadEquipmentMaintenanceSuppliers(HashSet<Guid> selectedIds)
        {
            BusinessResult<Dictionary<Guid, MemoryStream>> businessResult = new();
            businessResult.Value = new Dictionary<Guid, MemoryStream>();

            using (Connect connect = new Connect())
            {
                connect.Open();

                using (DataAccessSession<SqlDataExceptionHandler<object>> session = new DataAccessSession<SqlDataExceptionHandler<object>>(connect, businessResult))
                {
                    foreach (Guid maintenanceId in selectedIds)
                    {
                        EquipmentMaintenanceFilter filter = new EquipmentMaintenanceFilter
                        {
                            Ids = new HashSet<Guid>()
                        };
                        filter.Ids.Add(maintenanceId);
                        MemoryStream stream = null;
                        // Same per-id pattern as the supplies loader, again with a null
                        // connection.
                        using (IDataReader reader = DataAccessDalService.LoadEquipmentMaintenanceSupplier(filter, businessResult, null))
                        {
                            stream = new MemoryStream();
                            DataContainer.CreateFrom(reader, stream);
                            stream.Position = 0;
                            businessResult.Value.Add(maintenanceId, stream);
                        }
                    }
                    if (businessResult.IsSuccess)
                    {
                        session.Complete();
                    }
                }
            }

            return businessResult;
        }
        #endregion

        #region Siex tracking

        /// <summary>
        /// Adds a SIEX tracking entry to an export history
        /// </summary>
        /// <param name="exportHistoryId">export history id</param>
        /// <param name="trackerId">tracker id</param>
        /// <returns>BusinessResult</returns>
        public BusinessResult AddExportHistorySiexTrackingData(Guid exportHistoryId, string trackerId)
        {
            // A new SIEXIEService is built for this call instead of using _siexIEService.
            SIEXIEService siexIEService = new SIEXIEService();
            return siexIEService.AddExportHistroySiexTrackingData(exportHistoryId, trackerId);
        }

        /// <summary>
        /// Updates the SIEX tracking data of the farms of a user
        /// </summary>
        /// <param name="userId">user id</param>
        /// <returns>BusinessResult</returns>
        public BusinessResult UpdateExportHistorySiexTrackingData(Guid userId)
        {
            BusinessResult businessResult = new();
            // Farms linked to the user; the lookup's result is merged first.
            BusinessResult<List<Guid>> farmIdsResult = FarmDalService.GetFarmsByUserId(userId);
            businessResult.Merge(farmIdsResult);
            // When farms are found, the update's result is returned in place of the merged lookup
            // result.
            if (farmIdsResult.IsSuccessAndNotNull)
            {
                SIEXIEService siexIEService = new SIEXIEService();
                businessResult = siexIEService.UpdateSiexTrackingData(farmIdsResult.Value.ToList());
            }
            return businessResult;
        }

        /// <summary>
        /// Updates the SIEX deposit error datas
        /// </summary>
        /// <param name="errorDatas">error datas</param>
        /// <returns>BusinessResult</returns>
        public BusinessResult UpdateSiexDepositErrorDatas(string errorDatas)
        {
            // Goes through the injected or default SIEX service.
            return _siexIEService.UpdateSiexDepositErrorDatas(errorDatas);
        }

        /// <summary>
        /// Deletes the SIEX deposit error datas
        /// </summary>
        /// <returns>BusinessResult</returns>
        public BusinessResult DeleteSiexDepositErrorDatas()
        {
            return _siexIEService.DeleteSiexDepositErrorDatas();
        }

        #endregion

        /// <summary>
        /// Get Url for siex export CUE using a farmId
        /// </summary>
        /// <param name="farmId">farmId</param>
        /// <param name="webServiceKind">kind of the web service</param>
        /// <returns></returns>
        public BusinessResult<AutonomousCommunity> GetUrlFromFarmId(Guid farmId, SiexWebServiceKind webServiceKind)
        {
            // Returns the autonomous community entry for the farm and web service kind.
            return _siexIEService.GetUrlFromFarmId(farmId, webServiceKind);
        }

        #region Siex Iserre Epierre Environnemental Service
        /// <summary>
        /// SIEXExportCUE
        /// </summary>
        /// <returns>Message, media type, and stream content</returns>
        public StreamResponse SIEXExportCUE(SIEXExportCUEParameters sIEXExportCUEParameters)
        {
            // Br is created up front so every early return carries the violations merged so far.
            var result = new StreamResponse() { Br = new BusinessResult() };
            // Three lookups run in order, each ending the method on failure: the Notify URL, the
            // Deposit URL, then the farm's management units.
            var businessResultAutonomousCommunityUrl = _siexIEService.GetUrlFromFarmId(sIEXExportCUEParameters.FarmId, SiexWebServiceKind.Notify);
            result.Br.Merge(businessResultAutonomousCommunityUrl);

            if (!result.Br.IsSuccess)
            {
                return result;
            }

            var businessResultRecipientUrl = _siexIEService.GetUrlFromFarmId(sIEXExportCUEParameters.FarmId, SiexWebServiceKind.Deposit);
            result.Br.Merge(businessResultRecipientUrl);

            if (!result.Br.IsSuccess)
            {
                return result;
            }

            var businessResultBlockedByCountry = _siexRuleService.GetManagementUnits(new List<Guid> { sIEXExportCUEParameters.FarmId });
            result.Br.Merge(businessResultBlockedByCountry);

            if (!result.Br.IsSuccess)
            {
                return result;
            }

            // The whole Datas stream is read as UTF-8 text, and Datas is closed right after, so
            // the caller's stream cannot be read again.
            string msCue = Encoding.UTF8.GetString(StreamConverter.ConvertToBytes(sIEXExportCUEParameters.Datas));

            sIEXExportCUEParameters.Datas.Close();

            // Id, Name and Adress come from the Notify lookup, the second address from the Deposit
            // lookup, and the farm's entry from the management-unit dictionary; a farm missing
            // from it throws KeyNotFoundException. A new SIEXIEService is built for the send.
            var brSendCueFile = new SIEXIEService().ExportCUE(msCue, businessResultAutonomousCommunityUrl.Value.Id, businessResultAutonomousCommunityUrl.Value.Name, businessResultBlockedByCountry.Value[sIEXExportCUEParameters.FarmId], businessResultAutonomousCommunityUrl.Value.Adress, businessResultRecipientUrl.Value.Adress);

            // Stream is set only when the send succeeds with a non-null value; otherwise the
            // response carries no stream.
            if (brSendCueFile.IsSuccessAndNotNull)
            {
                // The reply string is returned as a rewound UTF-8 stream.
                var newStreamClient = new MemoryStream(Encoding.UTF8.GetBytes(brSendCueFile.Value));
                newStreamClient.Position = 0;
                result.Stream = newStreamClient;
            }
            return result;
        }

        #endregion

        #region MILEOS

        /// <summary>
        /// Loads Milieos results from plot Ids
        /// </summary>
        /// <param name="filter">Filter to know what we need to load</param>
        /// <returns>
        /// The business result containing Milieos data container.
        /// </returns>
        public BusinessResult<MemoryStream> LoadMileosResultsFromPlotIds(FilterBase filter)
        {
            BusinessResult<MemoryStream> businessResult = new();
            MemoryStream stream = new();
            // With a null filter, null Ids or an empty list, no query runs and an empty stream is
            // returned.
            if (filter is not null && filter.Ids is not null && filter.Ids.Count > 0)
            {
                using (IDataReader reader = DataAccessDalService.LoadMileosResultsFromPlotIds(filter, null, businessResult))
                {
                    // The container returned by CreateFrom is disposed right away; the method then
                    // rewinds and returns stream.
                    using (DataContainer.CreateFrom(reader, stream))
                    {

                    }
                }
            }
            stream.Position = 0;
            businessResult.Value = stream;

            return businessResult;
        }

        #endregion
        #endregion
        #region Properties
        /// <summary>
        /// These fields are static per thread. LoadActionSupplies resets them at its start, so a
        /// value set by one export does not carry into later exports.
        /// </summary>
        [ThreadStatic]
        private static int _countActionPartial = 0;
        /// <summary>
        /// HasNoRightSupply clears these flags, and LoadActionSupplies sets them back to true at
        /// its start. LoadActionSupplies reads them to decide which warnings to add.
        /// </summary>
        [ThreadStatic]
        private static bool _hasRightFertilizer = true;
        /// <summary>
        /// A ThreadStatic field initializer runs only on the thread that initializes the class; on
        /// other threads the field starts false, so the true value is only set once
        /// LoadActionSupplies resets it at its start.
        /// </summary>
        [ThreadStatic]
        private static bool _hasRightPhyto = true;
        /// <summary>
        /// Cleared by HasNoRightSupply when no right type is granted on either seed right code.
        /// </summary>
        [ThreadStatic]
        private static bool _hasRightSeed = true;
        /// <summary>
        /// Cleared by HasNoRightSupply when no right type is granted on either other-supply right
        /// code.
        /// </summary>
        [ThreadStatic]
        private static bool _hasRightOther = true;
        #endregion
    }
}
