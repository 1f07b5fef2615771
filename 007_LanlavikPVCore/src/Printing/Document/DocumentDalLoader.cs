/*
 * Loads printable documents for the current domain and the vendor domain, attaches their linked
 * reports and visibility flags, and returns them through a shared BusinessResult. Execute drives
 * the sequence: it checks the filter, runs the document query and drops documents the rights check
 * rejects, then loads and rights-filters reports, then applies visibility. Each step works on the
 * collection held in _documents and merges its errors into the BusinessResult given to the
 * constructor, which also backs the data session. The vendor domain id and the function manager
 * are fetched once and cached. The session is committed only by an explicit Dispose after a
 * successful run.
 */
using Lanlavik.Data;
using Lanlavik.Data.SqlClient;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Printing.Document;
using Lanlavik.PV.Common.Printing.Report;
using Lanlavik.PV.Common.Right;
using Lanlavik.PV.Common.Sync;
using Lanlavik.PV.Core.Right;
using Lanlavik.Rights;
using System;
using System.Linq;

namespace Lanlavik.PV.Core.Printing.Document
{
    public class DocumentDalLoader : IDisposable
    {
        #region Field members
        /// <summary>
        /// Set by Execute and read by every check, build, read and filter method, so none of them
        /// may run before Execute.
        /// </summary>
        DocumentFilter _documentFilter;
        DataAccessSession<SqlDataExceptionHandlerDocument> _session;
        /// <summary>
        /// Null until GetLanlavikDomain first runs; it then holds the vendor domain id for every
        /// later query and domain comparison.
        /// </summary>
        int? _lanlavikDomain;
        /// <summary>
        /// Null until the first rights filter needs it, then shared by FilterDocuments and every
        /// FilterReport iteration.
        /// </summary>
        FunctionManager _functionManager;

        /// <summary>
        /// Stays null if the document reader reports violations; otherwise it is the collection
        /// that later steps trim and enrich.
        /// </summary>
        DocumentCollection _documents;
        #endregion

        #region Properties
        /// <summary>
        /// The same instance the session was built with, so session errors and loader errors land
        /// in one result. Value is assigned only at the end of Execute.
        /// </summary>
        public BusinessResult<DocumentCollection> BusinessResult { get; private set; }
        public Progiciel.Data.Connect Connect
        {
            get
            {
                // The as cast yields null when the session's connection is another type;
                // GetFunctionManager passes this value to the rights service.
                return _session.Connection as Progiciel.Data.Connect;
            }
        }
        #endregion

        #region Constructor/Destructor members
        /// <summary>
        /// Initializes a new instance of DocumentDalLoader class.
        /// </summary>
        /// <param name="connect"></param>
        /// <param name="br"></param>
        public DocumentDalLoader(Progiciel.Data.Connect connect, BusinessResult<DocumentCollection> br)
        {
            // The session receives br as well, so its failures turn IsSuccess false and stop the
            // commit in Dispose.
            _session = new DataAccessSession<SqlDataExceptionHandlerDocument>(connect, br);

            BusinessResult = br;
        }

        /// <summary>
        /// Finalize class DocumentDalLoader.
        /// </summary>
        ~DocumentDalLoader()
        {
            // Passing false means the finalizer neither completes nor disposes the session; it
            // only drops the reference.
            Dispose(false);
        }
        #endregion

        #region IDisposable members
        /// <summary>
        /// The session is completed and disposed only on an explicit Dispose, completed only while
        /// BusinessResult is successful; setting it to null makes a second call do nothing.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (_session != null)
            {
                if (disposing && BusinessResult.IsSuccess)
                {
                    _session.Complete();
                }

                if (disposing)
                {
                    _session.Dispose();
                }

                _session = null;
            }
        }

        /// <summary>
        /// Dispose this object.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            // Cleanup has already run, so the finalizer is suppressed.
            GC.SuppressFinalize(this);
        }
        #endregion

        #region Get functions
        private int GetLanlavikDomain()
        {
            // The cache means the domain service is called once per loader, even though each of
            // the three queries and every row's Lanlavik/Custumer test asks for it.
            if (_lanlavikDomain != null)
                return _lanlavikDomain.Value;
            else
            {
                BusinessResult result;
                _lanlavikDomain = PVContextService.GetLanlavikDomain(out result);
                // Lookup errors are merged so they reach the caller and block the commit.
                BusinessResult.Merge(result);

                return _lanlavikDomain.Value;
            }
        }

        private FunctionManager GetFunctionManager()
        {
            if (_functionManager != null)
                return _functionManager;

            // One FunctionManager is fetched and reused, so the rights lookups for documents and
            // for each document's reports do not refetch functions.
            _functionManager = ComputeRightDalService.GetFunctions(this.Connect, this.BusinessResult, false);
            return _functionManager;
        }
        #endregion

        public void Execute(DocumentFilter documentFilter)
        {
            _documentFilter = documentFilter;

            // Runs first because every later step dereferences _documentFilter.
            CheckParameter();
            LoadDocuments();
            // An early return leaves BusinessResult.Value unassigned, so callers see the errors
            // without a partial collection.
            if (!BusinessResult.IsSuccess)
                return;
            LoadReports();
            if (!BusinessResult.IsSuccess)
                return;
            // Nothing checks IsSuccess after this step, so Value is assigned whenever the
            // documents and reports loaded successfully.
            LoadDocumentVisibility();

            BusinessResult.Value = _documents;
        }

        #region Check functions
        void CheckParameter()
        {
            ParameterHelper.CheckNullParameter(_documentFilter, "DocumentFilter");
            // This tests the SyncFilterInfo bit, while the query builders and ReadReport compare
            // the whole value for equality, so a value combining that bit with other flags passes
            // this check but takes the full-column paths.
            SyncSqlQueryService.CheckSyncNullParameter((_documentFilter.FilterInfoLevels & FilterInfoLevels.SyncFilterInfo) == FilterInfoLevels.SyncFilterInfo);
        }
        #endregion

        #region Load functions
        /// <summary>
        /// Charge les documents selon le filtre. 
        /// </summary>
        void LoadDocuments()
        {
            string query = BuildLoadDocumentQuery();
            using (var command = _session.CreateSqlCommand(query))
            {
                command.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());
                command.SetParam("@LanlavikDomainId", GetLanlavikDomain());
                // The query text keeps its @SELECT, @FROM and @WHERE markers, so it goes through
                // CompleteQuery with the table name, the key column and the filter before it is
                // executed.
                SqlQueryService.CompleteQuery(command, "PV.Document", "Id", _documentFilter);

                using (var dataReader = command.ExecuteReader())
                {
                    // Rows are read only when no violations exist; otherwise _documents keeps its
                    // earlier value, which is null on a first run.
                    if (!BusinessResult.HasViolations())
                    {
                        _documents = ReadDocuments(dataReader);
                    }
                }

                // This runs even when no rows were read, which is why FilterDocuments guards
                // against a null collection.
                FilterDocuments();
            }
        }

        /// <summary>
        /// Charge les visibilités des documents.
        /// </summary>
        void LoadDocumentVisibility()
        {
            // Current-domain visibility rows win, and vendor-domain rows are used only for
            // documents with no current-domain row. Example: document A with rows in both domains
            // takes the current domain's IsVisible, and document B with only a vendor row takes
            // that row's value.
            string query = @"SELECT PV.DocumentVisibility.IsVisible,
                                                PV.DocumentVisibility.DocumentTaskPVId as DocumentId
	                                            from PV.DocumentVisibility
	                                            where DocumentTaskPVId IN (SELECT Id FROM @DocumentIds) and DomainId = @DomainId
                                            UNION
	                                            SELECT 
	                                            PV.DocumentVisibility.IsVisible,
                                                PV.DocumentVisibility.DocumentTaskPVId as DocumentId
	                                            from PV.DocumentVisibility
	                                            where DocumentTaskPVId IN (SELECT Id FROM @DocumentIds) and DomainId = @LanlavikDomainId
                                                        AND DocumentTaskPVId NOT IN (SELECT PV.DocumentVisibility.DocumentTaskPVId
	                                            from PV.DocumentVisibility
	                                            where DocumentTaskPVId IN (SELECT Id FROM @DocumentIds) and DomainId = @DomainId)";

            using (var command = _session.CreateSqlCommand(query))
            {
                command.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());
                command.SetParam("@LanlavikDomainId", this.GetLanlavikDomain());
                // Only documents that survived the rights filter are sent as a table-valued
                // parameter of Guids.
                command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@DocumentIds", this._documents.Select(item => item.Id).ToList()));

                using (var dataReader = command.ExecuteReader())
                {
                    while (dataReader.Read())
                    {
                        // Each row does a linear search of the collection; a row whose id matches
                        // no loaded document is ignored, and documents with no row keep their
                        // default IsVisible.
                        var document = this._documents.Where(item => item.Id == dataReader.GetGuidValue("DocumentId")).FirstOrDefault();
                        if (document != null)
                            document.DocumentDescription.IsVisible = dataReader.GetValue<Int16>("IsVisible");
                    }
                }
            }
        }


        /// <summary>
        /// Charge les reports liés aux documents.
        /// </summary>
        void LoadReports()
        {
            string query = BuildLoadReportsQuery();
            using (var command = _session.CreateSqlCommand(query))
            {
                command.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());
                command.SetParam("@LanlavikDomainId", GetLanlavikDomain());
                // The ids are taken after FilterDocuments, so reports of documents that were
                // removed are never queried.
                command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@DocumentIds", _documents.Select(item => item.Id).ToList()));

                using (var dataReader = command.ExecuteReader())
                {
                    while (dataReader.Read())
                    {
                        ReadReport(dataReader);
                    }
                }
                // Reports are filtered only after every row has been attached to its document.
                FilterReport();
            }
        }
        #endregion

        #region Filter functions
        void FilterReport()
        {
            // With ApplyRights off, every loaded report is kept.
            if (_documentFilter.ApplyRights)
            {
                var rightRuleService = new RightRuleService();
                foreach(var document in _documents)
                {
                    if (document.Reports != null && document.Reports.Any())
                    {
                        var computedRightIds = document.Reports.Select(item => item.ComputedRightId).ToList();
                        // Rights are resolved per document, from the ComputedRightIds of that
                        // document's reports, including null ones.
                        var loadReportComputedRightIdsBusinessResult = rightRuleService.GetAuthorizedComputedRights(computedRightIds, GetFunctionManager());
                        BusinessResult.Merge(loadReportComputedRightIdsBusinessResult);

                        // Once a merge fails, the remaining documents keep their unfiltered
                        // reports, and Execute returns before assigning Value.
                        if (BusinessResult.IsSuccess)
                        {
                            // Reports whose ComputedRightId is not in the authorized set are
                            // removed. Example: reports with rights 5 and 7, authorized {5}, leave
                            // only the report with right 5.
                            document.Reports.RemoveAll(item => !loadReportComputedRightIdsBusinessResult.Value.Contains(item.ComputedRightId));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Lis un report d'un document.
        /// </summary>
        /// <param name="dataReader"></param>
        void ReadReport(DataAccessReaderResult dataReader)
        {
            Lanlavik.PV.Common.Printing.Report.Report report = new Lanlavik.PV.Common.Printing.Report.Report();
            // Rows for documents that are not in the collection are skipped before any field is
            // read.
            var document = this._documents.Where(item => item.Id == dataReader.GetGuidValue("DocumentId")).FirstOrDefault();
            if (document == null)
                return;

            // Reports is created lazily, so documents without report rows keep a null Reports.
            if (document.Reports == null)
                document.Reports = new ReportCollection();

            // Both queries order by OrderSort, so each Add appends in ascending Order within its
            // document.
            report.Id = dataReader.GetGuidValue("Id");
            report.Order = dataReader.GetValue<int>("OrderSort");
            // This matches BuildLoadReportsQuery: the sync query selects only Id, OrderSort and
            // DocumentId, so the other columns must not be read there.
            if (_documentFilter.FilterInfoLevels != FilterInfoLevels.SyncFilterInfo)
            {
                report.Name = dataReader.GetStringValue("Name");
                report.Version = dataReader.GetStringValue("VersionId");
                report.FileName = dataReader.GetStringValue("IfmFileName");
                // A row in the vendor domain is marked Lanlavik, and a row in any other domain is
                // marked Custumer.
                if (dataReader.GetValue<int>("DomainId") == GetLanlavikDomain())
                    report.PrintingDataKind = PrintingDataKind.Lanlavik;
                else
                    report.PrintingDataKind = PrintingDataKind.Custumer;
                // On the sync path this is never set, and FilterReport then works with the
                // report's default ComputedRightId.
                report.ComputedRightId = dataReader.GetNullableValue<int>("ComputedRightId");
            }
            document.Reports.Add(report);
        }

        /// <summary>
        /// Filtre les documents.
        /// </summary>
        void FilterDocuments()
        {
            var rightRuleService = new RightRuleService();
            // The service is created before the check but used only when rights apply and
            // documents exist.
            if (_documentFilter.ApplyRights && _documents != null && _documents.Any())
            {
                // The list keeps one entry per document, duplicates and nulls included, in
                // collection order.
                var computedRightIds = _documents.Select(item => item.DocumentDescription.ComputedRightId).ToList();

                var loadDocComputedRightIdsBusinessResult = rightRuleService.GetAuthorizedComputedRights(computedRightIds, GetFunctionManager());
                BusinessResult.Merge(loadDocComputedRightIdsBusinessResult);
                if (BusinessResult.IsSuccess)
                {
                    var authorizedComputedRightIds = loadDocComputedRightIdsBusinessResult.Value;
                    // A null authorized set removes every document. Example: documents with rights
                    // 1, 2 and 3 and an authorized set of {1, 3} leave two documents.
                    _documents.RemoveAll(item => authorizedComputedRightIds == null || !authorizedComputedRightIds.Contains(item.DocumentDescription.ComputedRightId));
                }
            }
        }
        #endregion

        #region Read functions
        /// <summary>
        /// Lis tout les documents.
        /// </summary>
        /// <param name="dataReader"></param>
        #region ReadDocuments
        DocumentCollection ReadDocuments(DataAccessReaderResult dataReader)
        {
            // The sync action is read once and decides which columns are read for every row.
            SyncAction syncAction = SyncSqlQueryService.GetSyncAction();
            DocumentCollection documents = new DocumentCollection();
            while (dataReader.Read())
            {
                Lanlavik.PV.Common.Printing.Document.Document document = new Lanlavik.PV.Common.Printing.Document.Document();
                document.DocumentDescription = new DocumentDescription();
                // The id comes through SyncSqlQueryService rather than being read directly, and it
                // is the only field set for deleted records.
                document.Id = SyncSqlQueryService.GetEntityId(dataReader, "Id");
                // For RecordDeleted only the id is filled in; the description keeps its defaults.
                if (syncAction != SyncAction.RecordDeleted)
                {
                    document.DocumentDescription.DocumentKindId = dataReader.GetValue<Int32>("DocumentKindId");
                    document.DocumentDescription.Name = dataReader.GetStringValue("Name");
                    // Only newly added records fall back to the TaskPV name resource when the
                    // document's own Name is null or empty.
                    if (syncAction == SyncAction.RecordAdded && document.DocumentDescription.Name.IsNullOrEmpty())
                    {
                        document.DocumentDescription.Name = dataReader.GetStringValue("NameResource");
                    }
                    document.DocumentDescription.Version = dataReader.GetStringValue("VersionId");
                    document.DocumentDescription.Code = dataReader.GetStringValue("Code");
                    document.DocumentDescription.ComputedRightId = dataReader.GetNullableValue<Int32>("ComputedRightId");
                    // The same domain split as for reports: the vendor domain gives Lanlavik, any
                    // other domain gives Custumer.
                    if (dataReader.GetValue<int>("DomainId") == GetLanlavikDomain())
                        document.DocumentDescription.PrintingDataKind = PrintingDataKind.Lanlavik;
                    else
                        document.DocumentDescription.PrintingDataKind = PrintingDataKind.Custumer;
                }

                documents.Add(document);
            }
            return documents;
        }
        #endregion
        #endregion

        #region Build query functions
        /// <summary>
        /// Construit la requête pour charger les reports.
        /// </summary>
        /// <returns></returns>
        string BuildLoadReportsQuery()
        {
            string query;

            // This uses the same exact comparison as ReadReport, so the columns selected here
            // always match the columns read there.
            if (_documentFilter.FilterInfoLevels != FilterInfoLevels.SyncFilterInfo)
            {
                query = @"SELECT PV.Report.Id,
                                        PV.Report.Name,
                                        PV.Report.VersionId,
                                        PV.Report.IfmFileName,
                                        PV.Report.DomainId,
                                        PV.Document_Report.OrderSort,
                                        PV.Document_Report.DocumentId,
                                        PV.Report.ComputedRightId
                                FROM PV.Report
                                INNER JOIN PV.Document_Report ON PV.Document_Report.ReportId = PV.Report.Id
                                WHERE (PV.Report.DomainId = @DomainId
                                    OR  PV.Report.DomainId = @LanlavikDomainId)
                                    AND PV.Document_Report.DocumentId IN (SELECT Id FROM @DocumentIds)
                                ORDER BY PV.Document_Report.OrderSort;";
            }
            else
            {
                query = @"SELECT PV.Report.Id,
                                        PV.Document_Report.OrderSort,
                                        PV.Document_Report.DocumentId
                                FROM PV.Report
                                INNER JOIN PV.Document_Report ON PV.Document_Report.ReportId = PV.Report.Id
                                WHERE (PV.Report.DomainId = @DomainId
                                    OR  PV.Report.DomainId = @LanlavikDomainId)
                                    AND PV.Document_Report.DocumentId IN (SELECT Id FROM @DocumentIds)
                                ORDER BY PV.Document_Report.OrderSort;";
            }

            return query;
        }

        /// <summary>
        /// Construit la requête pour charger les documents.
        /// </summary>
        /// <returns></returns>
        string BuildLoadDocumentQuery()
        {
            // The inner join keeps only documents with a TaskPV row of the same Id and DomainId,
            // and it supplies the NameResource column that ReadDocuments uses as a fallback.
            string query = @"@SELECT   
                                        PV.Document.Id,
                                        PV.Document.DocumentKindId,
                                        PV.Document.DomainId,
                                        PV.Document.Name,
                                        PV.Document.VersionId,
                                        PV.Document.Code,
                                        PV.Document.ComputedRightId,
                                        " + SqlQueryService.GetResourceStringFromTarget("PV.TaskPV.NameResourceId", "NameResource") + @"
                                    @FROM PV.Document
                                    INNER JOIN PV.TaskPV ON (PV.TaskPV.DomainId = PV.Document.DomainId
                                                             AND PV.TaskPV.Id = PV.Document.Id )";

            if (_documentFilter.FilterInfoLevels != FilterInfoLevels.SyncFilterInfo)
            {
                query += " @WHERE PV.Document.DomainId = @DomainId ";
                // When only the customer domain is wanted, vendor-domain documents are excluded
                // here, before any rights check.
                if (_documentFilter.OnlyLoadFromCustomerDomain == false)
                {
                    query += " OR  PV.Document.DomainId = @LanlavikDomainId";
                }
            }
            else
            {
                // With a null or empty IdsToLoad, no WHERE clause is added, so this text places no
                // restriction on ids. This method adds no @IdsToLoad parameter itself.
                if (_documentFilter.SyncFilter.IdsToLoad != null && _documentFilter.SyncFilter.IdsToLoad.Count > 0)
                    query += " @WHERE PV.Document.Id IN (SELECT Id FROM @IdsToLoad)";
            }
            // The statement is terminated after all optional clauses have been appended.
            query += " ; ";

            return query;
        }
        #endregion
    }
}
