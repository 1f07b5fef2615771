/*
 * Saves printable documents to the PV schema and removes them. Each document is stored as a TaskPV
 * row, a PV.Document row, and a PV.DocumentVisibility row that uses the same Id. It also gets
 * ordered PV.Document_Report links and, on request, one default settings row chosen by its kind
 * through BuildAddDocumentSettingQuery. Add, delete and update each run in a DataAccessSession
 * that writes failures into a BusinessResult. The loops check that result after their statements
 * and stop or skip on failure, and a session is completed only while the result is still
 * successful. Deletion clears the dependent tables before PV.Document and then removes the tasks,
 * while loading is handed to DocumentDalLoader.
 */
using IW;
using Lanlavik;
using IC;
using Lanlavik.Data;
using Lanlavik.Data.SqlClient;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Printing;
using Lanlavik.PV.Common.Printing.Document;
using Lanlavik.PV.Common.Printing.Report;
using Lanlavik.PV.Common.Sync;
using Lanlavik.PV.Common.Task;
using Lanlavik.PV.Engine.Printing.PrintingSettingsService;
using System;
using System.Collections.Generic;
using System.Globalization;

namespace Lanlavik.PV.Core.Printing.Document
{
    using Report = Lanlavik.PV.Common.Printing.Report.Report;
    /// <summary>
    /// Has no fields; each method builds and returns its own BusinessResult, so nothing passes
    /// between calls except through the database and the objects handed in.
    /// </summary>
    public static class DocumentDalService
    {
        /// <summary>
        /// Ajoute les documents
        /// </summary>
        /// <param name="documents">les documents</param>
        /// <param name="connect">The connection</param>
        public static BusinessResult AddDocuments(DocumentCollection documents, DocumentFilter documentFilter, Lanlavik.Progiciel.Data.Connect connect = null)
        {
            ParameterHelper.CheckNullParameter(documents, "documents");
            ParameterHelper.CheckNullParameter(documentFilter, "documentFilter");
            // The flag is true only when every bit of FilterInfoLevels.Sync is set in the filter's
            // FilterInfoLevels, as the masked value must equal Sync itself.
            SyncSqlQueryService.CheckSyncNullParameter((documentFilter.FilterInfoLevels & FilterInfoLevels.Sync) == FilterInfoLevels.Sync);
            // Resolves the connection from the optional connect argument, which is why callers
            // such as InputDocumentService may pass null.
            Lanlavik.Progiciel.Data.Connect connectLocal = DalHelper.GetConnectLocal(connect);
            BusinessResult businessResult = new BusinessResult();
            // The session is given businessResult, and failures are read back from it after each
            // ExecuteNonQuery, hence the HasViolations checks. The document script inserts the
            // PV.Document row and, in the same batch, the PV.DocumentVisibility row, storing @Id
            // as DocumentTaskPVId, so both rows carry the Id of the task created just before them.
            using (DataAccessSession<SqlDataExceptionHandlerDocument> session = new DataAccessSession<SqlDataExceptionHandlerDocument>(connectLocal, businessResult))
            {
                #region Request

                // SCRIPT SQL
                string queryDocument = @"INSERT INTO PV.Document 
                                        (DomainId,Id, DocumentKindId, Name,VersionId, Code, ComputedRightId) 
                                    VALUES 
                                        (@DomainId, @Id,  @DocumentKindId,@Name, @VersionId, @Code, @ComputedRightId);

                                    INSERT INTO PV.DocumentVisibility
                                            (DomainId,DocumentTaskPVId, IsVisible)
                                        VALUES
                                            (@DomainId,@Id,@IsVisible); ";

                // Run once per report, linking the report to the document together with its sort
                // position.
                string queryReport = @"INSERT INTO PV.Document_Report 
                                            (DomainId,ReportId, DocumentId,OrderSort) 
                                        VALUES 
                                            (@DomainId, @ReportId,@DocumentId,@OrderSort);";

                #endregion
                // Null entries in the collection are skipped without adding any error.
                foreach (Lanlavik.PV.Common.Printing.Document.Document document in documents)
                {
                    if (document != null)
                    {
                        // A null or empty Id is replaced by a new Guid written into the caller's
                        // own document object. For example, a document passed with Guid.Empty
                        // comes back holding the generated value that was stored.
                        if (GuidHelper.IsNullOrEmpty(document.Id))
                        {
                            document.Id = Guid.NewGuid();
                        }
                        // The document is first registered as an internal TaskPV of kind Document
                        // that carries the same Id; every row inserted below reuses that Id.
                        TaskPV documentTask = new TaskPV
                        {
                            Id = document.Id,
                            ExecutionKind = TaskPVExecutionKind.Internal,
                            Kind = TaskPVKind.Document,
                            Name = null,
                            Order = 0,
                            IsAvailable = 1,
                            ExecutionMode = TaskPVExecutionMode.AfterSuccess
                        };
                        TaskPVCollection documentTaskCollection = new TaskPVCollection { documentTask };
                        // The task insert gets the session's connection so it runs alongside the
                        // document statements. Its result is merged in, so a task failure prevents
                        // this document's rows from being written.
                        BusinessResult resultTaskAdd = TaskPVDalService.AddTaskPVs(documentTaskCollection, session.Connection as Lanlavik.Progiciel.Data.Connect);
                        businessResult.Merge(resultTaskAdd);

                        // When the result is not successful, for example after a failed task
                        // insert, this document's rows are skipped. Later documents are also
                        // skipped while the result stays unsuccessful, and the session is then
                        // left uncompleted.
                        if (businessResult.IsSuccess)
                        {
                            using (DataAccessCommand command = session.CreateSqlCommand(queryDocument))
                            {
                                // The domain id comes from the current query context, not from the
                                // document object.
                                command.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());
                                command.SetParam("@Id", document.Id);
                                // DocumentDescription is read directly, so every non-null document
                                // must carry one.
                                command.SetParam("@DocumentKindId", document.DocumentDescription.DocumentKindId);
                                command.SetParam("@Name", document.DocumentDescription.Name);
                                command.SetParam("@VersionId", document.DocumentDescription.Version);
                                command.SetParam("@Code", document.DocumentDescription.Code);
                                command.SetParam("@IsVisible", (int)document.DocumentDescription.IsVisible);
                                command.SetParam("@ComputedRightId", document.DocumentDescription.ComputedRightId);
                                // Attaches the Document sync context to this batch only; the
                                // report-link and settings inserts run without it.
                                SyncSqlQueryService.UseContextInQuery(SyncConcept.Document, command);
                                command.ExecuteNonQuery();
                                if (businessResult.HasViolations())
                                {
                                    // Exits the whole documents loop, not just this using block,
                                    // so no further document is processed.
                                    break;
                                }
                            }
                            // Links are inserted in collection order with each report's own Order
                            // as OrderSort. Every element causes an insert, so repeated reports
                            // cause repeated insert attempts.
                            foreach (Report report in document.Reports)
                            {
                                using (DataAccessCommand command = session.CreateSqlCommand(queryReport))
                                {
                                    command.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());
                                    command.SetParam("@ReportId", report.Id);
                                    command.SetParam("@DocumentId", document.Id);
                                    command.SetParam("@OrderSort", report.Order);
                                    command.ExecuteNonQuery();
                                    if (businessResult.HasViolations())
                                    {
                                        // This break leaves only the report loop. The settings
                                        // block below still runs, and the check at the end of the
                                        // body then stops the documents loop.
                                        break;
                                    }
                                }
                            }
                            // Default settings are inserted only when the filter asks for them, as
                            // InputDocumentService.AddDocument does by setting AddDocumentSettings
                            // to true.
                            if ((documentFilter != null) && (documentFilter.AddDocumentSettings == true))
                            {
                                // The numeric DocumentKindId is formatted with the invariant
                                // culture so the text does not depend on the thread's culture.
                                // That text is then turned into a DocumentKinds value, and the
                                // query chosen depends on the kind alone.
                                string documentSettings = BuildAddDocumentSettingQuery(EnumHelperPV.EnumValueOf<DocumentKinds>(document.DocumentDescription.DocumentKindId.ToString(CultureInfo.InvariantCulture)));
                                // Kinds that have no default settings table give an empty string,
                                // and no settings row is written for them.
                                if (!documentSettings.IsEmpty())
                                {
                                    using (var command = session.CreateSqlCommand(documentSettings))
                                    {
                                        // Only @DomainId and @DocumentId are bound, so every query
                                        // returned by BuildAddDocumentSettingQuery must use just
                                        // these two parameters.
                                        command.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());
                                        command.SetParam("@DocumentId", document.Id);
                                        command.ExecuteNonQuery();
                                        if (businessResult.HasViolations())
                                        {
                                            break;
                                        }
                                    }
                                }
                            }
                            // Catches a violation left by the report loop and stops before any
                            // later document is processed.
                            if (businessResult.HasViolations())
                            {
                                break;
                            }
                        }
                    }
                }
                // Completion happens once, after every document has been handled, and only if
                // nothing along the way made the result unsuccessful.
                if (businessResult.IsSuccess)
                {
                    session.Complete();
                }
            }
            return businessResult;
        }


        public static string BuildAddDocumentSettingQuery(DocumentKinds documentKind)
        {
            switch (documentKind)
            {
                case DocumentKinds.WorkSheetPrinting:
                    return "INSERT INTO PV.WorkSheetPrintingSettings (Id, DomainId, DocumentId) VALUES(NEWID(), @DomainId, @DocumentId)";

                case DocumentKinds.StockPriceSupply:
                    return "INSERT INTO PV.StockPriceSupplyPrintingSettings (Id, DomainId, PeriodKindId, DocumentId, StartingDate, EndingDate, IsPlannedAction, IsRealizedAction) VALUES(NEWID(),@DomainId, 2, @DocumentId, NULL, NULL, 0, 1)";

                case DocumentKinds.EconomicMargins:
                    return "INSERT INTO PV.EconomicMarginPrintingSettings (Id, DomainId, AmountKindId, DocumentId, DecimalFormatId) VALUES(NEWID(), @DomainId, 2, @DocumentId, 0)";

                case DocumentKinds.Map:
                    // The map default query comes from MapPrintingSettingsDalService; AddDocuments
                    // binds only @DomainId and @DocumentId to it.
                    return MapPrintingSettingsDalService.InsertDefaultSettingsQuery;

                case DocumentKinds.EquipmentReport:
                    return "INSERT INTO PV.EquipmentReportPrintingSettings (Id, DomainId, PeriodKindId, DocumentId, PageBreak) VALUES(NEWID(), @DomainId, 2, @DocumentId, 1)";

                case DocumentKinds.FarmLaborReport:
                    return "INSERT INTO PV.FarmLaborReportPrintingSettings (Id, DomainId, PeriodKindId, DocumentId, PageBreak, DisplayPlots) VALUES(NEWID(), @DomainId, 2, @DocumentId, 1, 0)";

                case DocumentKinds.ConsumptionReporting:
                    return "INSERT INTO PV.ConsumptionReportPrintingSettings (Id, DomainId, PeriodKindId, DocumentId, IsPlannedAction, IsRealizedAction, DisplayCost) VALUES(NEWID(), @DomainId, 2, @DocumentId, 0, 1, 1)";

                case DocumentKinds.TechnicalItinerary:
                    return "INSERT INTO PV.TechnicalItineraryPrintingSettings (Id, DomainId, PeriodKindId, DocumentId, IsPlannedAction, IsRealizedAction) VALUES(NEWID(), @DomainId, 2, @DocumentId, 0, 1)";

                case DocumentKinds.PurchasesReporting:
                    return "INSERT INTO PV.PurchaseReportPrintingSettings (Id, DomainId, PeriodKindId, DocumentId, StartingDate, EndingDate) VALUES(NEWID(), @DomainId, 2, @DocumentId, NULL, NULL)";

                case DocumentKinds.EconomicItinerary:
                    return "INSERT INTO PV.EconomicTechnicalItineraryPrintingSettings (Id, DomainId, AmountKindId, DisplayCost, PeriodKindId, DocumentId, IsPlannedAction, IsRealizedAction, DecimalFormatId) VALUES(NEWID(), @DomainId, 2, 0, 2, @DocumentId, 0, 1, 0)";

                case DocumentKinds.Actions:
                    return "INSERT INTO PV.ActionPrintingSettings (Id, DomainId, DocumentId, AmountKindId, DisplayCost, DecimalFormatId) VALUES(NEWID(), @DomainId, @DocumentId, 2, 0, 0)";

                case DocumentKinds.ManureDeclaration:
                    // Unlike most kinds here, this one sets PeriodKindId to 1, and it also inserts
                    // a NULL ThirdId.
                    return "INSERT INTO PV.NFluxDeclarationPrintingSettings (Id, ThirdId, DomainId, PeriodKindId, DocumentId) VALUES(NEWID(), NULL, @DomainId, 1, @DocumentId)";

                case DocumentKinds.ComparaisonOperation:
                    return "INSERT INTO PV.ComparisonOperationPrintingSettings (Id, ThirdId, DomainId, PeriodKindId, DocumentId, StartingDate, EndingDate, AmountKindId, DecimalFormatId) VALUES(NEWID(), NULL, @DomainId, 2, @DocumentId, NULL, NULL, 2, 0)";

                case DocumentKinds.SaleReport:
                    return "INSERT INTO PV.SaleReportPrintingSettings (Id, ThirdId, DomainId, PeriodKindId, DocumentId, StartingDate, EndingDate) VALUES(NEWID(), NULL, @DomainId, 2, @DocumentId, NULL, NULL)";

                case DocumentKinds.EnvironmentalIndicators:
                    return "INSERT INTO PV.EnvironmentalIndicatorsPrintingSettings (Id, DomainId, ThirdId, DocumentId, NDisplayOnly, AdditionalInfos) VALUES(NEWID(), @DomainId, NULL, @DocumentId, 1, 1)";

                case DocumentKinds.WorkPlan:
                    return "INSERT INTO PV.WorkPlanPrintingSettings (Id, DomainId, ThirdId, DocumentId, ETAId, Goggles, Coverall, Apron, Boots, RespiratorMask, Gloves, Hood) VALUES(NEWID(), @DomainId, NULL, @DocumentId, NULL, 0, 0, 0, 0, 0, 0, 0)";

                case DocumentKinds.SoilMovement:
                    return "INSERT INTO PV.SoilAdvancesPrintingSettings (Id, DomainId, AmountKindId, DocumentId, DecimalFormatId, SupplyCostKindId) VALUES(NEWID(), @DomainId, 2, @DocumentId, 0,1)";

                case DocumentKinds.RiskExposureReport:
                    return "INSERT INTO PV.RiskExposureReportPrintingSettings (Id, DomainId, ThirdId, DocumentId, IsPlannedAction, IsRealizedAction, StartingDate, EndingDate) VALUES(NEWID(), @DomainId, NULL, @DocumentId, 0, 1, NULL, NULL)";

                case DocumentKinds.TechnicalItineraryExternal:
                    return "INSERT INTO PV.ExternalTechnicalItineraryPrintingSettings (Id, DomainId, ThirdId, DocumentId, PeriodKindId, StartingDate, EndingDate, IsRealizedAction, IsPlannedAction, IsCostDisplayed) VALUES(NEWID(), @DomainId, NULL, @DocumentId, 2, NULL, NULL, 1, 0, 0)";

                case DocumentKinds.OngoingWorks:
                    return "INSERT INTO PV.OngoingWorkPrintingSettings (Id, ThirdId, DomainId, PeriodKindId, DocumentId, StartingDate, EndingDate, OperationId) VALUES(NEWID(), NULL, @DomainId, 2, @DocumentId, NULL, NULL, NULL)";

                // Any kind not listed above returns empty, which AddDocuments treats as no
                // settings row to insert.
                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// Charge les documents
        /// </summary>
        /// <param name="documentFilter">filtre des documents</param>
        /// <param name="connect">The connection</param>
        public static BusinessResult<DocumentCollection> LoadDocuments(DocumentFilter documentFilter, Lanlavik.Progiciel.Data.Connect connect = null)
        {
            BusinessResult<DocumentCollection> businessResult = new BusinessResult<DocumentCollection>();
            // All filtering and reading is done by DocumentDalLoader, which fills businessResult.
            // The loader is disposed right after Execute, and the same result object is returned.
            using (DocumentDalLoader loader = new DocumentDalLoader(connect, businessResult))
            {
                loader.Execute(documentFilter);
            }
            return businessResult;
        }

        /// <summary>
        /// Supprime les documents
        /// </summary>
        /// <param name="documentIds">ids des documents à supprimer</param>
        /// <param name="connect">The connection</param>
        public static BusinessResult DeleteDocuments(List<Guid> documentIds, Lanlavik.Progiciel.Data.Connect connect = null)
        {
            ParameterHelper.CheckNullParameter(documentIds, "documentIds");

            BusinessResult businessResult = new BusinessResult();
            Lanlavik.Progiciel.Data.Connect connectLocal = DalHelper.GetConnectLocal(connect);

            #region Request

            // SCRIPT SQL
            string deleteQuery = @"DELETE FROM PV.DocumentVisibility
                                                WHERE PV.DocumentVisibility.DocumentTaskPVId = @Id
                                                AND DomainId = @DomainId;

                                            DELETE FROM PV.Document_Report
                                                WHERE PV.Document_Report.DocumentId = @Id
                                                AND DomainId = @DomainId;

                                            DELETE FROM PV.DocumentKindSettings
                                                WHERE PV.DocumentKindSettings.DocumentId = @Id
                                                AND DomainId = @DomainId;

                                            DELETE FROM PV.DocumentCategory_Document
                                                WHERE PV.DocumentCategory_Document.DocumentTaskPVId = @Id
                                                AND DomainId = @DomainId; 

                                            DELETE FROM PV.EconomicMarginPrintingSettings
                                                WHERE DocumentId = @Id
                                                AND DomainId = @DomainId;
 
                                            DELETE FROM PV.StockPriceSupplyPrintingSettings
                                                WHERE DocumentId = @Id
                                                AND DomainId = @DomainId;
 
                                            DELETE FROM PV.MapPrintingSettings
                                                WHERE DocumentTaskPVId = @Id
                                                AND DomainId = @DomainId;

                                            DELETE FROM PV.WorkSheetPrintingSettings
                                                WHERE DocumentId = @Id
                                                AND DomainId = @DomainId;

                                            DELETE FROM PV.ConsumptionReportPrintingSettings
                                                WHERE DocumentId = @Id
                                                AND DomainId = @DomainId;

                                            DELETE FROM PV.EquipmentReportPrintingSettings
                                                WHERE DocumentId = @Id 
                                                AND DomainId = @DomainId;

                                            DELETE FROM PV.FarmLaborReportPrintingSettings
                                                WHERE DocumentId = @Id 
                                                AND DomainId = @DomainId;

                                            DELETE FROM PV.TechnicalItineraryPrintingSettings
                                                WHERE DocumentId = @Id
                                                AND DomainId = @DomainId;

                                            DELETE FROM PV.PurchaseReportPrintingSettings
                                                WHERE DocumentId = @Id
                                                AND DomainId = @DomainId;

                                            DELETE FROM PV.EconomicTechnicalItineraryPrintingSettings
                                                WHERE DocumentId = @Id
                                                AND DomainId = @DomainId;

                                            DELETE FROM PV.ActionPrintingSettings
                                                WHERE DocumentId = @Id
                                                AND DomainId = @DomainId;

                                            DELETE FROM PV.NFluxDeclarationPrintingSettings
                                                WHERE DocumentId = @Id
                                                AND DomainId = @DomainId;

                                            DELETE FROM PV.ComparisonOperationPrintingSettings
                                                WHERE DocumentId = @Id
                                                AND DomainId = @DomainId;

                                            DELETE FROM PV.PACDiagnosisPrintingSettings
                                                WHERE DocumentId = @Id
                                                AND DomainId = @DomainId;

                                            DELETE FROM PV.SaleReportPrintingSettings
                                                WHERE DocumentId = @Id
                                                AND DomainId = @DomainId;

                                            DELETE FROM PV.EnvironmentalIndicatorsPrintingSettings 
                                                WHERE DocumentId = @Id
                                                AND DomainId = @DomainId

                                            DELETE FROM PV.WorkPlanPrintingSettings
                                                WHERE DocumentId = @Id
                                                AND DomainId = @DomainId;

                                            DELETE FROM PV.SoilAdvancesPrintingSettings
                                                WHERE DocumentId = @Id
                                                AND DomainId = @DomainId;

                                            DELETE FROM PV.ExternalTechnicalItineraryPrintingSettings
                                                WHERE DocumentId = @Id
                                                AND DomainId = @DomainId;

                                            DELETE FROM PV.OngoingWorkPrintingSettings
                                                WHERE DocumentId = @Id
                                                AND DomainId = @DomainId;

                                            DELETE FROM PV.RiskExposureReportPrintingSettings
                                                WHERE DocumentId = @Id
                                                AND DomainId = @DomainId;

                                            DELETE FROM PV.CanadaGAPPrintingSettings
                                                WHERE DocumentId = @Id
                                                AND DomainId = @DomainId;

                                            DELETE FROM PV.PERPrintingSettings
                                                WHERE DocumentId = @Id
                                                AND DomainId = @DomainId;

                                            DELETE FROM PV.EquipmentMaintenancePrintingSettings
                                                WHERE DocumentId = @Id
                                                AND DomainId = @DomainId;

                                            DELETE FROM PV.Document
                                                WHERE PV.Document.Id = @Id
                                                AND DomainId = @DomainId;

                                            ";
            #endregion
            // For each id, the script above deletes the visibility row, the report links, the kind
            // settings, the category links and every per-kind printing settings table, and only
            // then the PV.Document row, all limited to the current domain. Because the script is
            // the same for every kind, tables with no row for the document simply delete nothing,
            // and MapPrintingSettings is matched on DocumentTaskPVId. With an empty list no
            // session is opened and the fresh result is returned.
            if (documentIds.Count > 0)
            {
                using (DataAccessSession<SqlDataExceptionHandlerDocument> session = new DataAccessSession<SqlDataExceptionHandlerDocument>(connectLocal, businessResult))
                {
                    // After a failure the remaining ids are still iterated, but the IsSuccess
                    // check skips them.
                    foreach (Guid id in documentIds)
                    {
                        if (businessResult.IsSuccess)
                        {
                            using (DataAccessCommand command = session.CreateSqlCommand(deleteQuery))
                            {
                                // Domain and sync context are set on each id's batch, so each
                                // batch touches only rows of the current domain.
                                command.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());
                                command.SetParam("@Id", id);
                                SyncSqlQueryService.UseContextInQuery(SyncConcept.Document, command);
                                command.ExecuteNonQuery();
                            }
                        }
                    }
                    if (businessResult.IsSuccess)
                    {
                        // Tasks are removed last, in one call covering the whole list and on the
                        // session's connection. They share their Ids with the documents, as
                        // AddDocuments creates them with the same Id, so they go only after every
                        // dependent row is gone.
                        businessResult.Merge(TaskPVDalService.DeleteTaskPVs(documentIds, session.Connection));
                    }
                    if (businessResult.IsSuccess)
                    {
                        // The session is completed only if both the per-id deletes and the task
                        // deletion succeeded.
                        session.Complete();
                    }
                }
            }
            return businessResult;
        }

        /// <summary>
        /// Met à jour les documents
        /// </summary>
        /// <param name="documents">documents à mettre à jour</param>
        /// <param name="connect">The connection</param>
        public static BusinessResult UpdateDocuments(DocumentCollection documents, ConnectBase connect = null)
        {
            ParameterHelper.CheckNullParameter(documents, "documents");

            BusinessResult businessResult = new BusinessResult();
            // Reads the Lanlavik domain id once. Further down it is compared with the current
            // query domain to decide whether a customized document's report links may be
            // rewritten. If this lookup fails, the method returns before any session is opened.
            int currentDomainId = PVContextService.GetLanlavikDomain(out BusinessResult getDomainBusinessResult);
            businessResult.Merge(getDomainBusinessResult);
            if (businessResult.HasViolations())
            {
                return businessResult;
            }
            // connect is handed to the session as received. The document script updates the
            // PV.Document columns and then upserts visibility. If no PV.DocumentVisibility row
            // exists for this Id and domain, it inserts one, and otherwise it updates IsVisible,
            // so a document without a visibility row gains one here.
            using (DataAccessSession<SqlDataExceptionHandlerDocument> session = new DataAccessSession<SqlDataExceptionHandlerDocument>(connect, businessResult))
            {
                #region Requests

                // SCRIPT SQL
                string queryDocument = @" UPDATE PV.Document 
                                        SET  
                                            PV.Document.DocumentKindId = @DocumentKindId,
                                            PV.Document.Name = @Name,
                                            PV.Document.VersionId = @VersionId,
                                            PV.Document.Code = @Code,
                                            PV.Document.ComputedRightId = @ComputedRightId
                                        WHERE
                                            PV.Document.DomainId = @DomainId 
                                            AND PV.Document.Id = @Id;

                                        if((SELECT COUNT(*) as DocumentVisibilityCount
                                          FROM PV.DocumentVisibility
                                          where DocumentTaskPVId = @Id
                                          and DomainId = @DomainId ) = 0 )
  
                                              insert into PV.DocumentVisibility
                                              (DomainId,
                                              DocumentTaskPVId,
                                              IsVisible)
                                              values
                                              (@DomainId ,
                                              @Id,
                                              @IsVisible)
  
                                        else 
  
                                            UPDATE PV.DocumentVisibility 
                                            SET  
                                                PV.DocumentVisibility.IsVisible = @IsVisible
                                            WHERE
                                                PV.DocumentVisibility.DomainId = @DomainId 
                                                AND PV.DocumentVisibility.DocumentTaskPVId = @Id;";

                // Removes every report link of the document so that the reinsert below leaves
                // exactly the links in document.Reports, in their given order.
                string queryDeleteReport = @"DELETE PV.Document_Report
                                                FROM PV.Document_Report
                                                WHERE PV.Document_Report.DocumentId = @Id
                                                AND DomainId = @DomainId;";

                // Run once per report after the delete, restoring the links with each report's
                // Order as OrderSort.
                string queryReport = @"INSERT INTO PV.Document_Report 
                                            (PV.Document_Report.DomainId,
                                            PV.Document_Report.ReportId,
                                            PV.Document_Report.DocumentId,
                                            PV.Document_Report.OrderSort
                                            ) 
                                        VALUES 
                                            (@DomainId,
                                            @ReportId,
                                            @DocumentId,
                                            @OrderSort);";

                #endregion
                // Null entries are skipped, as in AddDocuments.
                foreach (Lanlavik.PV.Common.Printing.Document.Document document in documents)
                {
                    if (document != null)
                    {
                        using (DataAccessCommand command = session.CreateSqlCommand(queryDocument))
                        {
                            // The current query domain both filters the UPDATE and is written into
                            // any visibility row inserted.
                            command.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());
                            command.SetParam("@Id", document.Id);
                            command.SetParam("@DocumentKindId", document.DocumentDescription.DocumentKindId);
                            command.SetParam("@Name", document.DocumentDescription.Name);
                            command.SetParam("@VersionId", document.DocumentDescription.Version);
                            command.SetParam("@Code", document.DocumentDescription.Code);
                            command.SetParam("@ComputedRightId", document.DocumentDescription.ComputedRightId);
                            command.SetParam("@IsVisible", (int)document.DocumentDescription.IsVisible);
                            // Attaches the Document sync context to the document batch only; the
                            // report-link statements run without it.
                            SyncSqlQueryService.UseContextInQuery(SyncConcept.Document, command);
                            command.ExecuteNonQuery();
                            if (businessResult.HasViolations())
                            {
                                // Exits the documents loop, so later documents are not updated.
                                break;
                            }
                        }
                        // Report links are replaced only for Imported documents, or for Customized
                        // ones when the current query domain equals the Lanlavik domain. Otherwise
                        // only the document and visibility rows change and the existing links
                        // stay. For example, with currentDomainId 5 and GetCurrentDomainId()
                        // returning 7, a Customized document keeps its links.
                        if ((document.DocumentDescription.PrintingDataKind == PrintingDataKind.Imported) ||
                            (document.DocumentDescription.PrintingDataKind == PrintingDataKind.Customized && SqlQueryService.GetCurrentDomainId() == currentDomainId)) 
                        {
                            using (DataAccessCommand command = session.CreateSqlCommand(queryDeleteReport))
                            {
                                command.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());
                                command.SetParam("@Id", document.Id);
                                command.ExecuteNonQuery();
                                if (businessResult.HasViolations())
                                {
                                    // Exits the documents loop, so the reinsert of links for this
                                    // document is not attempted.
                                    break;
                                }
                            }
                            if (businessResult.HasViolations())
                            {
                                break;
                            }
                            // An empty Reports collection leaves the document with no links at all
                            // after the delete above.
                            foreach (Report report in document.Reports)
                            {
                                using (DataAccessCommand command = session.CreateSqlCommand(queryReport))
                                {
                                    command.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());
                                    command.SetParam("@ReportId", report.Id);
                                    command.SetParam("@DocumentId", document.Id);
                                    command.SetParam("@OrderSort", report.Order);
                                    command.ExecuteNonQuery();
                                    if (businessResult.HasViolations())
                                    {
                                        // Leaves only the report loop; the check that follows then
                                        // stops the documents loop.
                                        break;
                                    }
                                }
                            }
                            if (businessResult.HasViolations())
                            {
                                break;
                            }
                        }
                    }
                }
                // The session is completed once, after all documents, and only while the result is
                // still successful.
                if (businessResult.IsSuccess)
                {
                    session.Complete();
                }
            }

            return businessResult;
        }

    }
}
