/*
 * Drives a report engine that prints a list of documents, each made of ordered report templates,
 * and serves templates, map report descriptions and saved printing settings from the database.
 * GetDocumentData attaches this service's handlers to a DocumentRequest and its
 * DataSourceRequestBehavior, then calls RequestData with a time and size limit. During that call
 * the engine calls back NeedReport for each report, NeedUniqueFieldsData for single-value fields,
 * and NeedIterationData, DataTimeout and DataSizeOut, which are forwarded to the current per-kind
 * reporting request. A cursor of grouping, document and report indexes lives in fields shared by
 * these handlers. It is copied into the returned data context, so a later call given that context
 * resumes where the previous one stopped. In grouped runs each document is printed once for each
 * grouping id it is not excluded from.
 */
namespace Lanlavik.PV.Engine.Printing {
    using Lanlavik.Reporting.Data;
    using Lanlavik.PV.Common.Printing;
    using Lanlavik.PV.Common;
    using Lanlavik.Data.Constants;
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.IO;
    using Lanlavik.Reporting.Data.Behaviors.Request;
    using System.Diagnostics;
    using System.Reflection;
    using Lanlavik.PV.Common.Right;
    using System.Linq;
    using Lanlavik.PV.Common.Settings;
    using System.Data.Common;
    using Lanlavik.PV.Common.DalTools;
    using Lanlavik.IC.Common.Linq;
    using Lanlavik.PV.Engine.Printing.Map;
    using Lanlavik.Reporting.Data.NativeReport;
    using Lanlavik.Reporting.Data.NativeReport.Description;
    using Lanlavik.Data.SqlClient;
    using System.Drawing;
    using Lanlavik.IC.Common;
    using Lanlavik.PV.Engine.Printing.IterationParameters;
    using Lanlavik.PV.Common.Map;
    using Lanlavik.PV.Common.Action;
    using global::PV.Engine.Entities.Printing.DocumentKinds.FarmSelection.EnvironmentalIndicators;
    using Lanlavik.Data;

    
    /// <summary>
    /// Holds the cursor of one print run in instance fields. GetDocumentData sets them up, and the
    /// engine's callbacks advance them while RequestData runs. Calls on the same instance therefore
    /// share and overwrite this state; for example, _lastDocumentIdx and the grouping dictionary
    /// set by one call are still present at the next call.
    /// </summary>
    public class ReportingService : Lanlavik.ServiceModel.ServiceBase, IReportingService {
        
        /// <summary>
        /// Per-document-kind request built by ReportingFactory. InitReportsFromDocumentId replaces
        /// it at every document change, and the iteration, timeout and size handlers reach it
        /// through this field. Because of that, they always talk to whichever request belongs to
        /// the document being printed.
        /// </summary>
        private ReportingRequestBase _reportingRequest;
        
        /// <summary>
        /// Index of the last document to print for the final grouping id; -1 means it has not been
        /// found yet. While it stays -1 in a grouped run, NeedReport calls
        /// InitDocumentIdsFromGroupingConceptIds again, and the grouped completion test compares
        /// _documentIdx against it.
        /// </summary>
        private int _lastDocumentIdx = -1;
        
        /// <summary>
        /// Parameters of the current run. GetDocumentData replaces them on each call.
        /// InitReportingRequest may set their DataContext to null or reset its per-report data.
        /// </summary>
        private DocumentParametersBase _documentParametersBase;
        
        /// <summary>
        /// Engine request kept for the life of the instance. Its Context carries the resume state
        /// into RequestData, and that state is read back after RequestData returns.
        /// </summary>
        private DocumentRequest _documentRequest;
        
        private DataSourceRequestBehavior _requestBehavior;
        
        /// <summary>
        /// Id at _documentIdx, copied into each new reporting request as CurrentDocumentId.
        /// </summary>
        private Guid _currentDocumentId;
        
        private string _documentCode;
        
        /// <summary>
        /// Ordered ids of the documents to print. A fresh run takes them from the parameters; a
        /// resume takes them from the saved PrintingContextData, so the order stays the same across
        /// calls.
        /// </summary>
        private System.Collections.Generic.List<System.Guid> _documentIds;
        
        /// <summary>
        /// Cursor into _documentIds. It is -1 before the first report, so the first advance in
        /// NeedReport lands on index 0. In grouped runs it wraps back to 0 at each new grouping id.
        /// </summary>
        private int _documentIdx;
        
        /// <summary>
        /// Report template ids of the current document in OrderSort order, after settings
        /// filtering. It falls back to the unfiltered list when filtering leaves none.
        /// </summary>
        private System.Collections.Generic.List<System.Guid> _reportIds;
        
        /// <summary>
        /// Cursor into _reportIds. It starts at -1 and is set back to 0 whenever the document
        /// changes.
        /// </summary>
        private int _reportIdx;
        
        /// <summary>
        /// Kind of the current document. GetDocumentData sets it to Unknown for a fresh run, and
        /// InitReportsFromDocumentId uses that value to decide whether the previous request's
        /// PrintingContextData is carried over.
        /// </summary>
        private Lanlavik.PV.Common.Printing.DocumentKinds _documentKind;
        
        /// <summary>
        /// Concept kind of the current document's kind. It selects the entry of
        /// SelectedConceptDictionary and the grouping list used to skip documents.
        /// </summary>
        private ReportConceptKinds _reportConceptKind;
        
        /// <summary>
        /// For each selected concept kind, the grouping ids found for its selection. It stays null
        /// unless InitGroupingConceptIds ran, and a null value sends NeedReport down its ungrouped
        /// path.
        /// </summary>
        private Dictionary<ReportConceptKinds, List<Guid>> _groupingConceptIdsDictionary;
        
        /// <summary>
        /// Sorted, distinct union of every grouping id in the dictionary. It is the outermost loop
        /// of a grouped run: every document is tried once per id.
        /// </summary>
        private List<Guid> _groupingConceptIds;
        
        /// <summary>
        /// Cursor into _groupingConceptIds. It is restored from the saved context or set to 0 by
        /// GetDocumentData, and raised by NeedReport when the document cursor wraps.
        /// </summary>
        private int _groupingConceptIdx;
        
        /// <summary>
        /// Milliseconds. GetDocumentData turns this value into the TimeOut of the
        /// DataBreakingParameters passed to RequestData.
        /// </summary>
        private const int _dataContextDelay = 2000;
        
        /// <summary>
        /// Passed as MaxSize of the same breaking parameters. 3 000 000 000 is above int.MaxValue
        /// (2 147 483 647), hence the long literal.
        /// </summary>
        private const long _dataContextMaxSize = 3000000000L;
        
        /// <summary>
        /// True from a resume until the first NeedReport of that call. That call then replays the
        /// saved document and report indexes instead of advancing them.
        /// </summary>
        private bool _isFirstNeedReportSinceDataContext;
        
        /// <summary>
        /// Creates the engine request and its behavior once per instance. GetDocumentData attaches
        /// and detaches the handlers on these same objects at every call.
        /// </summary>
        public ReportingService() {
            this._documentRequest = new DocumentRequest();
            this._requestBehavior = new DataSourceRequestBehavior();
        }
        
        /// <summary>
        /// Builds a reporting request for a known kind before any call. GetDocumentData later
        /// resets _documentKind to Unknown when it starts without a data context, and NeedReport
        /// replaces the request at the first document.
        /// </summary>
        public ReportingService(Lanlavik.PV.Common.Printing.DocumentKinds documentKind, DocumentParametersBase documentParametersBase) : 
                this() {
            this._documentKind = documentKind;
            this._reportingRequest = ReportingFactory.GetReportingRequest(documentKind);
            this._documentParametersBase = documentParametersBase;
            // The request receives the parameters right away, so it is usable before the first
            // document is loaded.
            this._reportingRequest.InitParameters(this._documentParametersBase);
        }
        
        /// <summary>
        /// Returns the template binary and the file name of a report linked to the given document,
        /// read over a dedicated connection.
        /// </summary>
        public GetIfmResponse GetIfm(GetIfmParameters parameters) {
            using (Lanlavik.Progiciel.Data.Connect connect = new Lanlavik.Progiciel.Data.Connect()) {
                connect.Open();
                string q = @"select
                                    PV.Report.Ifm,
                                    PV.Report.IfmFileName
                                from
                                    PV.Document_Report
                                    inner join 
                                        PV.Report on PV.Report.Id = PV.Document_Report.ReportId
                                where
                                    PV.Document_Report.DocumentId = @DocumentId;";
                using (Microsoft.Data.SqlClient.SqlCommand command = connect.CreateSqlCommand(q)) {
                    command.Parameters.Add(SqlQueryService.CreateGuidParameter("@DocumentId", parameters.DocumentId));
                    using (Microsoft.Data.SqlClient.SqlDataReader reader = command.ExecuteReader()) {
                        // Precondition: the document has at least one linked report. With several
                        // linked reports, the row used is whichever the server returns first,
                        // because the query has no ORDER BY.
                        reader.Read();
                        GetIfmResponse returnedParameters = new GetIfmResponse();
                        // Column ordinals follow the select list: ordinal 1 is IfmFileName and
                        // ordinal 0 is Ifm.
                        returnedParameters.IfmFileName = reader.GetString(1);
                        returnedParameters.Stream = reader.GetStream(0);
                        return returnedParameters;
                    }
                }
            }
        }
        
        /// <summary>
        /// Runs one pass of the report engine. It returns the produced package as a stream, the
        /// business result, and the context needed for a later call to continue the same run.
        /// </summary>
        public DocumentReponseBase GetDocumentData(DocumentParametersBase documentParametersBase) {
            DocumentReponseBase returnedParameters = new DocumentReponseBase();
            returnedParameters.Br = new Lanlavik.Data.BusinessResult();
            // Stamps DateDemand and UserName into the unique field parameters before any report
            // can ask for them. A failure to read the third's name is merged into Br but does not
            // stop the run.
            returnedParameters.Br.Merge(this.InitReportingServiceUniqueFields(documentParametersBase));
            // Keep the incoming context. A null value means a fresh run; a non-null value means a
            // resume. It is also handed to the engine further down, and its grouping index is
            // restored just below.
            ReportDataContextBase oldReportDataContext = documentParametersBase.DataContext;
            this._documentParametersBase = documentParametersBase;
            // Grouped runs rebuild the grouping ids from the selection at every call, so only the
            // index has to be restored from the context. A fresh run starts at grouping id 0.
            if (this._documentParametersBase.IsGrouped == 1) {
                this.InitGroupingConceptIds();
                if (oldReportDataContext != null) {
                    this._groupingConceptIdx = oldReportDataContext.PrintingContextData.GroupingConceptIdx;
                }
                else {
                    this._groupingConceptIdx = 0;
                }
            }
            // A fresh run sets both cursors to -1, so the first NeedReport moves to document 0,
            // report 0. A resume restores them and sets the replay flag.
            this.InitFromDataContext(documentParametersBase, oldReportDataContext);
            try {
                // Pour chaque demande d'un rapport -> on appel cet évènement
                // On construit la prochaine demande de rapport à fournir au moteur de rapport 
                // Fonction qui récupère la prochaine demande de rapport
                this._requestBehavior.NeedReport += this.RequestBehaviour_NeedReport;
                // Permet de récupérer les champs uniques à l'édition
                this._requestBehavior.NeedUniqueFieldsData += this.RequestBehavior_NeedUniqueFieldsData;
                // Permet de charger le BlockIteratorData (section multi éléments)
                this._requestBehavior.NeedIterationData += this.RequestBehaviour_NeedIterationDataDB;
                // Timeout and size events are forwarded to the current reporting request's own
                // DataTimeout and DataSizeOut methods.
                this._documentRequest.DataTimeout += this.DocumentRequest_DataTimeout;
                this._documentRequest.DataSizeOut += this.DocumentRequest_DataSizeOut;
                // All handlers have to be attached before RequestData, since the engine calls them
                // during that call.
                this._documentRequest.RequestBehaviors.Add(this._requestBehavior);
                // Gives the engine the context returned by the previous call, or null for a fresh
                // run. After RequestData the code reads Context back, because the engine may have
                // replaced it.
                this._documentRequest.Context = oldReportDataContext;
                // With these constants the limits become TimeOut = 2000 ms, that is 2 seconds, and
                // MaxSize = 3 000 000 000.
                int delay = ReportingService._dataContextDelay;
                long maxSize = ReportingService._dataContextMaxSize;
                // On demande le document: Lancement du moteur de rapport
                Lanlavik.Data.BusinessResult<Lanlavik.Reporting.Data.DocumentPackage> br = this._documentRequest.RequestData(new DataBreakingParameters {
                    TimeOut = new TimeSpan(0, 0, 0, 0, delay),
                    MaxSize = new long?(maxSize),
                }, false);
                returnedParameters.Br.Merge(br);
                // On violations, Br holds them and the response carries no stream and no context.
                // The finally block still detaches the handlers and closes the connection.
                if (br.HasViolations()) {
                    return returnedParameters;
                }
                returnedParameters.Stream = br.Value.ToStream();
                // The as cast gives null when the engine leaves no context or one of another type.
                // The cursor is then not saved, and a later call would start fresh.
                returnedParameters.DataContext = this._documentRequest.Context as ReportDataContextBase;
                if (returnedParameters.DataContext != null && returnedParameters.DataContext.PrintingContextData != null) {
                    // Saves the whole cursor so the next call resumes exactly here:
                    // InitFromDataContext reads back the document ids and indexes, and
                    // GetDocumentData reads back the grouping index. The report and grouping lists
                    // are saved too, but the next call rebuilds them.
                    returnedParameters.DataContext.PrintingContextData.ReportIds = this._reportIds;
                    returnedParameters.DataContext.PrintingContextData.ReportIdx = this._reportIdx;
                    returnedParameters.DataContext.PrintingContextData.DocumentIds = this._documentIds;
                    returnedParameters.DataContext.PrintingContextData.DocumentIdx = this._documentIdx;
                    returnedParameters.DataContext.PrintingContextData.GroupingConceptIds = this._groupingConceptIds;
                    returnedParameters.DataContext.PrintingContextData.GroupingConceptIdx = this._groupingConceptIdx;
                }
            }
            catch (Exception) {
                // Mark the response as having no data, then rethrow, so the caller still gets the
                // exception and the finally block still runs.
                returnedParameters.Stream = Stream.Null;
                throw;
            }
            finally {
                // Detach the handlers so a later call on this instance does not receive duplicate
                // callbacks. Then close the current reporting request's connection when it has
                // one.
                this._requestBehavior.NeedReport -= this.RequestBehaviour_NeedReport;
                this._requestBehavior.NeedUniqueFieldsData -= this.RequestBehavior_NeedUniqueFieldsData;
                this._requestBehavior.NeedIterationData -= this.RequestBehaviour_NeedIterationDataDB;
                this._documentRequest.DataTimeout -= this.DocumentRequest_DataTimeout;
                if (this._reportingRequest.Connect != null) {
                    this._reportingRequest.Connect.Close();
                }
            }
            return returnedParameters;
        }
        
        // Récupération des informations de documents depuis le DataContext
        private void InitFromDataContext(DocumentParametersBase documentParametersBase, ReportDataContextBase dataContext) {
            // Fresh run: take the documents from the parameters and set both cursors to -1. The
            // kind is set to Unknown so the first InitReportsFromDocumentId keeps the previous
            // request's PrintingContextData.
            if (dataContext == null) {
                this._documentIds = documentParametersBase.DocumentIds;
                this._documentIdx = -1;
                this._documentKind = Lanlavik.PV.Common.Printing.DocumentKinds.Unknown;
                this._reportIdx = -1;
                this._isFirstNeedReportSinceDataContext = false;
            }
            else {
                // Resume: the saved DocumentIdx must point into the saved list. _reportIds is not
                // restored here; the replaying NeedReport rebuilds it from the current document.
                this._documentIds = dataContext.PrintingContextData.DocumentIds;
                this._documentIdx = dataContext.PrintingContextData.DocumentIdx;
                this._currentDocumentId = this._documentIds[this._documentIdx];
                this._reportIdx = dataContext.PrintingContextData.ReportIdx;
                this._isFirstNeedReportSinceDataContext = true;
            }
        }
        
        /// <summary>
        /// Reads the saved printing settings for the level: the current third's row at Third level,
        /// otherwise the row with no third. Ecu reads under the Lanlavik domain; Domain and Third
        /// read under the current domain. When the query fails it returns null. When no row is
        /// found it returns an empty response with an empty stream.
        /// </summary>
        public PrintingConfigResponseBase LoadPrintingConfig(PrintingConfigParametersBase printingConfigParametersBase) {
            Lanlavik.Data.BusinessResult br = new Lanlavik.Data.BusinessResult();
            Guid? thirdId = new Guid?();
            PrintingConfigResponseBase returnedParameters = null;
            // Only the Third level ties the query to a third. Ecu, Domain and any other level
            // leave thirdId null, so they read the row whose ThirdId is NULL.
            switch(printingConfigParametersBase.Level) {
                case PVContextLevel.Ecu:
                    thirdId = new Guid?();
                    break;
                case PVContextLevel.Domain:
                    thirdId = new Guid?();
                    break;
                case PVContextLevel.Third:
                    thirdId = new Guid?(PVContextService.GetCurrentThird(null, br));
                    break;
                default:
                    break;
            }
            using (Lanlavik.Progiciel.Data.Connect connect = new Lanlavik.Progiciel.Data.Connect()) {
                connect.Open();
                try {
                    string selectCmd = @"  SELECT  PV.PrintingSettings.LastPdfPath
                                   , PV.PrintingSettings.LastMailAdress
                                   , PV.PrintingSettings.LastRptxPath
                                   , PV.PrintingSettings.PrinterSettings
                            FROM PV.PrintingSettings  
                            WHERE PV.PrintingSettings.DomainId = @DomainId ";
                    // The ThirdId filter and its parameter are added only together, and only when
                    // a third id was obtained.
                    if (printingConfigParametersBase.Level == Lanlavik.PV.Common.Settings.PVContextLevel.Third && thirdId.HasValue) {
                        selectCmd += " AND PV.PrintingSettings.ThirdId = @ThirdId";
                    }
                    else {
                        selectCmd += " AND PV.PrintingSettings.ThirdId IS NULL;";
                    }
                    using (Microsoft.Data.SqlClient.SqlCommand command = connect.CreateSqlCommand(selectCmd)) {
                        command.Parameters.Clear();
                        // Ecu puts the Lanlavik domain id in @DomainId, and this overload has to
                        // bind the @DomainId name the query uses.
                        if (printingConfigParametersBase.Level == Lanlavik.PV.Common.Settings.PVContextLevel.Ecu) {
                            command.Parameters.Add(Lanlavik.PV.Common.DalTools.SqlQueryService.CreateLanlavikDomainIdParameter());
                        }
                        else {
                            command.Parameters.Add(Lanlavik.PV.Common.DalTools.SqlQueryService.CreateDomainIdParameter());
                        }
                        if (printingConfigParametersBase.Level == Lanlavik.PV.Common.Settings.PVContextLevel.Third && thirdId.HasValue) {
                            command.Parameters.Add(Lanlavik.PV.Common.DalTools.SqlQueryService.CreateGuidParameter("@ThirdId", thirdId.Value));
                        }
                        using (Microsoft.Data.SqlClient.SqlDataReader reader = command.ExecuteReader()) {
                            // Each matching row builds a new response, so if several rows match,
                            // the last one read wins.
                            while (reader.Read()) {
                                returnedParameters = new PrintingConfigResponseBase();
                                returnedParameters.LastPdfPath = Lanlavik.PV.Common.DalTools.SqlQueryService.GetStringFromDataReader(reader, "LastPdfPath");
                                returnedParameters.LastMailAddress = Lanlavik.PV.Common.DalTools.SqlQueryService.GetStringFromDataReader(reader, "LastMailAdress");
                                returnedParameters.LastRptxPath = Lanlavik.PV.Common.DalTools.SqlQueryService.GetStringFromDataReader(reader, "LastRptxPath");
                                // Récupération du binaire du paramétrage pour les imprimantes.
                                byte[] printerSettingByte = Lanlavik.PV.Common.DalTools.SqlQueryService.GetSqlBytesFromDataReader(reader, "PrinterSettings");
                                Stream printerSettingStream = null;
                                // A NULL PrinterSettings column gives an empty stream rather than
                                // none, so callers can always read Stream.
                                if (printerSettingByte != null) {
                                    printerSettingStream = new MemoryStream(printerSettingByte);
                                }
                                else {
                                    printerSettingStream = new MemoryStream();
                                }
                                // Rewinds the stream so readers start at its first byte.
                                printerSettingStream.Seek(0, SeekOrigin.Begin);
                                returnedParameters.Stream = printerSettingStream;
                            }
                            if (returnedParameters == null) {
                                Stream stream = new MemoryStream();
                                returnedParameters = new PrintingConfigResponseBase();
                                returnedParameters.Stream = stream;
                            }
                        }
                    }
                }
                catch {
                    return null;
                }
            }
            return returnedParameters;
        }
        
        /// <summary>
        /// Stores LastPdfPath for the level's row: it updates the row when one exists and inserts
        /// one otherwise. Any error is reported in Br instead of being thrown.
        /// </summary>
        public Lanlavik.ServiceModel.Streaming.ResponseBase SavePdfSettings(SavePdfSettingsParameters parameters) {
            Lanlavik.ServiceModel.Streaming.ResponseBase response = new Lanlavik.ServiceModel.Streaming.ResponseBase();
            response.Br = new Lanlavik.Data.BusinessResult();
            // Only the Third level ties the row to the current third; other levels use the row
            // with a NULL ThirdId. An error while reading the current third goes into response.Br.
            Guid? thirdId = parameters.Level != Lanlavik.PV.Common.Settings.PVContextLevel.Third ? new Guid?() : new Guid?(PVContextService.GetCurrentThird(null, response.Br));
            int rowsAffected = 0;
            using (Lanlavik.Progiciel.Data.Connect connect = new Lanlavik.Progiciel.Data.Connect()) {
                connect.Open();
                try {
                    string updateCmd = @"  UPDATE PV.PrintingSettings
                                SET PV.PrintingSettings.LastPdfPath = @LastPdfPath

                                WHERE PV.PrintingSettings.DomainId = @DomainId ";
                    if (parameters.Level == Lanlavik.PV.Common.Settings.PVContextLevel.Third && thirdId.HasValue) {
                        updateCmd += " AND PV.PrintingSettings.ThirdId = @ThirdId";
                    }
                    else {
                        updateCmd += " AND PV.PrintingSettings.ThirdId IS NULL;";
                    }
                    using (Microsoft.Data.SqlClient.SqlCommand command = connect.CreateSqlCommand(updateCmd)) {
                        // Every level, Ecu included, writes under the id from
                        // CreateDomainIdParameter. LoadPrintingConfig, by contrast, reads Ecu
                        // under CreateLanlavikDomainIdParameter.
                        command.Parameters.Add(Lanlavik.PV.Common.DalTools.SqlQueryService.CreateDomainIdParameter());
                        if (parameters.Level == Lanlavik.PV.Common.Settings.PVContextLevel.Third && thirdId.HasValue) {
                            command.Parameters.Add(Lanlavik.PV.Common.DalTools.SqlQueryService.CreateGuidParameter("@ThirdId", thirdId.Value));
                        }
                        command.Parameters.Add(Lanlavik.PV.Common.DalTools.SqlQueryService.CreateStringParameter("@LastPdfPath", parameters.LastPdfPath, false));
                        rowsAffected = command.ExecuteNonQuery();
                    }
                    // No updated row means none exists yet for this domain and third, so one is
                    // inserted with a fresh Id. ThirdId is bound as nullable, so a non-Third level
                    // stores NULL and matches the IS NULL filter on later calls.
                    if (rowsAffected == 0) {
                        updateCmd = @"  INSERT INTO PV.PrintingSettings
                                        (PV.PrintingSettings.Id
                                        , PV.PrintingSettings.DomainId
                                        , PV.PrintingSettings.ThirdId
                                        , PV.PrintingSettings.LastPdfPath)
                                VALUES (@Id , @DomainId, @ThirdId, @LastPdfPath); ";
                        using (Microsoft.Data.SqlClient.SqlCommand command = connect.CreateSqlCommand(updateCmd)) {
                            command.Parameters.Add(Lanlavik.PV.Common.DalTools.SqlQueryService.CreateDomainIdParameter());
                            command.Parameters.Add(Lanlavik.PV.Common.DalTools.SqlQueryService.CreateGuidParameter("@Id", Guid.NewGuid()));
                            command.Parameters.Add(Lanlavik.PV.Common.DalTools.SqlQueryService.CreateNullableGuidParameter("@ThirdId", thirdId));
                            command.Parameters.Add(Lanlavik.PV.Common.DalTools.SqlQueryService.CreateStringParameter("@LastPdfPath", parameters.LastPdfPath, false));
                            command.ExecuteNonQuery();
                        }
                    }
                }
                catch (Exception) {
                    response.Br.AddError(Lanlavik.Data.BusinessErrorKindsPV.EntityRef.SavingError, String.Empty);
                }
            }
            return response;
        }
        
        /// <summary>
        /// Loads a document's reports and builds a new reporting request for its kind. NeedReport
        /// calls it at every document change and once when replaying after a resume.
        /// </summary>
        private void InitReportsFromDocumentId(Guid documentId) {
            bool isInitDocumentId = false;
            // Unknown means no document has been loaded since a fresh start. Only in that case is
            // the previous request's PrintingContextData moved onto the new request.
            if (this._documentKind == Lanlavik.PV.Common.Printing.DocumentKinds.Unknown) {
                isInitDocumentId = true;
            }
            PrintingContextData printingContextData = null;
            ReportIdsAndDocumentInfos repIdsAndDocsInfos = ReportingService.GetReportIdsAndDocumentInfosFromDocumentId(documentId);
            System.Collections.Generic.List<System.Guid> reportIds = repIdsAndDocsInfos.ReportIds;
            this._documentKind = repIdsAndDocsInfos.DocumentKind;
            this._reportConceptKind = repIdsAndDocsInfos.ReportConceptKind;
            this._documentCode = repIdsAndDocsInfos.DocumentCode;
            // The old request's context data has to be captured before the factory replaces the
            // request.
            if (this._reportingRequest != null) {
                printingContextData = this._reportingRequest.PrintingContextData;
            }
            // A new request per document, since the kind can change from one document to the next.
            this._reportingRequest = ReportingFactory.GetReportingRequest(this._documentKind);
            // Runs with the cursor already on this document. InitReportingRequest compares these
            // indexes with the saved context to decide the selection.
            this.InitReportingRequest(this._reportingRequest);
            if (isInitDocumentId) {
                this._reportingRequest.PrintingContextData = printingContextData;
            }
            // Filtering depends on the grouping id being printed. In ungrouped runs
            // GetCurrentGroupingConceptId passes Guid.Empty.
            this._reportIds = this._reportingRequest.FilterReportIdsFromSettings(reportIds, GetCurrentGroupingConceptId());
            if (this._reportIds.Count == 0) {
                // Filtrage trop important au niveau des rapports
                this._reportIds = reportIds;
            }
        }
        
        /// <summary>
        /// Returns Guid.Empty for a null or empty grouping list, otherwise the id at the cursor.
        /// For example, ids [G0, G1] with index 1 give G1. The cursor must be in range.
        /// </summary>
        public Guid GetCurrentGroupingConceptId() {
            if (this._groupingConceptIds.IsNullOrEmpty()) {
                return Guid.Empty;
            }
            return this._groupingConceptIds[this._groupingConceptIdx];
        }
        
        /// <summary>
        /// Lists a document's report ids in OrderSort order, together with its document kind,
        /// concept kind and code taken from the joined tables.
        /// </summary>
        public static ReportIdsAndDocumentInfos GetReportIdsAndDocumentInfosFromDocumentId(System.Guid documentId) {
            ReportIdsAndDocumentInfos repIdsAndDocInfos = new ReportIdsAndDocumentInfos();
            ParameterHelper.CheckNullParameter(documentId, "Id");
            repIdsAndDocInfos.DocumentId = documentId;
            repIdsAndDocInfos.ReportIds = new List<System.Guid>();
            // Définir l'option par défaut pour les documents inconnu ou non géré
            repIdsAndDocInfos.DocumentKind = Lanlavik.PV.Common.Printing.DocumentKinds.Unknown;
            using (Lanlavik.Progiciel.Data.Connect connect = new Lanlavik.Progiciel.Data.Connect()) {
                connect.Open();
                string q = @"SELECT
                                    PV.Document_Report.ReportId,
                                    PV.Document.DocumentKindId,
                                    PV.Document.Code,
                                    PV_System.DocumentKind.ConceptId
                                FROM
                                    PV.Document_Report
                                    INNER JOIN PV.Document ON PV.Document.Id = PV.Document_Report.DocumentId   
                                    INNER JOIN PV_System.DocumentKind ON PV.Document.DocumentKindId = PV_System.DocumentKind.Id
                                WHERE
                                    PV.Document_Report.DocumentId = @DocumentId
                                ORDER BY
                                    PV.Document_Report.OrderSort;";
                using (Microsoft.Data.SqlClient.SqlCommand command = connect.CreateSqlCommand(q)) {
                    command.Parameters.Clear();
                    command.Parameters.Add(Lanlavik.PV.Common.DalTools.SqlQueryService.CreateGuidParameter("@DocumentId", documentId));
                    using (Microsoft.Data.SqlClient.SqlDataReader reader = command.ExecuteReader()) {
                        // Every row belongs to the same document, so kind, concept and code are
                        // the same on each row and the last assignment keeps them. With no row,
                        // the list stays empty, the kind stays Unknown and the code is never set.
                        while (reader.Read()) {
                            repIdsAndDocInfos.ReportIds.Add(Lanlavik.PV.Common.DalTools.SqlQueryService.GetGuidFromDataReader(reader, "ReportId"));
                            // The integer id is written with the invariant culture and parsed back
                            // by EnumValueOf; for example, an id of 3 is parsed from "3".
                            repIdsAndDocInfos.DocumentKind = Lanlavik.PV.Common.EnumHelperPV.EnumValueOf<Lanlavik.PV.Common.Printing.DocumentKinds>(Lanlavik.PV.Common.DalTools.SqlQueryService.GetIntFromDataReader(reader, "DocumentKindId").ToString(CultureInfo.InvariantCulture));
                            repIdsAndDocInfos.ReportConceptKind = Lanlavik.PV.Common.EnumHelperPV.EnumValueOf<ReportConceptKinds>(Lanlavik.PV.Common.DalTools.SqlQueryService.GetIntFromDataReader(reader, "ConceptId").ToString(CultureInfo.InvariantCulture));
                            repIdsAndDocInfos.DocumentCode = Lanlavik.PV.Common.DalTools.SqlQueryService.GetStringFromDataReader(reader, "Code");
                        }
                    }
                } // On attend la fermeture pour éviter l'erreur: "Il existe déjà un objet ouvert"
                // Closed explicitly before leaving the using block; the comment above gives the
                // reason.
                connect.Close();
            }
            return repIdsAndDocInfos;
        }
        
        /// <summary>
        /// Returns a report template as a stream, only when it belongs to the Lanlavik domain or the
        /// current domain; otherwise it returns null.
        /// </summary>
        public static System.IO.Stream GetReport(System.Guid id) {
            Stream returnedStream = null;
            ParameterHelper.CheckNullParameter(id, "Id");
            using (Lanlavik.Progiciel.Data.Connect connect = new Lanlavik.Progiciel.Data.Connect()) {
                connect.Open();
                string q = @"SELECT
                                        Ifm
                                FROM
                                    PV.Report  
                                WHERE Id = @ReportId AND (DomainId = @LanlavikDomainId OR DomainId = @DomainId);";
                using (Microsoft.Data.SqlClient.SqlCommand command = connect.CreateSqlCommand(q)) {
                    command.Parameters.Clear();
                    // The query accepts two domains, so both domain ids are bound under separate
                    // parameter names.
                    command.Parameters.Add(Lanlavik.PV.Common.DalTools.SqlQueryService.CreateLanlavikDomainIdParameter("@LanlavikDomainId"));
                    command.Parameters.Add(Lanlavik.PV.Common.DalTools.SqlQueryService.CreateDomainIdParameter());
                    command.Parameters.Add(Lanlavik.PV.Common.DalTools.SqlQueryService.CreateGuidParameter("@ReportId", id));
                    using (Microsoft.Data.SqlClient.SqlDataReader reader = command.ExecuteReader()) {
                        // No matching row leaves the result null.
                        if (reader.Read()) {
                            returnedStream = new MemoryStream(Lanlavik.PV.Common.DalTools.SqlQueryService.GetSqlBytesFromDataReader(reader, "Ifm"));
                        }
                    }
                }
                connect.Close();
            }
            return returnedStream;
        }
        
        /// <summary>
        /// Describes map report templates, taken from the Lanlavik domain only. With reportIds null,
        /// it covers every report linked to a Map-kind document; otherwise it covers the given ids.
        /// Each template is parsed for its orientation, paper size, legend and image map size. The
        /// session is completed only when br holds no error.
        /// </summary>
        public static List<Map.Report> GetMapReports(IList<Guid> reportIds, Lanlavik.Data.ConnectBase connect, Lanlavik.Data.BusinessResult br) {
            // Parameters are collected next to the SQL text, so each branch can add its own before
            // the command exists. They are all added to the command at once further down.
            List<Microsoft.Data.SqlClient.SqlParameter> sqlParameters = new List<Microsoft.Data.SqlClient.SqlParameter>();
            String sql = @"
SELECT Id, Ifm
FROM PV.Report
WHERE DomainId = @LanlavikDomainId ";

            sqlParameters.Add(SqlQueryService.CreateLanlavikDomainIdParameter("@LanlavikDomainId"));
            // A null list selects every template linked to a document of the Map kind in the same
            // domain. Both joined tables are matched on DomainId as well as on Id.
            if (reportIds == null) {
                sql += @" 
AND Id IN (
   SELECT PV.Document_Report.ReportId
   FROM PV.Document
      INNER JOIN PV.Document_Report ON PV.Document_Report.DocumentId = PV.Document.Id AND PV.Document_Report.DomainId = PV.Document.DomainId
   WHERE PV.Document.DomainId = @LanlavikDomainId AND PV.Document.DocumentKindId = @DocumentKindId)";
                sqlParameters.Add(Lanlavik.PV.Common.DalTools.SqlQueryService.CreateIntParameter("@DocumentKindId", (int)Lanlavik.PV.Common.Printing.DocumentKinds.Map));
            }
            else {
                // The given ids are passed as one table-valued parameter and filtered with IN. An
                // empty list therefore yields no reports.
                sql += @"
AND Id IN (SELECT Id FROM @ReportIds)";
                sqlParameters.Add(SqlQueryService.CreateGuidTableParameter("@ReportIds", reportIds));
            }

            List<Map.Report> outReports = new List<Map.Report>();
            using (var session = new DataAccessSession<SqlDataExceptionHandler<object>>(connect, br)) {
                using (var command = session.CreateSqlCommand(sql)) {
                    foreach (Microsoft.Data.SqlClient.SqlParameter param in sqlParameters) 
                        command.Parameters.Add(param);
                    using (var reader = command.ExecuteReader()) {
                        while (reader.Read()) {
                            Map.Report outReport = new Map.Report();
                            outReport.Id = reader.GetValue<Guid>("Id");
                            using (MemoryStream stream = new MemoryStream(Lanlavik.PV.Common.DalTools.SqlQueryService.GetSqlBytesFromDataReader(reader, "Ifm"))) {
                                // On calcule alors l'orientation via PageWidth/PageHeight
                                // On calcule les dimensions de l'impression via PageHeight/PageHeight et en comparant à une constante
                                // Informations complémentaires: 
                                // => on vérifie la présence de l'élément Légende (il les contient tous)
                                // => on vérifie si l'élément a une carte image (pour définir la taille de la page)
                                NativeReportDescriptionLoader loader = new NativeReportDescriptionLoader(stream);
                                // Flattens the template's element tree depth first, parents before
                                // children, so each search below scans every element.
                                IEnumerable<IfmVisualElement> visualElements = loader.RootVisualElement.DepthFirstPreOrder(item => item.OrderedChildrenElements.Select(item2 => item2.Value));
                                IfmVisualElement reportElement = visualElements.FirstOrDefault(item => item.ElementType == ComponentIfmType.Report);
                                if (reportElement != null) {
                                    // Sizes are converted from pixels to millimetres. The wider
                                    // side decides the orientation and the longer side decides the
                                    // paper size; for example, 420 × 297 mm gives Landscape and
                                    // A3.
                                    double pageWidth = Unit.PixToMm(reportElement.Width);
                                    double pageHeight = Unit.PixToMm(reportElement.Height);
                                    outReport.PageOrientation = (pageWidth > pageHeight ? PageOrientations.Landscape : PageOrientations.Portrait);
                                    double maxw = Math.Max(pageWidth, pageHeight);
                                    outReport.PageDimension = GetPageDimensionFromLargeSide(maxw);
                                }
                                // Recherche de l'élément Légende
                                IfmVisualElement legendesElement = visualElements.FirstOrDefault(item => item.ElementType == ComponentIfmType.Container && item.ApplicationName == IterationRequests.LegendIterationRequest.StaticName);
                                outReport.HasLegends = (legendesElement != null);
                                // Recherche de l'élément Carte Image
                                IfmVisualElement imageMapElement = visualElements.FirstOrDefault(item => item.ElementType == ComponentIfmType.ImageMap && item.ElementValue.ApplicationName == "CARTE_IMAGE");
                                if (imageMapElement != null) {
                                    // => force la taille du format du papier pour économiser sur la taille du rapport bien que le mapComposer actuel
                                    // n'accepte pas d'autre noyaux de taille de page que A4, A3 et A2.
                                    outReport.ImagePaperSize = new Size(imageMapElement.Width, imageMapElement.Height);
                                }
                            }
                            outReports.Add(outReport);
                        }
                    }
                    // Complete is called only when br holds no error. A failed read, or an error
                    // br already held on entry, leaves the session incomplete.
                    if (br.IsSuccess) {
                        session.Complete();
                    }
                }
            }
            return outReports;
        }
        
        /// <summary>
        /// Maps the longer page side in millimetres to a paper size by descending thresholds. A
        /// value equal to a threshold falls to the smaller size: 430 gives A3, 431 gives A2, and
        /// 297 gives A4.
        /// </summary>
        private static PageDimensions GetPageDimensionFromLargeSide(double maxw) {
            if (maxw > 851) { return PageDimensions.A0; }
            if (maxw > 604) { return PageDimensions.A1; }
            if (maxw > 430) { return PageDimensions.A2; }
            if (maxw > 307) { return PageDimensions.A3; }
            return PageDimensions.A4;
        }
        
        // Pour le changement de rapport => il faut récupèrer la prochaine demande de rapport à partir de la configuration du document courant. 
        // A chaque fois que le document change => on change l'ensemble des rapports (changement de SelectionIterator)
        private void RequestBehaviour_NeedReport(object sender, NeedReportEventArgs e) {
            BusinessResult br = new BusinessResult();
            Stream reportStream = null;
            bool isReportEmpty = true;
            // In a grouped run, compute the last document index before the first advance. If no
            // document matches, it stays -1 and is recomputed on the next call.
            if (this._groupingConceptIdsDictionary != null && this._lastDocumentIdx == -1) {
                this.InitDocumentIdsFromGroupingConceptIds();
            }
            // Normal path: move to the next report. Past the last report of a document, move to
            // the next document, skipping documents that do not apply.
            if (!this._isFirstNeedReportSinceDataContext) {
                this._reportIdx++;
                // _reportIds is null on the first call of a fresh run. With both cursors at -1,
                // the report index becomes 0 and the loop below moves the document index to 0.
                if (this._reportIds == null || this._reportIdx >= this._reportIds.Count) {
                    this._reportIdx = 0;
                    // Skips documents excluded for the current grouping id. Example: grouping ids
                    // [G0, G1], documents [D0 of kind A, D1 of kind B], A mapped to [G0, G1], B to
                    // [G1]. The order is D0 for G0, D1 skipped, then D0 and D1 for G1.
                    while (isReportEmpty) {
                        isReportEmpty = false;
                        this._documentIdx++;
                        // Past the last document, a grouped run wraps to document 0 of the next
                        // grouping id. The ungrouped path has no wrap.
                        if (this._groupingConceptIdsDictionary != null && this._documentIdx >= this._documentIds.Count) {
                            this._groupingConceptIdx++;
                            this._documentIdx = 0;
                        }
                        this._currentDocumentId = this._documentIds[this._documentIdx];
                        // Rebuilds the reporting request and the report list for the new document.
                        // This also sets _reportConceptKind, which the skip test below reads.
                        this.InitReportsFromDocumentId(this._currentDocumentId);
                        List<Guid> documentIds;
                        // A document whose concept kind has no entry in the dictionary is never
                        // skipped.
                        if (this._groupingConceptIdsDictionary != null && this._groupingConceptIdsDictionary.TryGetValue(this._reportConceptKind, out documentIds) && (!documentIds.Contains(this._groupingConceptIds[this._groupingConceptIdx]))) {
                            isReportEmpty = true;
                        }
                    }
                }
            }
            else {
                // Resume path: keep the saved indexes and reload the current document's reports,
                // so the report that was running when the last call ended is served again.
                this._currentDocumentId = this._documentIds[this._documentIdx];
                this.InitReportsFromDocumentId(this._currentDocumentId);
            }
            if (this._groupingConceptIdsDictionary != null) {
                // In grouped runs the request gets the current grouping id and the GroupingConcept
                // for every report, not only at document changes.
                this._reportingRequest.FilterCurrentSelectedIdsFrom(this._groupingConceptIds[this._groupingConceptIdx], this._documentParametersBase.GroupingConcept, null);
            }
            // Each report starts from fresh per-report state on the request, whether or not the
            // document changed.
            if (this._reportingRequest.PrintingContextData != null) {
                this._reportingRequest.PrintingContextData.ReinitContext = true;
                this._reportingRequest.PrintingContextData.CurrentIfmJaugeCount = 0;
            }
            this._reportingRequest.IsSelectionInitialized = false;
            this._reportingRequest.MainIterationName = null;
            Guid reportId = this._reportIds[this._reportIdx];
            // The name is grouping_document_report; for example, "1_0_2" is grouping 1, document
            // 0, third report. A run that never set the grouping index leaves its part at 0.
            e.ReportName = this._groupingConceptIdx.ToString() + "_" + this._documentIdx.ToString() + "_" + this._reportIdx.ToString();
            if (this._groupingConceptIdsDictionary != null) {
                // Grouped completion: last grouping id, document at _lastDocumentIdx, last report.
                // In the example above that is grouping 1, document 1, report count − 1.
                if (this._groupingConceptIds.Count == this._groupingConceptIdx + 1 && this._lastDocumentIdx == this._documentIdx && this._reportIdx + 1 == this._reportIds.Count) {
                    e.IsDocumentCompleted = true;
                }
                else {
                    e.IsDocumentCompleted = false;
                }
            }
            else {
                // Ungrouped completion happens only on the last report of the last document. For
                // example, 3 documents of 2 reports each complete at document 2, report 1.
                if (this._reportIds.Count > this._reportIdx + 1 || this._documentIds.Count > this._documentIdx + 1) {
                    e.IsDocumentCompleted = false;
                }
                else {
                    e.IsDocumentCompleted = true;
                }
            }
            // Null when the report id belongs to neither the Lanlavik domain nor the current
            // domain; ReportStream is then set to null.
            reportStream = GetReport(reportId);
            // Le rapport est valide
            if (!br.HasViolations()) {
                e.ReportStream = reportStream;
            }
            // Cleared after the first call, so later calls in the same pass advance normally.
            this._isFirstNeedReportSinceDataContext = false;
        }
        
        /// <summary>
        /// Finds the document index that ends a grouped run, using each document's concept kind and
        /// the grouping dictionary.
        /// </summary>
        public void InitDocumentIdsFromGroupingConceptIds() {
            List<Guid> documentIds = this._documentIds;
            Dictionary<Guid, ReportConceptKinds> conceptIdsFromDocId = new Dictionary<Guid, ReportConceptKinds>();
            using (Lanlavik.Progiciel.Data.Connect connect = new Lanlavik.Progiciel.Data.Connect()) {
                connect.Open();
                // Reads the concept kind of each listed document through its document kind.
                string q = @"SELECT
                                    PV.Document.Id,
                                    PV.Document.DocumentKindId,
                                    PV_System.DocumentKind.ConceptId
                                FROM
                                    PV.Document
                                    INNER JOIN PV_System.DocumentKind ON PV.Document.DocumentKindId = PV_System.DocumentKind.Id
                                WHERE
                                    PV.Document.Id IN (SELECT Id FROM @DocumentIds);";
                using (Microsoft.Data.SqlClient.SqlCommand command = connect.CreateSqlCommand(q)) {
                    command.Parameters.Clear();
                    command.Parameters.Add(Lanlavik.PV.Common.DalTools.SqlQueryService.CreateGuidTableParameter("@DocumentIds", documentIds));
                    using (Microsoft.Data.SqlClient.SqlDataReader reader = command.ExecuteReader()) {
                        while (reader.Read()) {
                            // Dictionary.Add throws if the same document id comes back twice.
                            conceptIdsFromDocId.Add(Lanlavik.PV.Common.DalTools.SqlQueryService.GetGuidFromDataReader(reader, "Id"), Lanlavik.PV.Common.EnumHelperPV.EnumValueOf<ReportConceptKinds>(Lanlavik.PV.Common.DalTools.SqlQueryService.GetIntFromDataReader(reader, "ConceptId").ToString(CultureInfo.InvariantCulture)));
                        }
                    }
                }
                connect.Close();
            }
            // Later matches overwrite earlier ones. The result is therefore the highest matching
            // index for the last grouping id that matches any document. Example: [G0, G1],
            // documents [D0, D1], D1 matching G0 only and D0 matching G1 gives 0.
            foreach (Guid groupingCon in this._groupingConceptIds) {
                for (int i = 0; i < this._documentIds.Count; i++) {
                    ReportConceptKinds reportKind;
                    // A document missing from the query keeps the enum's default concept kind for
                    // the lookup.
                    conceptIdsFromDocId.TryGetValue(this._documentIds[i], out reportKind);
                    List<Guid> groupingIds;
                    if (this._groupingConceptIdsDictionary.TryGetValue(reportKind, out groupingIds) && groupingIds.Contains(groupingCon)) {
                        this._lastDocumentIdx = i;
                    }
                }
            }
        }
        
        // Inférence des paramètres à partir du DocumentParameters + DataContext
        /// <summary>
        /// Cette fonction permet d'initialiser le reportingRequest à partir de documentParameters
        /// </summary>
        /// <param name="reportingRequest"></param>
        public void InitReportingRequest(ReportingRequestBase reportingRequest) {
            // Copies the identity of the document under the cursor into the new request.
            reportingRequest.CurrentConceptKind = this._reportConceptKind;
            reportingRequest.CurrentDocumentId = this._currentDocumentId;
            reportingRequest.CurrentDocumentKind = this._documentKind;
            reportingRequest.CurrentDocumentCode = this._documentCode;
            SelectedConceptParameters selectedConceptParameters;
            // The dictionary needs an entry for the current concept kind, because SelectedIds is
            // read from the value returned here.
            this._documentParametersBase.SelectedConceptDictionary.TryGetValue(this._reportConceptKind, out selectedConceptParameters);
            // Si la génération s'est terminée sur un Timeout, on repart sur le rapport suivant si on a déjà fini l'élément précédent
            if (this._documentParametersBase.DataContext != null && this._documentParametersBase.DataContext.PrintingContextData.LastDataTimeoutAction == Lanlavik.Reporting.Data.DataTimeoutAction.ChangeReport) {
                // Still on the report saved in the context, with the same document and report
                // index: it gets an empty selection. Any other report gets the full selection and
                // drops the context, so later documents start clean.
                if (this._documentIdx == this._documentParametersBase.DataContext.PrintingContextData.DocumentIdx && this._reportIdx == this._documentParametersBase.DataContext.PrintingContextData.ReportIdx) {
                    reportingRequest.CurrentSelectedIds = new System.Collections.Generic.List<System.Guid>();
                }
                else {
                    reportingRequest.CurrentSelectedIds = selectedConceptParameters.SelectedIds;
                    // On reset entièrement le dataContext si l'édition s'est terminée sur un timeout d'un de ses rapports
                    this._documentParametersBase.DataContext = null;
                }
            }
            else {
                // No timeout-driven report change: the full selection is used, and a context from
                // an earlier call has its per-report data reset.
                reportingRequest.CurrentSelectedIds = selectedConceptParameters.SelectedIds;
                // On reset entièrement le dataContext puisqu'on a lancé le rapport suivant
                if (this._documentParametersBase.DataContext != null) {
                    this.ReinitDataContextForNewReport();
                }
            }
            // Runs last, so the request receives the parameters with the context already cleared
            // or reset.
            reportingRequest.InitParameters(this._documentParametersBase);
        }
        
        /// <summary>
        /// Clears the block-loading counters and id lists kept in the context, keeps the cursor
        /// lists, and records the current grouping index.
        /// </summary>
        private void ReinitDataContextForNewReport() {
            PrintingContextData currentContextData = this._documentParametersBase.DataContext.PrintingContextData;
            currentContextData.BlocElementLoadedNumber = 0;
            currentContextData.BlocElementToLoadNumber = 0;
            currentContextData.CurrentParentId = null;
            currentContextData.GroupingConceptIdx = this._groupingConceptIdx;
            currentContextData.IdsEverLoaded = new System.Collections.Generic.List<System.Guid>();
            currentContextData.IdsFromLastParent = new System.Collections.Generic.List<System.Guid>();
            currentContextData.IdsToDelete = new System.Collections.Generic.List<System.Guid>();
            currentContextData.IsDataContextBetweenTwoBlocks = false;
            currentContextData.NewSelectedIds = new System.Collections.Generic.List<System.Guid>();
            currentContextData.ParentIdsEverLoaded = new System.Collections.Generic.List<System.Guid>();
            currentContextData.RepeatedIterationId = null;
        }
        
        /// <summary>
        /// Fills each single-value field the engine asks for, by name, from the current request's
        /// parameters, its SpecificParameters or the service context. Names not in the switch keep
        /// their value.
        /// </summary>
        private void RequestBehavior_NeedUniqueFieldsData(object sender, NeedUniqueFieldsDataEventArgs e) {
            string unitParcelle = string.Empty;
            decimal decNumber = 1;
            foreach (FieldData fieldData in e.FieldsData) {
                // le switch gère seulement les UniqueFields contenant de l'information mais n'est pas systématique.
                string fieldDataName = fieldData.Field.Name;
                switch (fieldDataName) {
                    case "Date_edition":
                        fieldData.Value = this._reportingRequest.DocumentParameters.UniqueFieldsParameters.DateDemand;
                        break;
                    case "Utilisateur":
                        fieldData.Value = this._reportingRequest.DocumentParameters.UniqueFieldsParameters.UserName;
                        break;
                    case "Nom_complet_utilisateur":
                        fieldData.Value = this._reportingRequest.DocumentParameters.UniqueFieldsParameters.UserFullName;
                        break;
                    case "Campagne":
                        fieldData.Value = this._reportingRequest.DocumentParameters.UniqueFieldsParameters.HarvestYear;
                        break;
                    case "Conversion_unite_parc":
                        // A conversion for the current document kind wins. Otherwise the Unknown
                        // entry is read, so the dictionary must hold one.
                        if (this._reportingRequest.DocumentParameters.UniqueFieldsParameters.DicUnitConversionFromDocumentKinds.ContainsKey(this._documentKind)) {
                            decNumber = this._reportingRequest.DocumentParameters.UniqueFieldsParameters.DicUnitConversionFromDocumentKinds[this._documentKind];
                        }
                        else {
                            decNumber = this._reportingRequest.DocumentParameters.UniqueFieldsParameters.DicUnitConversionFromDocumentKinds[Lanlavik.PV.Common.Printing.DocumentKinds.Unknown];
                        }
                        fieldData.Value = decNumber;
                        break;
                    case "Unite_parcelle":
                        // Same rule as the conversion above: the current kind first, then the
                        // Unknown entry, which must exist.
                        if (this._reportingRequest.DocumentParameters.UniqueFieldsParameters.DicPlotUnitFromDocumentKinds.ContainsKey(this._documentKind)) {
                            unitParcelle = this._reportingRequest.DocumentParameters.UniqueFieldsParameters.DicPlotUnitFromDocumentKinds[this._documentKind];
                        }
                        else {
                            unitParcelle = this._reportingRequest.DocumentParameters.UniqueFieldsParameters.DicPlotUnitFromDocumentKinds[Lanlavik.PV.Common.Printing.DocumentKinds.Unknown];
                        }
                        fieldData.Value = unitParcelle;
                        break;
                    case "Conversion_unite_parc_cadastrale":
                        fieldData.Value = this._reportingRequest.DocumentParameters.UniqueFieldsParameters.CadastralPlotUnitConversion;
                        break;
                    case "Unite_parcelle_cadastrale":
                        fieldData.Value = this._reportingRequest.DocumentParameters.UniqueFieldsParameters.CadastralPlotUnit;
                        break;
                    case "Conversion_unite_unite_epandage":
                        fieldData.Value = this._reportingRequest.DocumentParameters.UniqueFieldsParameters.SpreadingUnitUnitConversion;
                        break;
                    case "Unite_unite_epandage":
                        fieldData.Value = this._reportingRequest.DocumentParameters.UniqueFieldsParameters.SpreadingUnitUnit;
                        break;
                    case "Conversion_unite_volume_bouillie":
                        fieldData.Value = this._reportingRequest.DocumentParameters.UniqueFieldsParameters.DrenchVolumeUnitConversion;
                        break;
                    case "Unite_volume_bouillie":
                        fieldData.Value = this._reportingRequest.DocumentParameters.UniqueFieldsParameters.DrenchVolumeUnit;
                        break;
                    case "Format_surface_parcelle":
                        fieldData.Value = this._reportingRequest.DocumentParameters.UniqueFieldsParameters.PlotSurfaceFormatString;
                        break;
                    case "Format_surface_parcelle_cadastrale":
                        fieldData.Value = this._reportingRequest.DocumentParameters.UniqueFieldsParameters.CadastralPlotSurfaceFormatString;
                        break;
                    case "Format_surface_unite_epandage":
                        fieldData.Value = this._reportingRequest.DocumentParameters.UniqueFieldsParameters.SpreadingUnitSurfaceFormatString;
                        break;
                    case "Afficher_num_page":
                        fieldData.Value = this._reportingRequest.DocumentParameters.UniqueFieldsParameters.PageNumberDisplayed;
                        break;
                    case "Nom_exploitation_mono_selection":
                        fieldData.Value = this._reportingRequest.DocumentParameters.UniqueFieldsParameters.UniqueFarmName;
                        break;
                    case "Nom_fichier_import":
                        fieldData.Value = this._reportingRequest.DocumentParameters.UniqueFieldsParameters.ImportFileName;
                        break;
                    case "Statut_import":
                        fieldData.Value = this._reportingRequest.DocumentParameters.UniqueFieldsParameters.ImportStatut;
                        break;
                    case "Nom_import":
                        fieldData.Value = this._reportingRequest.DocumentParameters.UniqueFieldsParameters.ImportName;
                        break;
                    case "Import_multi_selection_fichier":
                        fieldData.Value = this._reportingRequest.DocumentParameters.UniqueFieldsParameters.IsImportMultiSelectedFiles;
                        break;
                    case "Nom_application":
                        // Empty when SetSystemDateTime is 1, otherwise the short title followed by
                        // the version in parentheses, for example "Title (x.y)".
                        if (this._reportingRequest.DocumentParameters.UniqueFieldsParameters.SetSystemDateTime == 1) {
                            fieldData.Value = string.Empty;
                        }
                        else {
                            fieldData.Value = Lanlavik.PV.Common.InformationHelper.GetShortTitle() + " (" + this._reportingRequest.DocumentParameters.UniqueFieldsParameters.ApplicationVersion + ")";
                        }
                        break;
                    case "Lancement_TMC":
                        if (this._reportingRequest.DocumentParameters.UniqueFieldsParameters.IsFromTMCLaunched == 1) {
                            fieldData.Value = 1;
                        }
                        else {
                            fieldData.Value = 0;
                        }
                        break;
                    case "Ligne_cmd_SetSystemDateTime":
                        if (this._reportingRequest.DocumentParameters.UniqueFieldsParameters.SetSystemDateTime == 1) {
                            fieldData.Value = 1;
                        }
                        else {
                            fieldData.Value = 0;
                        }
                        break;
                    case "SAU_Parcelles_principales_selection":
                        fieldData.Value = this._reportingRequest.DocumentParameters.UniqueFieldsParameters.SauSelectionSurface;
                        break;
                    case "Surface_totale_parcelles_selectionnees":
                        fieldData.Value = this._reportingRequest.DocumentParameters.UniqueFieldsParameters.TotalSurfFromPlotsSelected;
                        break;
                    case "Nombre_parcelles_selectionnees":
                        fieldData.Value = this._reportingRequest.DocumentParameters.UniqueFieldsParameters.SelectedPlotNumber;
                        break;
                    case "Nombre_exploitations_selectionnees":
                        fieldData.Value = this._reportingRequest.DocumentParameters.UniqueFieldsParameters.SelectedFarmNumber;
                        break;
                    case "Nom_fichier_export":
                        fieldData.Value = this._reportingRequest.DocumentParameters.UniqueFieldsParameters.ExportFileName;
                        break;
                    case "Statut_export":
                        fieldData.Value = this._reportingRequest.DocumentParameters.UniqueFieldsParameters.ExportStatut;
                        break;
                    case "Nom_export":
                        fieldData.Value = this._reportingRequest.DocumentParameters.UniqueFieldsParameters.ExportName;
                        break;
                    case "Image_Page_titre_fumure":
                        // Each image field loads its bitmap from the embedded resources of the
                        // PV.Res.Unlocalized assembly. A missing resource leaves the field
                        // unchanged rather than setting it to null.
                        Stream stream = Assembly.Load("PV.Res.Unlocalized").GetManifestResourceStream("PV.Res.Unlocalized.Printing.ImagePageDeTitreFumure.bmp");
                        if (stream == null) {
                            break;
                        }
                        fieldData.Value = stream;
                        break;
                    case "Image_CheckVert":
                        Stream stream1 = Assembly.Load("PV.Res.Unlocalized").GetManifestResourceStream("PV.Res.Unlocalized.Printing.CheckVert.bmp");
                        if (stream1 == null) {
                            break;
                        }
                        fieldData.Value = stream1;
                        break;
                    case "Image_CroixRouge":
                        Stream stream2 = Assembly.Load("PV.Res.Unlocalized").GetManifestResourceStream("PV.Res.Unlocalized.Printing.CroixRouge.bmp");
                        if (stream2 == null) {
                            break;
                        }
                        fieldData.Value = stream2;
                        break;
                    case "Picto_Fertilisation":
                        Stream stream3 = Assembly.Load("PV.Res.Unlocalized").GetManifestResourceStream("PV.Res.Unlocalized.Printing.Picto_Fertilisation.bmp");
                        if (stream3 == null) {
                            break;
                        }
                        fieldData.Value = stream3;
                        break;
                    case "Picto_Semis_Plantation":
                        Stream stream4 = Assembly.Load("PV.Res.Unlocalized").GetManifestResourceStream("PV.Res.Unlocalized.Printing.Picto_Semis_Plantation.bmp");
                        if (stream4 == null) {
                            break;
                        }
                        fieldData.Value = stream4;
                        break;
                    case "Picto_Traitement_Phyto":
                        Stream stream5 = Assembly.Load("PV.Res.Unlocalized").GetManifestResourceStream("PV.Res.Unlocalized.Printing.Picto_Traitement_Phyto.bmp");
                        if (stream5 == null) {
                            break;
                        }
                        fieldData.Value = stream5;
                        break;
                    case "Picto_Recolte":
                        Stream stream6 = Assembly.Load("PV.Res.Unlocalized").GetManifestResourceStream("PV.Res.Unlocalized.Printing.Picto_Recolte.bmp");
                        if (stream6 == null) {
                            break;
                        }
                        fieldData.Value = stream6;
                        break;
                    case "Image_Interv_Realisee":
                        Stream stream7 = Assembly.Load("PV.Res.Unlocalized").GetManifestResourceStream("PV.Res.Unlocalized.Printing.Icone_Interv_Realise.bmp");
                        if (stream7 == null) {
                            break;
                        }
                        fieldData.Value = stream7;
                        break;
                    case "Image_Interv_Prevue":
                        Stream stream8 = Assembly.Load("PV.Res.Unlocalized").GetManifestResourceStream("PV.Res.Unlocalized.Printing.Icone_Interv_Prevu.bmp");
                        if (stream8 == null) {
                            break;
                        }
                        fieldData.Value = stream8;
                        break;
                    case "Image_FlecheDiagonaleHautDroite":
                        Stream stream9 = Assembly.Load("PV.Res.Unlocalized").GetManifestResourceStream("PV.Res.Unlocalized.Printing.FlecheDiagonaleHautDroite.bmp");
                        if (stream9 == null) {
                            break;
                        }
                        fieldData.Value = stream9;
                        break;
                    case "Image_FlecheDiagonaleBasDroite":
                        Stream stream10 = Assembly.Load("PV.Res.Unlocalized").GetManifestResourceStream("PV.Res.Unlocalized.Printing.FlecheDiagonaleBasDroite.bmp");
                        if (stream10 == null) {
                            break;
                        }
                        fieldData.Value = stream10;
                        break;
                    case "Image_IconeFlecheBaisseForteIndicateur":
                        Stream stream11 = Assembly.Load("PV.Res.Unlocalized").GetManifestResourceStream("PV.Res.Unlocalized.Printing.IconeFlecheBaisseForteIndicateur.bmp");
                        if (stream11 == null) {
                            break;
                        }
                        fieldData.Value = stream11;
                        break;
                    case "Image_IconeFlecheHausseIndicateur":
                        Stream stream12 = Assembly.Load("PV.Res.Unlocalized").GetManifestResourceStream("PV.Res.Unlocalized.Printing.IconeFlecheHausseIndicateur.bmp");
                        if (stream12 == null) {
                            break;
                        }
                        fieldData.Value = stream12;
                        break;
                    case "Image_IconeFlecheStagnationIndicateur":
                        Stream stream13 = Assembly.Load("PV.Res.Unlocalized").GetManifestResourceStream("PV.Res.Unlocalized.Printing.IconeFlecheStagnationIndicateur.bmp");
                        if (stream13 == null) {
                            break;
                        }
                        fieldData.Value = stream13;
                        break;
                    case "Image_IconeFlecheAugmentation":
                        Stream stream14 = Assembly.Load("PV.Res.Unlocalized").GetManifestResourceStream("PV.Res.Unlocalized.Printing.IconeFlecheAugmentation.bmp");
                        if (stream14 == null) {
                            break;
                        }
                        fieldData.Value = stream14;
                        break;
                    case "Image_IconeFlecheDiminution":
                        Stream stream15 = Assembly.Load("PV.Res.Unlocalized").GetManifestResourceStream("PV.Res.Unlocalized.Printing.IconeFlecheDiminution.bmp");
                        if (stream15 == null) {
                            break;
                        }
                        fieldData.Value = stream15;
                        break;
                    case "Image_IconeFlecheStagnation":
                        Stream stream16 = Assembly.Load("PV.Res.Unlocalized").GetManifestResourceStream("PV.Res.Unlocalized.Printing.IconeFlecheStagnation.bmp");
                        if (stream16 == null) {
                            break;
                        }
                        fieldData.Value = stream16;
                        break;
                    case "Est_une_solution_agri":
                        // Gives 1 when the installed licence's client kind is Agricultural, else
                        // 0.
                        if (Lanlavik.Progiciel.ServiceModel.ServiceContext.Current.InstalledLicence.ClientKind == Lanlavik.Progiciel.Data.Licence.ClientKind.Agricultural) {
                            fieldData.Value = 1;
                        }
                        else {
                            fieldData.Value = 0;
                        }
                        break;
                    case "Activite_Pure":
                        fieldData.Value = this._reportingRequest.DocumentParameters.UniqueFieldsParameters.Activity;
                        break;
                    case "Statut_migration":
                        fieldData.Value = this._reportingRequest.DocumentParameters.UniqueFieldsParameters.MigrationStatut;
                        break;
                    case "Symbole_monnaie":
                        fieldData.Value = this._reportingRequest.DocumentParameters.UniqueFieldsParameters.CurrencySymbol;
                        break;
                    case "Selection_mono_exploitation":
                        fieldData.Value = this._reportingRequest.DocumentParameters.UniqueFieldsParameters.HasOneFarmSelected;
                        break;
                    case "Langue_application":
                        // Two-letter ISO code of the service context's language, for example "fr".
                        fieldData.Value = Lanlavik.Progiciel.ServiceModel.ServiceContext.Current.Language.TwoLetterISOLanguageName;
                        break;
                    case "Pays_application":
                        // The licence country is uppercased with the invariant culture, so
                        // templates compare a fixed case.
                        fieldData.Value = Lanlavik.Progiciel.ServiceModel.ServiceContext.Current.InstalledLicence.Country.ToUpperInvariant();
                        break;
                    case "Selection_interventions_mono_exploitation":
                        fieldData.Value = this._reportingRequest.DocumentParameters.UniqueFieldsParameters.IsActionSelectionHasOneFarm;
                        break;
                    case "Selection_interventions_nom_mono_exploitation":
                        fieldData.Value = this._reportingRequest.DocumentParameters.UniqueFieldsParameters.ActionSelectionUniqueFarmName;
                        break;
                    case "Selection_nom_culture_parcelles":
                        fieldData.Value = this._reportingRequest.DocumentParameters.UniqueFieldsParameters.UniqueCropNameFromPlots;
                        break;
                    case "Selection_interventions_surface":
                        fieldData.Value = this._reportingRequest.DocumentParameters.UniqueFieldsParameters.ActionSelectionSurface;
                        break;
                    case "Selection_interventions_rdt":
                        fieldData.Value = this._reportingRequest.DocumentParameters.UniqueFieldsParameters.ActionSelectionRealizedYield;
                        break;
                    case "Selection_interventions_unite_rdt":
                        fieldData.Value = this._reportingRequest.DocumentParameters.UniqueFieldsParameters.ActionSelectionRealizedYieldUnit;
                        break;
                    case "Selection_interventions_conversion_unite_rdt":
                        fieldData.Value = this._reportingRequest.DocumentParameters.UniqueFieldsParameters.ActionSelectionRealizedYieldUnitConversion;
                        break;
                    case "Selection_interventions_nbre_pieds_reels":
                        fieldData.Value = this._reportingRequest.DocumentParameters.UniqueFieldsParameters.ActionSelectionRealVineFeetNumber;
                        break;
                    // ces UniqueFields contiennent les mêmes valeurs que MapParameters
                    case "Carte_parametre_type_echelle":
                        // Scale kind, grip kind and scale accept any IMapParameters. The later map
                        // fields need the concrete MapParameters class. Without them, the field is
                        // left as it is.
                        IMapParameters mapParameters = this._reportingRequest.DocumentParameters.AdditionalParameters as IMapParameters;
                        if (mapParameters == null) {
                            break;
                        }
                        fieldData.Value = ((int)mapParameters.ViewSettings.ScaleKind);
                        break;
                    case "Carte_parametre_type_emprise":
                        IMapParameters mapParameters1 = this._reportingRequest.DocumentParameters.AdditionalParameters as IMapParameters;
                        if (mapParameters1 == null) {
                            break;
                        }
                        fieldData.Value = ((int)mapParameters1.ViewSettings.MapGripKind);
                        break;
                    case "Carte_parametre_valeur_echelle":
                        IMapParameters mapParameters2 = this._reportingRequest.DocumentParameters.AdditionalParameters as IMapParameters;
                        if (mapParameters2 == null) {
                            break;
                        }
                        fieldData.Value = ((int)mapParameters2.ViewSettings.Scale);
                        break;
                    case "Carte_parametre_titre":
                        MapParameters mapParameters3 = this._reportingRequest.DocumentParameters.AdditionalParameters as MapParameters;
                        if (mapParameters3 == null) {
                            break;
                        }
                        fieldData.Value = mapParameters3.Title;
                        break;
                    case "Carte_parametre_sous_titre":
                        MapParameters mapParameters4 = this._reportingRequest.DocumentParameters.AdditionalParameters as MapParameters;
                        if (mapParameters4 == null) {
                            break;
                        }
                        fieldData.Value = mapParameters4.Subtitle;
                        break;
                    case "Carte_parametre_nom_technicien":
                        MapParameters mapParameters5 = this._reportingRequest.DocumentParameters.AdditionalParameters as MapParameters;
                        if (mapParameters5 == null) {
                            break;
                        }
                        fieldData.Value = mapParameters5.Technician;
                        break;
                    case "Carte_parametre_pagination":
                        MapParameters mapParameters6 = this._reportingRequest.DocumentParameters.AdditionalParameters as MapParameters;
                        if (mapParameters6 == null) {
                            break;
                        }
                        // Map booleans reach the report as int 1 or 0.
                        fieldData.Value = (mapParameters6.HasPaging ? 1 : 0);
                        break;
                    case "Carte_parametre_date_edition":
                        MapParameters mapParameters7 = this._reportingRequest.DocumentParameters.AdditionalParameters as MapParameters;
                        if (mapParameters7 == null) {
                            break;
                        }
                        fieldData.Value = (mapParameters7.HasPrintingDate ? 1 : 0);
                        break;
                    case "Carte_parametre_campagne":
                        MapParameters mapParameters8 = this._reportingRequest.DocumentParameters.AdditionalParameters as MapParameters;
                        if (mapParameters8 == null) {
                            break;
                        }
                        fieldData.Value = (mapParameters8.HasHarvestYear ? 1 : 0);
                        break;
                    case "Carte_parametre_legende":
                        MapParameters mapParameters9 = this._reportingRequest.DocumentParameters.AdditionalParameters as MapParameters;
                        if (mapParameters9 == null) {
                            break;
                        }
                        fieldData.Value = (mapParameters9.HasLegends ? 1 : 0);
                        break;
                    case "SIE_objectif_reglementaire":
                        int sieObjective = 5;
                        if (this._reportingRequest.DocumentParameters.UniqueFieldsParameters.HarvestYear == 2016) {
                            sieObjective = 5;
                        }
                        fieldData.Value = sieObjective;
                        break;
                    case "Selection_avec_methode_Bretagne":
                    case "Selection_avec_methode_Lorraine":
                    case "Selection_avec_methode_Sans_PPF":
                    case "Selection_avec_methode_Nord_France":
                    case "Selection_avec_methode_Prairie":
                    case "Selection_avec_methode_Haute_Normandie":
                    case "Selection_avec_methode_Mais_Sud_Ouest":
                    case "Selection_avec_methode_Cereales_a_pailles":
                    case "Selection_avec_methode_GREN_Bretagne_Prairie":
                    case "Selection_avec_methode_GREN_Bretagne_Derobee":
                    case "Selection_avec_methode_GREN_Bretagne_Grandes_Cultures":
                    case "Selection_avec_methode_GREN_Bretagne_LegIndust":
                    case "Selection_avec_methode_GREN_Bretagne_Forfaitaire":
                    case "Selection_avec_methode_Mais_Rhone_Alpes":
                    case "Selection_avec_methode_Poitou_Charentes":
                    case "Selection_avec_methode_Dose_Forfaitaire":
                        // Every fertilising method field goes through GetUniqueFertiFieldData with
                        // the current grouping id. This needs a grouping list, that is a grouped
                        // run, with the cursor in range.
                        fieldData.Value = GetUniqueFertiFieldData(fieldData.Field.Name, this._groupingConceptIds[this._groupingConceptIdx]);
                        break;
                    case "Gere_culture_inter":
                        fieldData.Value = this._reportingRequest.DocumentParameters.UniqueFieldsParameters.IsUndersownCropsManaged;
                        break;
                    case "Gere_date_fin_inter":
                        fieldData.Value = this._reportingRequest.DocumentParameters.UniqueFieldsParameters.IsActionEndingDateManaged;
                        break;
                    case "Gere_SPE_Fumier":
                        fieldData.Value = this._reportingRequest.DocumentParameters.UniqueFieldsParameters.IsSPEManureManaged;
                        break;
                    case "Gere_SPE_Lisier":
                        fieldData.Value = this._reportingRequest.DocumentParameters.UniqueFieldsParameters.IsSPELiquidManureManaged;
                        break;
                    case "Gere_SPE_Autre":
                        fieldData.Value = this._reportingRequest.DocumentParameters.UniqueFieldsParameters.IsSPEOtherManaged;
                        break;
                    case "Gere_ZNT":
                        fieldData.Value = this._reportingRequest.DocumentParameters.UniqueFieldsParameters.IsZNTManaged;
                        break;
                    case "Gere_Pression_Paturage_Vache_Laitiere":
                        // These booleans are sent as short 1 or 0.
                        fieldData.Value = ((this._reportingRequest.DocumentParameters.UniqueFieldsParameters.IsDairyCowsGrazingPressureManaged) ? (short)1 : (short)0);
                        break;
                    case "Afficher_date_edition":
                        fieldData.Value = ((this._reportingRequest.DocumentParameters.UniqueFieldsParameters.IsPrintingDateDisplayed) ? (short)1 : (short)0);
                        break;
                    case "Gere_concept_Ilot":
                        fieldData.Value = this._reportingRequest.DocumentParameters.UniqueFieldsParameters.IsRightIslet;
                        break;
                    case "Gere_concept_AnalyseDeSol":
                        fieldData.Value = this._reportingRequest.DocumentParameters.UniqueFieldsParameters.IsRightSoilAnalysis;
                        break;
                    case "Gere_concept_Appros":
                        fieldData.Value = this._reportingRequest.DocumentParameters.UniqueFieldsParameters.IsRightSupply;
                        break;
                    case "Gere_concept_Recolte":
                        fieldData.Value = this._reportingRequest.DocumentParameters.UniqueFieldsParameters.IsRightHarvest;
                        break;
                    case "Gere_concept_Proprietaire":
                        fieldData.Value = this._reportingRequest.DocumentParameters.UniqueFieldsParameters.IsRightOwner;
                        break;
                    case "Gere_concept_MainDOeuvre":
                        fieldData.Value = this._reportingRequest.DocumentParameters.UniqueFieldsParameters.IsRightFarmLabor;
                        break;
                    case "Gere_concept_Materiel_exploitation":
                        fieldData.Value = this._reportingRequest.DocumentParameters.UniqueFieldsParameters.IsRightFarmEquipment;
                        break;
                    case "Gere_concept_Materiel_societe":
                        fieldData.Value = this._reportingRequest.DocumentParameters.UniqueFieldsParameters.IsRightCompanyEquipment;
                        break;
                    case "Gere_concept_Tiers":
                        fieldData.Value = this._reportingRequest.DocumentParameters.UniqueFieldsParameters.IsRightExternalThird;
                        break;
                    case "Gere_code_ilot_numerique":
                        fieldData.Value = this._reportingRequest.DocumentParameters.UniqueFieldsParameters.IsNumericIsletCode;
                        break;
                    case "Gere_ilot_etranger":
                        fieldData.Value = this._reportingRequest.DocumentParameters.UniqueFieldsParameters.IsForeignIslet;
                        break;
                    case "Gere_concept_parcelle_fumure":
                        fieldData.Value = this._reportingRequest.DocumentParameters.UniqueFieldsParameters.IsRightFertiPlot;
                        break;
                    case "Gere_module_parcelle_fumure":
                        fieldData.Value = this._reportingRequest.DocumentParameters.UniqueFieldsParameters.IsRightFertiPlotModule;
                        break;
                    case "Gere_economique":
                        fieldData.Value = this._reportingRequest.DocumentParameters.UniqueFieldsParameters.IsEconomic;
                        break;
                    case "Gere_multi_groupe_exploitation":
                        fieldData.Value = this._reportingRequest.DocumentParameters.UniqueFieldsParameters.IsRightMultiFarmGroup;
                        break;
                    case "Gere_multi_exploitation":
                        fieldData.Value = this._reportingRequest.DocumentParameters.UniqueFieldsParameters.IsRightMultiFarm;
                        break;
                    case "Gere_concept_pac":
                        fieldData.Value = this._reportingRequest.DocumentParameters.UniqueFieldsParameters.IsRightPac;
                        break;
                    case "Gere_annexe":
                        // Fields tied to one document family read SpecificParameters when its type
                        // matches and fall back to a fixed value otherwise. The fallbacks are
                        // PeriodKinds.Harvest for period kinds, DateTime.Now for dates,
                        // PricingRuleKinds.Unknown for amount kinds, 1 or 0 for flags, and an
                        // empty string for texts.
                        if (this._reportingRequest.SpecificParameters is WorkSheetDocumentParameters) {
                            fieldData.Value = ((WorkSheetDocumentParameters)
                                        (this._reportingRequest.SpecificParameters)).IsAnnexPrinted;
                        }
                        else {
                            fieldData.Value = 0;
                        }
                        break;
                    case "Stock_appros_type_periode":
                        if (this._reportingRequest.SpecificParameters is StockPriceSupplyDocumentParameters) {
                            fieldData.Value = ((StockPriceSupplyDocumentParameters)
                                            (this._reportingRequest.SpecificParameters)).PeriodKindId;
                        }
                        else {
                            fieldData.Value = (int)PeriodKinds.Harvest;
                        }
                        break;
                    case "Stock_appros_date_debut":
                        if (this._reportingRequest.SpecificParameters is StockPriceSupplyDocumentParameters) {
                            fieldData.Value = ((StockPriceSupplyDocumentParameters)
                                            (this._reportingRequest.SpecificParameters)).StartingDate;
                        }
                        else {
                            // DateTime.Now is read per field, so the start and end defaults can
                            // differ by the time between the two requests.
                            fieldData.Value = DateTime.Now;
                        }
                        break;
                    case "Stock_appros_date_fin":
                        if (this._reportingRequest.SpecificParameters is StockPriceSupplyDocumentParameters) {
                            fieldData.Value = ((StockPriceSupplyDocumentParameters)
                                            (this._reportingRequest.SpecificParameters)).EndingDate;
                        }
                        else {
                            fieldData.Value = DateTime.Now;
                        }
                        break;
                    case "Identifiant_type_montant_marge_economique":
                        if (this._reportingRequest.SpecificParameters is EconomicMarginDocumentParameters) {
                            fieldData.Value = ((EconomicMarginDocumentParameters)
                                            (this._reportingRequest.SpecificParameters)).AmountKindId;
                        }
                        else {
                            fieldData.Value = (int)PricingRuleKinds.Unknown;
                        }
                        break;
                    case "Bilan_Materiel_saut_de_page":
                        if (this._reportingRequest.SpecificParameters is EquipmentReportDocumentParameters) {
                            fieldData.Value = ((EquipmentReportDocumentParameters)
                                            (this._reportingRequest.SpecificParameters)).PageBreak;
                        }
                        else {
                            fieldData.Value = 1;
                        }
                        break;
                    case "Bilan_Materiel_type_periode":
                        if (this._reportingRequest.SpecificParameters is EquipmentReportDocumentParameters) {
                            fieldData.Value = ((EquipmentReportDocumentParameters)
                                            (this._reportingRequest.SpecificParameters)).PeriodKindId;
                        }
                        else {
                            fieldData.Value = (int)PeriodKinds.Harvest;
                        }
                        break;
                    case "Bilan_Materiel_date_debut":
                        if (this._reportingRequest.SpecificParameters is EquipmentReportDocumentParameters) {
                            fieldData.Value = ((EquipmentReportDocumentParameters)
                                            (this._reportingRequest.SpecificParameters)).StartingDate;
                        }
                        else {
                            fieldData.Value = DateTime.Now;
                        }
                        break;
                    case "Bilan_Materiel_date_fin":
                        if (this._reportingRequest.SpecificParameters is EquipmentReportDocumentParameters) {
                            fieldData.Value = ((EquipmentReportDocumentParameters)
                                            (this._reportingRequest.SpecificParameters)).EndingDate;
                        }
                        else {
                            fieldData.Value = DateTime.Now;
                        }
                        break;
                    case "Bilan_MainDOeuvre_saut_de_page":
                        if (this._reportingRequest.SpecificParameters is FarmLaborReportDocumentParameters) {
                            fieldData.Value = ((FarmLaborReportDocumentParameters)
                                            (this._reportingRequest.SpecificParameters)).PageBreak;
                        }
                        else {
                            fieldData.Value = 1;
                        }
                        break;
                    case "Bilan_MainDOeuvre_type_periode":
                        if (this._reportingRequest.SpecificParameters is FarmLaborReportDocumentParameters) {
                            fieldData.Value = ((FarmLaborReportDocumentParameters)
                                            (this._reportingRequest.SpecificParameters)).PeriodKindId;
                        }
                        else {
                            fieldData.Value = (int)PeriodKinds.Harvest;
                        }
                        break;
                    case "Bilan_MainDOeuvre_date_debut":
                        if (this._reportingRequest.SpecificParameters is FarmLaborReportDocumentParameters) {
                            fieldData.Value = ((FarmLaborReportDocumentParameters)
                                            (this._reportingRequest.SpecificParameters)).StartingDate;
                        }
                        else {
                            fieldData.Value = DateTime.Now;
                        }
                        break;
                    case "Bilan_MainDOeuvre_date_fin":
                        if (this._reportingRequest.SpecificParameters is FarmLaborReportDocumentParameters) {
                            fieldData.Value = ((FarmLaborReportDocumentParameters)
                                            (this._reportingRequest.SpecificParameters)).EndingDate;
                        }
                        else {
                            fieldData.Value = DateTime.Now;
                        }
                        break;
                    case "Bilan_MainDOeuvre_AfficherParcelles":
                        if (this._reportingRequest.SpecificParameters is FarmLaborReportDocumentParameters) {
                            if (((FarmLaborReportDocumentParameters)
                                            (this._reportingRequest.SpecificParameters)).DisplayPlots) {
                                fieldData.Value = 1;
                            }
                            else {
                                fieldData.Value = 0;
                            }
                        }
                        else {
                            fieldData.Value = 0;
                        }
                        break;
                    case "Bilan_consommation_type_periode":
                        if (this._reportingRequest.SpecificParameters is ConsumptionReportDocumentParameters) {
                            fieldData.Value = ((ConsumptionReportDocumentParameters)
                                            (this._reportingRequest.SpecificParameters)).PeriodKindId;
                        }
                        else {
                            fieldData.Value = (int)PeriodKinds.Harvest;
                        }
                        break;
                    case "Bilan_consommation_date_debut":
                        if (this._reportingRequest.SpecificParameters is ConsumptionReportDocumentParameters) {
                            fieldData.Value = ((ConsumptionReportDocumentParameters)
                                            (this._reportingRequest.SpecificParameters)).StartingDate;
                        }
                        else {
                            fieldData.Value = DateTime.Now;
                        }
                        break;
                    case "Bilan_consommation_date_fin":
                        if (this._reportingRequest.SpecificParameters is ConsumptionReportDocumentParameters) {
                            fieldData.Value = ((ConsumptionReportDocumentParameters)
                                            (this._reportingRequest.SpecificParameters)).EndingDate;
                        }
                        else {
                            fieldData.Value = DateTime.Now;
                        }
                        break;
                    case "Bilan_consommation_interv_realisee":
                        if (this._reportingRequest.SpecificParameters is ConsumptionReportDocumentParameters) {
                            fieldData.Value = (((ConsumptionReportDocumentParameters)
                                            (this._reportingRequest.SpecificParameters)).IsRealizedAction);
                        }
                        else {
                            fieldData.Value = 1;
                        }
                        break;
                    case "Bilan_consommation_interv_previsionnelle":
                        if (this._reportingRequest.SpecificParameters is ConsumptionReportDocumentParameters) {
                            fieldData.Value = (((ConsumptionReportDocumentParameters)
                                            (this._reportingRequest.SpecificParameters)).IsPlannedAction);
                        }
                        else {
                            fieldData.Value = 1;
                        }
                        break;
                    case "Bilan_consommation_type_cout":
                        if (this._reportingRequest.SpecificParameters is ConsumptionReportDocumentParameters) {
                            fieldData.Value = (((ConsumptionReportDocumentParameters)
                                            (this._reportingRequest.SpecificParameters)).SupplyCostKindId);
                        }
                        else {
                            fieldData.Value = 1;
                        }
                        break;
                    case "Bilan_consommation_affichage_couts":
                        if (this._reportingRequest.SpecificParameters is ConsumptionReportDocumentParameters) {
                            fieldData.Value = (((ConsumptionReportDocumentParameters)
                                            (this._reportingRequest.SpecificParameters)).DisplayCost);
                        }
                        else {
                            fieldData.Value = 1;
                        }
                        break;
                    case "Famille_Itineraire_technique_type_periode":
                        if (this._reportingRequest.SpecificParameters is TechnicalItineraryDocumentParameters) {
                            fieldData.Value = ((TechnicalItineraryDocumentParameters)
                                            (this._reportingRequest.SpecificParameters)).PeriodKindId;
                        }
                        else if (this._reportingRequest.SpecificParameters is ExternalTechnicalItineraryDocumentParameters) {
                            fieldData.Value = ((ExternalTechnicalItineraryDocumentParameters)
                                            (this._reportingRequest.SpecificParameters)).PeriodKindId;
                        }
                        else {
                            fieldData.Value = (int)PeriodKinds.Harvest;
                        }
                        break;
                    case "Famille_Bilan_achats_type_periode":
                        if (this._reportingRequest.SpecificParameters is PurchaseReportDocumentParameters) {
                            fieldData.Value = ((PurchaseReportDocumentParameters)
                                            (this._reportingRequest.SpecificParameters)).PeriodKindId;
                        }
                        else {
                            fieldData.Value = (int)PeriodKinds.Harvest;
                        }
                        break;
                    case "Famille_Bilan_achats_date_debut":
                        if (this._reportingRequest.SpecificParameters is PurchaseReportDocumentParameters) {
                            fieldData.Value = ((PurchaseReportDocumentParameters)
                                            (this._reportingRequest.SpecificParameters)).StartingDate;
                        }
                        else {
                            fieldData.Value = DateTime.Now;
                        }
                        break;
                    case "Famille_Bilan_achats_date_fin":
                        if (this._reportingRequest.SpecificParameters is PurchaseReportDocumentParameters) {
                            fieldData.Value = ((PurchaseReportDocumentParameters)
                                            (this._reportingRequest.SpecificParameters)).EndingDate;
                        }
                        else {
                            fieldData.Value = DateTime.Now;
                        }
                        break;
                    case "Famille_Intervention_identifiant_type_montant":
                        if (this._reportingRequest.SpecificParameters is ActionDocumentParameters) {
                            fieldData.Value = ((ActionDocumentParameters)
                                            (this._reportingRequest.SpecificParameters)).AmountKindId;
                        }
                        else {
                            fieldData.Value = (int)PricingRuleKinds.Unknown;
                        }
                        break;
                    case "Famille_Intervention_identifiant_type_cout_appro":
                        if (this._reportingRequest.SpecificParameters is ActionDocumentParameters) {
                            fieldData.Value = (((ActionDocumentParameters)
                                            (this._reportingRequest.SpecificParameters)).SupplyCostKindId);
                        }
                        else {
                            fieldData.Value = 1;
                        }
                        break;
                    case "Famille_Itineraire_technique_economique_type_periode":
                        if (this._reportingRequest.SpecificParameters is EconomicTechnicalItineraryDocumentParameters) {
                            fieldData.Value = ((EconomicTechnicalItineraryDocumentParameters)
                                            (this._reportingRequest.SpecificParameters)).PeriodKindId;
                        }
                        else {
                            fieldData.Value = (int)PeriodKinds.Harvest;
                        }
                        break;
                    case "Famille_Itineraire_technique_economique_date_debut":
                        if (this._reportingRequest.SpecificParameters is EconomicTechnicalItineraryDocumentParameters) {
                            fieldData.Value = ((EconomicTechnicalItineraryDocumentParameters)
                                            (this._reportingRequest.SpecificParameters)).StartingDate;
                        }
                        else {
                            fieldData.Value = DateTime.Now;
                        }
                        break;
                    case "Famille_Itineraire_technique_economique_date_fin":
                        if (this._reportingRequest.SpecificParameters is EconomicTechnicalItineraryDocumentParameters) {
                            fieldData.Value = ((EconomicTechnicalItineraryDocumentParameters)
                                            (this._reportingRequest.SpecificParameters)).EndingDate;
                        }
                        else {
                            fieldData.Value = DateTime.Now;
                        }
                        break;
                    case "Famille_Itineraire_technique_economique_statut_intervention":
                        if (this._reportingRequest.SpecificParameters is EconomicTechnicalItineraryDocumentParameters) {
                            // prevu et realisee par défaut
                            fieldData.Value = 1;
                            // Encoding: 1 by default, 2 when Realized is selected, and 3 when both
                            // Realized and Prev_For_Real are. Prev_For_Real alone stays 1. Ids are
                            // compared against each enum's string value parsed as an int.
                            List<int> actionStatusIds = ((EconomicTechnicalItineraryDocumentParameters)
                                            (this._reportingRequest.SpecificParameters)).ActionStatusIds;
                            // realisee
                            if ((actionStatusIds.Contains(Convert.ToInt32(EnumHelperPV.StringValueOf(ActionStatuses.Realized), CultureInfo.InvariantCulture)))
                                            && (actionStatusIds.Contains(Convert.ToInt32(EnumHelperPV.StringValueOf(ActionStatuses.Prev_For_Real), CultureInfo.InvariantCulture)))) {
                                fieldData.Value = 3;
                            }
                            else if (actionStatusIds.Contains(Convert.ToInt32(EnumHelperPV.StringValueOf(ActionStatuses.Realized), CultureInfo.InvariantCulture))) {
                                fieldData.Value = 2;
                            }
                        }
                        else {
                            fieldData.Value = 1;
                        }
                        break;
                    case "Famille_Itineraire_technique_economique_identifiant_type_montant":
                        if (this._reportingRequest.SpecificParameters is EconomicTechnicalItineraryDocumentParameters) {
                            fieldData.Value = ((EconomicTechnicalItineraryDocumentParameters)
                                            (this._reportingRequest.SpecificParameters)).AmountKindId;
                        }
                        else {
                            fieldData.Value = (int)PricingRuleKinds.Unknown;
                        }
                        break;
                    case "Famille_Itineraire_technique_economique_identifiant_type_cout_appro":
                        if (this._reportingRequest.SpecificParameters is EconomicTechnicalItineraryDocumentParameters) {
                            fieldData.Value = (((EconomicTechnicalItineraryDocumentParameters)
                                            (this._reportingRequest.SpecificParameters)).SupplyCostKindId);
                        }
                        else if (this._reportingRequest.SpecificParameters is ExternalTechnicalItineraryDocumentParameters) {
                            fieldData.Value = ((ExternalTechnicalItineraryDocumentParameters)
                                            (this._reportingRequest.SpecificParameters)).SupplyCostKindId;
                        }
                        else {
                            fieldData.Value = 1;
                        }
                        break;
                    case "Famille_Comparaison_operation_type_periode":
                        if (this._reportingRequest.SpecificParameters is ComparisonOperationDocumentParameters) {
                            fieldData.Value = ((ComparisonOperationDocumentParameters)
                                            (this._reportingRequest.SpecificParameters)).PeriodKindId;
                        }
                        else {
                            fieldData.Value = (int)PeriodKinds.Harvest;
                        }
                        break;
                    case "Famille_Comparaison_operation_date_debut":
                        if (this._reportingRequest.SpecificParameters is ComparisonOperationDocumentParameters) {
                            fieldData.Value = ((ComparisonOperationDocumentParameters)
                                            (this._reportingRequest.SpecificParameters)).StartingDate;
                        }
                        else {
                            fieldData.Value = DateTime.Now;
                        }
                        break;
                    case "Famille_Comparaison_operation_date_fin":
                        if (this._reportingRequest.SpecificParameters is ComparisonOperationDocumentParameters) {
                            fieldData.Value = ((ComparisonOperationDocumentParameters)
                                            (this._reportingRequest.SpecificParameters)).EndingDate;
                        }
                        else {
                            fieldData.Value = DateTime.Now;
                        }
                        break;
                    case "Famille_Comparaison_operation_identifiant_type_montant":
                        if (this._reportingRequest.SpecificParameters is ComparisonOperationDocumentParameters) {
                            fieldData.Value = ((ComparisonOperationDocumentParameters)
                                            (this._reportingRequest.SpecificParameters)).AmountKindId;
                        }
                        else {
                            fieldData.Value = (int)PricingRuleKinds.Unknown;
                        }
                        break;
                    case "Famille_Comparaison_operation_identifiant_type_cout_appro":
                        if (this._reportingRequest.SpecificParameters is ComparisonOperationDocumentParameters) {
                            fieldData.Value = (((ComparisonOperationDocumentParameters)
                                            (this._reportingRequest.SpecificParameters)).SupplyCostKindId);
                        }
                        else {
                            fieldData.Value = 1;
                        }
                        break;
                    case "Famille_Bilan_ventes_type_periode":
                        if (this._reportingRequest.SpecificParameters is SaleReportDocumentParameters) {
                            fieldData.Value = ((SaleReportDocumentParameters)
                                            (this._reportingRequest.SpecificParameters)).PeriodKindId;
                        }
                        else {
                            fieldData.Value = (int)PeriodKinds.Harvest;
                        }
                        break;
                    case "Famille_Bilan_ventes_date_debut":
                        if (this._reportingRequest.SpecificParameters is SaleReportDocumentParameters) {
                            fieldData.Value = ((SaleReportDocumentParameters)
                                            (this._reportingRequest.SpecificParameters)).StartingDate;
                        }
                        else {
                            fieldData.Value = DateTime.Now;
                        }
                        break;
                    case "Famille_Bilan_ventes_date_fin":
                        if (this._reportingRequest.SpecificParameters is SaleReportDocumentParameters) {
                            fieldData.Value = ((SaleReportDocumentParameters)
                                            (this._reportingRequest.SpecificParameters)).EndingDate;
                        }
                        else {
                            fieldData.Value = DateTime.Now;
                        }
                        break;
                    case "Famille_indicateurs_environnementaux_affiche_seulement_N":
                        if (this._reportingRequest.SpecificParameters is EnvironmentalIndicatorsDocumentParameters) {
                            fieldData.Value = ((EnvironmentalIndicatorsDocumentParameters)
                                            (this._reportingRequest.SpecificParameters)).IsNOnlyDisplay;
                        }
                        else {
                            fieldData.Value = 1;
                        }
                        break;
                    case "Famille_indicateurs_environnementaux_affiche_infos_complementaires":
                        if (this._reportingRequest.SpecificParameters is EnvironmentalIndicatorsDocumentParameters) {
                            fieldData.Value = ((EnvironmentalIndicatorsDocumentParameters)
                                            (this._reportingRequest.SpecificParameters)).IsAdditionalInfosDisplay;
                        }
                        else {
                            fieldData.Value = 1;
                        }
                        break;
                    case "Famille_indicateurs_environnementaux_mode_debug":
                        // Debug mode is 1 only when RuntimeEnvironment equals "TEST" exactly.
                        if (!string.IsNullOrEmpty(ServiceContextPV.RuntimeEnvironment)
                                            && ServiceContextPV.RuntimeEnvironment == "TEST") {
                            fieldData.Value = 1;
                        }
                        else {
                            fieldData.Value = 0;
                        }
                        break;
                    case "Fiche_travail_nom_presta_trvx":
                        if (this._reportingRequest.SpecificParameters is WorkPlanDocumentParameters) {
                            fieldData.Value = ((WorkPlanDocumentParameters)
                                            (this._reportingRequest.SpecificParameters)).LastName;
                        }
                        else {
                            fieldData.Value = string.Empty;
                        }
                        break;
                    case "Fiche_travail_prenom_presta_trvx":
                        if (this._reportingRequest.SpecificParameters is WorkPlanDocumentParameters) {
                            fieldData.Value = ((WorkPlanDocumentParameters)
                                            (this._reportingRequest.SpecificParameters)).FirstName;
                        }
                        else {
                            fieldData.Value = string.Empty;
                        }
                        break;
                    case "Fiche_travail_ville_presta_trvx":
                        if (this._reportingRequest.SpecificParameters is WorkPlanDocumentParameters) {
                            fieldData.Value = ((WorkPlanDocumentParameters)
                                            (this._reportingRequest.SpecificParameters)).City;
                        }
                        else {
                            fieldData.Value = string.Empty;
                        }
                        break;
                    case "Fiche_travail_complementAdresse_presta_trvx":
                        if (this._reportingRequest.SpecificParameters is WorkPlanDocumentParameters) {
                            fieldData.Value = ((WorkPlanDocumentParameters)
                                            (this._reportingRequest.SpecificParameters)).AdressComplement;
                        }
                        else {
                            fieldData.Value = string.Empty;
                        }
                        break;
                    case "Fiche_travail_adresse_presta_trvx":
                        if (this._reportingRequest.SpecificParameters is WorkPlanDocumentParameters) {
                            fieldData.Value = ((WorkPlanDocumentParameters)
                                            (this._reportingRequest.SpecificParameters)).Adress;
                        }
                        else {
                            fieldData.Value = string.Empty;
                        }
                        break;
                    case "Fiche_travail_mobile_presta_trvx":
                        if (this._reportingRequest.SpecificParameters is WorkPlanDocumentParameters) {
                            fieldData.Value = ((WorkPlanDocumentParameters)
                                            (this._reportingRequest.SpecificParameters)).MobilePhone;
                        }
                        else {
                            fieldData.Value = string.Empty;
                        }
                        break;
                    case "Fiche_travail_codePostal_presta_trvx":
                        if (this._reportingRequest.SpecificParameters is WorkPlanDocumentParameters) {
                            fieldData.Value = ((WorkPlanDocumentParameters)
                                            (this._reportingRequest.SpecificParameters)).PostalCode;
                        }
                        else {
                            fieldData.Value = string.Empty;
                        }
                        break;
                    case "Fiche_travail_telephone_presta_trvx":
                        if (this._reportingRequest.SpecificParameters is WorkPlanDocumentParameters) {
                            fieldData.Value = ((WorkPlanDocumentParameters)
                                            (this._reportingRequest.SpecificParameters)).Telephone;
                        }
                        else {
                            fieldData.Value = string.Empty;
                        }
                        break;
                    case "Fiche_travail_numAgrement_presta_trvx":
                        if (this._reportingRequest.SpecificParameters is WorkPlanDocumentParameters) {
                            fieldData.Value = ((WorkPlanDocumentParameters)
                                            (this._reportingRequest.SpecificParameters)).ApprovalNumber;
                        }
                        else {
                            fieldData.Value = string.Empty;
                        }
                        break;
                    case "Fiche_travail_liste_epi":
                        if (this._reportingRequest.SpecificParameters is WorkPlanDocumentParameters) {
                            fieldData.Value = ((WorkPlanDocumentParameters)
                                            (this._reportingRequest.SpecificParameters)).PersonalProtectiveEquipmentInfo;
                        }
                        else {
                            fieldData.Value = string.Empty;
                        }
                        break;
                    case "Famille_Avancement_travaux_type_periode":
                        if (this._reportingRequest.SpecificParameters is OngoingWorkDocumentParameters) {
                            fieldData.Value = ((OngoingWorkDocumentParameters)
                                            (this._reportingRequest.SpecificParameters)).PeriodKindId;
                        }
                        else {
                            fieldData.Value = (int)PeriodKinds.Harvest;
                        }
                        break;
                    case "Famille_Avancement_travaux_date_debut":
                        if (this._reportingRequest.SpecificParameters is OngoingWorkDocumentParameters) {
                            fieldData.Value = ((OngoingWorkDocumentParameters)
                                            (this._reportingRequest.SpecificParameters)).StartingDate;
                        }
                        else {
                            fieldData.Value = DateTime.Now;
                        }
                        break;
                    case "Famille_Avancement_travaux_date_fin":
                        if (this._reportingRequest.SpecificParameters is OngoingWorkDocumentParameters) {
                            fieldData.Value = ((OngoingWorkDocumentParameters)
                                            (this._reportingRequest.SpecificParameters)).EndingDate;
                        }
                        else {
                            fieldData.Value = DateTime.Now;
                        }
                        break;
                    // Two field names share one value. Each of three families uses the same 1, 2,
                    // 3 encoding, and any other family gives 1.
                    case "Parametre_statut_intervention":
                    case "Famille_Itineraire_technique_statut_intervention":
                        if (this._reportingRequest.SpecificParameters is TechnicalItineraryDocumentParameters) {
                            // prevu et realisee par défaut
                            fieldData.Value = 1;
                            List<int> actionStatusIds = ((TechnicalItineraryDocumentParameters)
                                            (this._reportingRequest.SpecificParameters)).ActionStatusIds;
                            // realisee
                            if ((actionStatusIds.Contains(Convert.ToInt32(EnumHelperPV.StringValueOf(ActionStatuses.Realized), CultureInfo.InvariantCulture)))
                                            && (actionStatusIds.Contains(Convert.ToInt32(EnumHelperPV.StringValueOf(ActionStatuses.Prev_For_Real), CultureInfo.InvariantCulture)))) {
                                fieldData.Value = 3;
                            }
                            else if (actionStatusIds.Contains(Convert.ToInt32(EnumHelperPV.StringValueOf(ActionStatuses.Realized), CultureInfo.InvariantCulture))) {
                                fieldData.Value = 2;
                            }
                        }
                        else if (this._reportingRequest.SpecificParameters is RiskExposureDocumentParameters) {
                            // prevu et realisee par défaut
                            fieldData.Value = 1;
                            // realisee
                            if (((RiskExposureDocumentParameters)(this._reportingRequest.SpecificParameters)).IsPlannedAction == 1 &&
                                ((RiskExposureDocumentParameters)(this._reportingRequest.SpecificParameters)).IsRealizedAction == 1) {
                                // Here the flags are compared with 1. Both planned and realized
                                // give 3, realized only gives 2, and anything else keeps 1.
                                fieldData.Value = 3;
                            }
                            else if (((RiskExposureDocumentParameters)(this._reportingRequest.SpecificParameters)).IsRealizedAction == 1) {
                                fieldData.Value = 2;
                            }
                        }
                        else if (this._reportingRequest.SpecificParameters is ExternalTechnicalItineraryDocumentParameters) {
                            // prevu et realisee par défaut
                            fieldData.Value = 1;
                            List<int> actionStatusIds = ((ExternalTechnicalItineraryDocumentParameters)
                                            (this._reportingRequest.SpecificParameters)).ActionStatusIds;
                            // realisee
                            if ((actionStatusIds.Contains(Convert.ToInt32(EnumHelperPV.StringValueOf(ActionStatuses.Realized), CultureInfo.InvariantCulture)))
                                            && (actionStatusIds.Contains(Convert.ToInt32(EnumHelperPV.StringValueOf(ActionStatuses.Prev_For_Real), CultureInfo.InvariantCulture)))) {
                                fieldData.Value = 3;
                            }
                            else if (actionStatusIds.Contains(Convert.ToInt32(EnumHelperPV.StringValueOf(ActionStatuses.Realized), CultureInfo.InvariantCulture))) {
                                fieldData.Value = 2;
                            }
                        }
                        else {
                            fieldData.Value = 1;
                        }
                        break;
                    case "Parametre_periode_date_debut":
                    case "Famille_Itineraire_technique_date_debut":
                        if (this._reportingRequest.SpecificParameters is TechnicalItineraryDocumentParameters) {
                            fieldData.Value = ((TechnicalItineraryDocumentParameters)
                                            (this._reportingRequest.SpecificParameters)).StartingDate;
                        }
                        else if (this._reportingRequest.SpecificParameters is RiskExposureDocumentParameters) {
                            fieldData.Value = ((RiskExposureDocumentParameters)
                                            (this._reportingRequest.SpecificParameters)).StartingDate;
                        }
                        else if (this._reportingRequest.SpecificParameters is ExternalTechnicalItineraryDocumentParameters) {
                            fieldData.Value = ((ExternalTechnicalItineraryDocumentParameters)
                                            (this._reportingRequest.SpecificParameters)).StartingDate;
                        }
                        else {
                            fieldData.Value = DateTime.Now;
                        }
                        break;
                    case "Famille_Itineraire_technique_date_fin":
                    case "Parametre_periode_date_fin":
                        if (this._reportingRequest.SpecificParameters is TechnicalItineraryDocumentParameters) {
                            fieldData.Value = ((TechnicalItineraryDocumentParameters)
                                            (this._reportingRequest.SpecificParameters)).EndingDate;
                        }
                        else if (this._reportingRequest.SpecificParameters is RiskExposureDocumentParameters) {
                            fieldData.Value = ((RiskExposureDocumentParameters)
                                            (this._reportingRequest.SpecificParameters)).EndingDate;
                        }
                        else if (this._reportingRequest.SpecificParameters is ExternalTechnicalItineraryDocumentParameters) {
                            fieldData.Value = ((ExternalTechnicalItineraryDocumentParameters)
                                            (this._reportingRequest.SpecificParameters)).EndingDate;
                        }
                        else {
                            fieldData.Value = DateTime.Now;
                        }
                        break;
                    case "Date_de_fin_donnees_economiques":
                        if (this._reportingRequest.SpecificParameters is EconomicMarginDocumentParameters) {
                            fieldData.Value = ((EconomicMarginDocumentParameters)
                                            (this._reportingRequest.SpecificParameters)).EndDate;
                        }
                        // Other families leave this field unchanged.
                        break;
                    case "Format_decimales_donnees_economiques":
                        // The decimal format depends on the document family; see the helper for
                        // its fallback.
                        fieldData.Value = GetUniqueFields_EconomicalDecimalFormat();
                        break;
                    case "Gere_date_remise_en_paturage":
                        fieldData.Value = ((this._reportingRequest.DocumentParameters.UniqueFieldsParameters.IsGrazingDateManaged) ? (short)1 : (short)0);
                        break;
                    case "Entretien_Materiel_Afficher_Amortis":
                        EquipmentMaintenanceDocumentParameters equipMaintenanceDocParameters = this._reportingRequest.SpecificParameters as EquipmentMaintenanceDocumentParameters;
                        // The as cast gives null for other families, and both display flags then
                        // fall back to short 0.
                        fieldData.Value = (equipMaintenanceDocParameters != null ? equipMaintenanceDocParameters.DisplayDepreciation : (short)0);
                        break;
                    case "Entretien_Materiel_Afficher_Couts":
                        EquipmentMaintenanceDocumentParameters equipMaintenanceDocParameters2 = this._reportingRequest.SpecificParameters as EquipmentMaintenanceDocumentParameters;
                        fieldData.Value = (equipMaintenanceDocParameters2 != null ? equipMaintenanceDocParameters2.DisplayCost : (short)0);
                        break;
                    case "Famille_Itineraire_technique_Afficher_Couts":
                        ExternalTechnicalItineraryDocumentParameters externalTechItiParams = this._reportingRequest.SpecificParameters as ExternalTechnicalItineraryDocumentParameters;
                        fieldData.Value = (externalTechItiParams != null && externalTechItiParams.IsCostDisplayed ? (short)1 : (short)0);
                        break;
                    case "Entretien_Materiel_Type_Periode":
                        EquipmentMaintenanceDocumentParameters equipMaintenanceDocParameters3 = this._reportingRequest.SpecificParameters as EquipmentMaintenanceDocumentParameters;
                        fieldData.Value = (equipMaintenanceDocParameters3 == null ? (int)PeriodKinds.Harvest : equipMaintenanceDocParameters3.PeriodKindId);
                        break;
                    case "Entretien_Materiel_Date_Debut":
                        EquipmentMaintenanceDocumentParameters equipMaintenanceDocParameters4 = this._reportingRequest.SpecificParameters as EquipmentMaintenanceDocumentParameters;
                        fieldData.Value = (equipMaintenanceDocParameters4 != null ? equipMaintenanceDocParameters4.StartingDate : DateTime.Now);
                        break;
                    case "Entretien_Materiel_Date_Fin":
                        EquipmentMaintenanceDocumentParameters equipMaintenanceDocParameters5 = this._reportingRequest.SpecificParameters as EquipmentMaintenanceDocumentParameters;
                        fieldData.Value = (equipMaintenanceDocParameters5 != null ? equipMaintenanceDocParameters5.EndingDate : DateTime.Now);
                        break;
                    case "Respect_Etiquette_appros":
                        if (this._reportingRequest.SpecificParameters is CanadaGAPDocumentParameters) {
                            fieldData.Value = ((CanadaGAPDocumentParameters)
                                            (this._reportingRequest.SpecificParameters)).RespectSupplyLabel;
                        }
                        else {
                            fieldData.Value = 1;
                        }
                        break;
                    case "SuissBilanz_Previsionnel":
                        // Gives 1 only for PERDocumentParameters with IsProvisional true. Null
                        // parameters, another type, or false give 0.
                        fieldData.Value = ((this._reportingRequest.SpecificParameters as global::PV.Engine.Entities.Printing.DocumentKinds.FarmSelection.EnvironmentalIndicators.PERDocumentParameters)?.IsProvisional == true ? 1 : 0);
                        break;
                }
            }
        }
        
        /// <summary>
        /// Returns whether a fertilising method applies. When the dictionary has an entry for the
        /// grouping id, the result is 1 or 0 from the codes listed there. Otherwise it is the
        /// matching Has...FertiPlot value of the whole selection, returned as is. An unlisted name
        /// returns 0.
        /// </summary>
        public short GetUniqueFertiFieldData(string fieldDataName, Guid groupingConceptId) {
            List<string> dicListMethodCode;
            short returnedParameters = 0;
            switch(fieldDataName) {
                case "Selection_avec_methode_Nord_France":
                    // These cases need DicFertiFormulaFromFarmId to be non-null; only the
                    // Dose_Forfaitaire case also accepts a null or empty dictionary.
                    if (this._reportingRequest.DocumentParameters.UniqueFieldsParameters.DicFertiFormulaFromFarmId.ContainsKey(groupingConceptId)) {
                        dicListMethodCode = this._reportingRequest.DocumentParameters.UniqueFieldsParameters.DicFertiFormulaFromFarmId[groupingConceptId];
                        if (dicListMethodCode.Contains(Lanlavik.PV.Common.Fertilizing.FertiMethodCode.NF)) {
                            returnedParameters = 1;
                        }
                        else {
                            returnedParameters = 0;
                        }
                    }
                    else {
                        returnedParameters = this._reportingRequest.DocumentParameters.UniqueFieldsParameters.HasNFFertiPlot;
                    }
                    break;
                case "Selection_avec_methode_Bretagne":
                    if (this._reportingRequest.DocumentParameters.UniqueFieldsParameters.DicFertiFormulaFromFarmId.ContainsKey(groupingConceptId)) {
                        dicListMethodCode = this._reportingRequest.DocumentParameters.UniqueFieldsParameters.DicFertiFormulaFromFarmId[groupingConceptId];
                        if (dicListMethodCode.Contains(Lanlavik.PV.Common.Fertilizing.FertiMethodCode.BRET)) {
                            returnedParameters = 1;
                        }
                        else {
                            returnedParameters = 0;
                        }
                    }
                    else {
                        returnedParameters = this._reportingRequest.DocumentParameters.UniqueFieldsParameters.HasBRETFertiPlot;
                    }
                    break;
                case "Selection_avec_methode_GREN_Bretagne_Grandes_Cultures":
                    if (this._reportingRequest.DocumentParameters.UniqueFieldsParameters.DicFertiFormulaFromFarmId.ContainsKey(groupingConceptId)) {
                        dicListMethodCode = this._reportingRequest.DocumentParameters.UniqueFieldsParameters.DicFertiFormulaFromFarmId[groupingConceptId];
                        if (dicListMethodCode.Contains(Lanlavik.PV.Common.Fertilizing.FertiMethodCode.GBRET_GC)) {
                            returnedParameters = 1;
                        }
                        else {
                            returnedParameters = 0;
                        }
                    }
                    else {
                        returnedParameters = this._reportingRequest.DocumentParameters.UniqueFieldsParameters.HasGBRETGCFertiPlot;
                    }
                    break;
                case "Selection_avec_methode_GREN_Bretagne_Prairie":
                    if (this._reportingRequest.DocumentParameters.UniqueFieldsParameters.DicFertiFormulaFromFarmId.ContainsKey(groupingConceptId)) {
                        dicListMethodCode = this._reportingRequest.DocumentParameters.UniqueFieldsParameters.DicFertiFormulaFromFarmId[groupingConceptId];
                        if (dicListMethodCode.Contains(Lanlavik.PV.Common.Fertilizing.FertiMethodCode.GBRET_PRAIRIE)) {
                            returnedParameters = 1;
                        }
                        else {
                            returnedParameters = 0;
                        }
                    }
                    else {
                        returnedParameters = this._reportingRequest.DocumentParameters.UniqueFieldsParameters.HasGBRETPrairieFertiPlot;
                    }
                    break;
                case "Selection_avec_methode_GREN_Bretagne_LegIndust":
                    if (this._reportingRequest.DocumentParameters.UniqueFieldsParameters.DicFertiFormulaFromFarmId.ContainsKey(groupingConceptId)) {
                        dicListMethodCode = this._reportingRequest.DocumentParameters.UniqueFieldsParameters.DicFertiFormulaFromFarmId[groupingConceptId];
                        if (dicListMethodCode.Contains(Lanlavik.PV.Common.Fertilizing.FertiMethodCode.GBRET_LEGINDUST)) {
                            returnedParameters = 1;
                        }
                        else {
                            returnedParameters = 0;
                        }
                    }
                    else {
                        returnedParameters = this._reportingRequest.DocumentParameters.UniqueFieldsParameters.HasGBRETLegIndusFertiPlot;
                    }
                    break;
                case "Selection_avec_methode_GREN_Bretagne_Forfaitaire":
                    if (this._reportingRequest.DocumentParameters.UniqueFieldsParameters.DicFertiFormulaFromFarmId.ContainsKey(groupingConceptId)) {
                        dicListMethodCode = this._reportingRequest.DocumentParameters.UniqueFieldsParameters.DicFertiFormulaFromFarmId[groupingConceptId];
                        if (dicListMethodCode.Contains(Lanlavik.PV.Common.Fertilizing.FertiMethodCode.GBRET_FORFAITAIRE)) {
                            returnedParameters = 1;
                        }
                        else {
                            returnedParameters = 0;
                        }
                    }
                    else {
                        returnedParameters = this._reportingRequest.DocumentParameters.UniqueFieldsParameters.HasGBRETForfaitaireFertiPlot;
                    }
                    break;
                case "Selection_avec_methode_GREN_Bretagne_Derobee":
                    if (this._reportingRequest.DocumentParameters.UniqueFieldsParameters.DicFertiFormulaFromFarmId.ContainsKey(groupingConceptId)) {
                        dicListMethodCode = this._reportingRequest.DocumentParameters.UniqueFieldsParameters.DicFertiFormulaFromFarmId[groupingConceptId];
                        // Same rule as the other methods, written as a conditional expression.
                        returnedParameters = (short)(dicListMethodCode.Contains(Lanlavik.PV.Common.Fertilizing.FertiMethodCode.GBRET_DEROBEE) ? 1 : 0);
                    }
                    else {
                        returnedParameters = this._reportingRequest.DocumentParameters.UniqueFieldsParameters.HasGBRETDerobeeFertiPlot;
                    }
                    break;
                case "Selection_avec_methode_Haute_Normandie":
                    if (this._reportingRequest.DocumentParameters.UniqueFieldsParameters.DicFertiFormulaFromFarmId.ContainsKey(groupingConceptId)) {
                        dicListMethodCode = this._reportingRequest.DocumentParameters.UniqueFieldsParameters.DicFertiFormulaFromFarmId[groupingConceptId];
                        if (dicListMethodCode.Contains(Lanlavik.PV.Common.Fertilizing.FertiMethodCode.HNORMANDIE)) {
                            returnedParameters = 1;
                        }
                        else {
                            returnedParameters = 0;
                        }
                    }
                    else {
                        returnedParameters = this._reportingRequest.DocumentParameters.UniqueFieldsParameters.HasHNORMANDIEFertiPlot;
                    }
                    break;
                case "Selection_avec_methode_Cereales_a_pailles":
                    if (this._reportingRequest.DocumentParameters.UniqueFieldsParameters.DicFertiFormulaFromFarmId.ContainsKey(groupingConceptId)) {
                        dicListMethodCode = this._reportingRequest.DocumentParameters.UniqueFieldsParameters.DicFertiFormulaFromFarmId[groupingConceptId];
                        if (dicListMethodCode.Contains(Lanlavik.PV.Common.Fertilizing.FertiMethodCode.CAPSW)) {
                            returnedParameters = 1;
                        }
                        else {
                            returnedParameters = 0;
                        }
                    }
                    else {
                        returnedParameters = this._reportingRequest.DocumentParameters.UniqueFieldsParameters.HasCAPSWFertiPlot;
                    }
                    break;
                case "Selection_avec_methode_Mais_Sud_Ouest":
                    if (this._reportingRequest.DocumentParameters.UniqueFieldsParameters.DicFertiFormulaFromFarmId.ContainsKey(groupingConceptId)) {
                        dicListMethodCode = this._reportingRequest.DocumentParameters.UniqueFieldsParameters.DicFertiFormulaFromFarmId[groupingConceptId];
                        if (dicListMethodCode.Contains(Lanlavik.PV.Common.Fertilizing.FertiMethodCode.MSW)) {
                            returnedParameters = 1;
                        }
                        else {
                            returnedParameters = 0;
                        }
                    }
                    else {
                        returnedParameters = this._reportingRequest.DocumentParameters.UniqueFieldsParameters.HasMSWFertiPlot;
                    }
                    break;
                case "Selection_avec_methode_Lorraine":
                    if (this._reportingRequest.DocumentParameters.UniqueFieldsParameters.DicFertiFormulaFromFarmId.ContainsKey(groupingConceptId)) {
                        dicListMethodCode = this._reportingRequest.DocumentParameters.UniqueFieldsParameters.DicFertiFormulaFromFarmId[groupingConceptId];
                        if (dicListMethodCode.Contains(Lanlavik.PV.Common.Fertilizing.FertiMethodCode.LOR)) {
                            returnedParameters = 1;
                        }
                        else {
                            returnedParameters = 0;
                        }
                    }
                    else {
                        returnedParameters = this._reportingRequest.DocumentParameters.UniqueFieldsParameters.HasLORFertiPlot;
                    }
                    break;
                case "Selection_avec_methode_Mais_Rhone_Alpes":
                    if (this._reportingRequest.DocumentParameters.UniqueFieldsParameters.DicFertiFormulaFromFarmId.ContainsKey(groupingConceptId)) {
                        dicListMethodCode = this._reportingRequest.DocumentParameters.UniqueFieldsParameters.DicFertiFormulaFromFarmId[groupingConceptId];
                        if (dicListMethodCode.Contains(Lanlavik.PV.Common.Fertilizing.FertiMethodCode.MRA)) {
                            returnedParameters = 1;
                        }
                        else {
                            returnedParameters = 0;
                        }
                    }
                    else {
                        returnedParameters = this._reportingRequest.DocumentParameters.UniqueFieldsParameters.HasMRAFertiPlot;
                    }
                    break;
                case "Selection_avec_methode_Poitou_Charentes":
                    if (this._reportingRequest.DocumentParameters.UniqueFieldsParameters.DicFertiFormulaFromFarmId.ContainsKey(groupingConceptId)) {
                        dicListMethodCode = this._reportingRequest.DocumentParameters.UniqueFieldsParameters.DicFertiFormulaFromFarmId[groupingConceptId];
                        if (dicListMethodCode.Contains(Lanlavik.PV.Common.Fertilizing.FertiMethodCode.PCN)) {
                            returnedParameters = 1;
                        }
                        else {
                            returnedParameters = 0;
                        }
                    }
                    else {
                        returnedParameters = this._reportingRequest.DocumentParameters.UniqueFieldsParameters.HasPCNFertiPlot;
                    }
                    break;
                case "Selection_avec_methode_Prairie":
                    if (this._reportingRequest.DocumentParameters.UniqueFieldsParameters.DicFertiFormulaFromFarmId.ContainsKey(groupingConceptId)) {
                        dicListMethodCode = this._reportingRequest.DocumentParameters.UniqueFieldsParameters.DicFertiFormulaFromFarmId[groupingConceptId];
                        // si methode
                        if (dicListMethodCode.Contains(Lanlavik.PV.Common.Fertilizing.FertiMethodCode.CAUPrairieBret) ||
                                        dicListMethodCode.Contains(Lanlavik.PV.Common.Fertilizing.FertiMethodCode.CAUPrairieCER) ||
                                        dicListMethodCode.Contains(Lanlavik.PV.Common.Fertilizing.FertiMethodCode.CAUPrairieGE) ||
                                        dicListMethodCode.Contains(Lanlavik.PV.Common.Fertilizing.FertiMethodCode.CAUPrairieLor) ||
                                        dicListMethodCode.Contains(Lanlavik.PV.Common.Fertilizing.FertiMethodCode.CAUPrairieMC) ||
                                        dicListMethodCode.Contains(Lanlavik.PV.Common.Fertilizing.FertiMethodCode.CAUPrairieNSNPC)) {
                            returnedParameters = 1;
                        }
                        else {
                            returnedParameters = 0;
                        }
                    }
                    else {
                        returnedParameters = this._reportingRequest.DocumentParameters.UniqueFieldsParameters.HasCAUPrairieFertiPlot;
                    }
                    break;
                case "Selection_avec_methode_Sans_PPF":
                    if (this._reportingRequest.DocumentParameters.UniqueFieldsParameters.DicFertiFormulaFromFarmId.ContainsKey(groupingConceptId)) {
                        dicListMethodCode = this._reportingRequest.DocumentParameters.UniqueFieldsParameters.DicFertiFormulaFromFarmId[groupingConceptId];
                        if (dicListMethodCode.Contains(Lanlavik.PV.Common.Fertilizing.FertiMethodCode.UnknownMethod)) {
                            returnedParameters = 1;
                        }
                        else {
                            returnedParameters = 0;
                        }
                    }
                    else {
                        returnedParameters = this._reportingRequest.DocumentParameters.UniqueFieldsParameters.HasPlotWithoutFertiPlot;
                    }
                    break;
                case "Selection_avec_methode_Dose_Forfaitaire":
                    if (this._reportingRequest.DocumentParameters.UniqueFieldsParameters.DicFertiFormulaFromFarmId != null && this._reportingRequest.DocumentParameters.UniqueFieldsParameters.DicFertiFormulaFromFarmId.Count > 0 &&
                                        this._reportingRequest.DocumentParameters.UniqueFieldsParameters.DicFertiFormulaFromFarmId.ContainsKey(groupingConceptId)) {
                        dicListMethodCode = this._reportingRequest.DocumentParameters.UniqueFieldsParameters.DicFertiFormulaFromFarmId[groupingConceptId];
                        // Any one of three flat-rate codes counts; for example, a list holding
                        // only Autre_F gives 1.
                        if (dicListMethodCode.Contains(Lanlavik.PV.Common.Fertilizing.FertiMethodCode.Forfaitaire) ||
                                        dicListMethodCode.Contains(Lanlavik.PV.Common.Fertilizing.FertiMethodCode.Autre_F) ||
                                        dicListMethodCode.Contains(Lanlavik.PV.Common.Fertilizing.FertiMethodCode.ForfaitaireBRET)) {
                            returnedParameters = 1;
                        }
                        else {
                            returnedParameters = 0;
                        }
                    }
                    else {
                        returnedParameters = this._reportingRequest.DocumentParameters.UniqueFieldsParameters.HasAutreFFertiPlot;
                    }
                    break;
            }
            return returnedParameters;
        }
        
        /// <returns>0, 1 ou 2</returns>
        private object GetUniqueFields_EconomicalDecimalFormat() {
            object returnedParameters = null;
            // The first matching family supplies its DecimalFormatId as the enum's string value.
            if (this._reportingRequest.SpecificParameters is EconomicMarginDocumentParameters) {
                returnedParameters = Lanlavik.PV.Common.EnumHelperPV.StringValueOf(((EconomicMarginDocumentParameters)
                                            (this._reportingRequest.SpecificParameters)).DecimalFormatId);
            }
            else if (this._reportingRequest.SpecificParameters is ActionDocumentParameters) {
                returnedParameters = Lanlavik.PV.Common.EnumHelperPV.StringValueOf(((ActionDocumentParameters)
                                            (this._reportingRequest.SpecificParameters)).DecimalFormatId);
            }
            else if (this._reportingRequest.SpecificParameters is EconomicTechnicalItineraryDocumentParameters) {
                returnedParameters = Lanlavik.PV.Common.EnumHelperPV.StringValueOf(((EconomicTechnicalItineraryDocumentParameters)
                                            (this._reportingRequest.SpecificParameters)).DecimalFormatId);
            }
            else if (this._reportingRequest.SpecificParameters is ComparisonOperationDocumentParameters) {
                returnedParameters = Lanlavik.PV.Common.EnumHelperPV.StringValueOf(((ComparisonOperationDocumentParameters)
                                            (this._reportingRequest.SpecificParameters)).DecimalFormatId);
            }
            else if (FunctionManagerServerHelper.GetSolutionActivityKinds(true).Any(item => item.Code != EnumHelperPV.StringValueOf(ActivityKinds.FarmCount) 
                                            && item.Code != EnumHelperPV.StringValueOf(ActivityKinds.ActionOrder))) {
                returnedParameters = 2;
            }
            return returnedParameters;
        }
        
        /// <summary>
        /// Forwards to the request in the field at call time. NeedReport may have replaced that
        /// request since GetDocumentData attached this handler.
        /// </summary>
        private void RequestBehaviour_NeedIterationDataDB(object sender, NeedIterationDataEventArgs e) {
            this._reportingRequest.NeedIterationData(sender, e);
        }
        
        // Contient les données disponible quelque soit le document pour être utilisé par les rapports (NeedUniqueFieldsData)
        private Lanlavik.Data.BusinessResult InitReportingServiceUniqueFields(DocumentParametersBase documentParametersBase) {
            // DateDemand is taken once per call, so every report of the same call prints the same
            // date.
            documentParametersBase.UniqueFieldsParameters.DateDemand = DateTime.Now;
            Lanlavik.Data.BusinessResult<string> thirdName = Lanlavik.PV.Common.PVContextService.GetCurrentThirdName(null);
            // The name is used whether or not the lookup succeeded. The returned result carries
            // any violation to GetDocumentData, which merges it into Br.
            documentParametersBase.UniqueFieldsParameters.UserName = thirdName.Value;
            return thirdName;
        }
        
        private void DocumentRequest_DataTimeout(object sender, Lanlavik.Reporting.Data.DataTimeoutEventArgs e) {
            // Forwards to the request current at the moment of the timeout.
            this._reportingRequest.DataTimeout(sender, e);
        }
        
        private void DocumentRequest_DataSizeOut(object sender, Lanlavik.Reporting.Data.DataSizeOutEventArgs e) {
            // Forwards to the request current at the moment the size limit is reached.
            this._reportingRequest.DataSizeOut(sender, e);
        }
        
        // On a besoin de tous les Id du concept ->on ordonne par Id au moment de l'initialisation des parcelles
        private void InitGroupingConceptIds() {
            SelectedConceptParameters selectedConceptParameters;
            Lanlavik.Data.BusinessResult br = new Lanlavik.Data.BusinessResult();
            List<Guid> allGroupingIds = new List<Guid>();
            List<Guid> groupingConceptIds;
            ReportConceptKinds groupingConceptKinds = this._documentParametersBase.GroupingConcept;
            this._groupingConceptIdsDictionary = new Dictionary<ReportConceptKinds, List<Guid>>();
            foreach (ReportConceptKinds conceptKind in this._documentParametersBase.SelectedConceptDictionary.Keys) {
                this._documentParametersBase.SelectedConceptDictionary.TryGetValue(conceptKind, out selectedConceptParameters);
                // For each selected concept kind, the factory maps its selected ids to ids of the
                // grouping concept.
                groupingConceptIds = ReportingFactory.GetGroupingConceptIds(groupingConceptKinds, conceptKind, selectedConceptParameters.SelectedIds, this._documentParametersBase);
                SelectedConceptParameters selectedConceptParametersGroupingConcept;
                // Plot grouping fallback: when another kind yields no plot ids but plots are
                // selected, the selected plots are used in its place.
                if (this._documentParametersBase.IsGrouped == 1 && groupingConceptKinds == ReportConceptKinds.Plot && groupingConceptKinds != conceptKind && groupingConceptIds.Count == 0 &&
                                this._documentParametersBase.SelectedConceptDictionary.TryGetValue(groupingConceptKinds, out selectedConceptParametersGroupingConcept)) {
                    groupingConceptIds.AddRange(selectedConceptParametersGroupingConcept.SelectedIds);
                }
                // The list is stored as a deep copy and also added to the union, so the union's
                // later changes do not reach the dictionary.
                if (groupingConceptIds != null) {
                    allGroupingIds.AddRange(groupingConceptIds);
                    this._groupingConceptIdsDictionary.Add(conceptKind, groupingConceptIds.DeepCopy());
                }
            }
            // Example: A → [G1, G2] and B → [G2, G3] give [G1, G2, G3] before the factory sorts
            // them for the grouping concept kind.
            allGroupingIds = allGroupingIds.Select(item => item).Distinct().ToList();
            // The factory's order sets the order in which the groups are printed.
            allGroupingIds = ReportingFactory.SortGroupingConceptIds(groupingConceptKinds, allGroupingIds, br);
            this._groupingConceptIds = allGroupingIds;
        }
    }
}
