/*
 * Reads, inserts and updates rows of the PV.DocumentCategoryVisibility table, each row pairing a
 * document category id and the current domain id with a visibility flag and an ordering value.
 * Every method opens a DataAccessSession on the caller's optional connection and on the method's
 * own BusinessResult, and reads the outcome of its commands from that result. The load method
 * shapes its WHERE clause from the filter's information levels and reads fewer columns when the
 * current sync action is a delete. The add and update methods send one command per item, tag it
 * with the document category sync context, and stop at the first violation. Each session is
 * completed only while the result still reports success.
 */
using Lanlavik.Data;
using Lanlavik.Data.SqlClient;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Printing.Document;
using Lanlavik.PV.Common.Sync;

namespace Lanlavik.PV.Core.Printing.Document
{
    /// <summary>
    /// Manages the visibility settings of a Document Category.
    /// </summary>
    public class DocumentCategoryVisibilityDalService
    {
        /// <summary>
        /// Loads a collection of document category visibilities according to a filter.
        /// </summary>
        /// <param name="documentCategoryVisibilityFilter">A filter to restrict the data retrieval.</param>
        /// <param name="connect">The connection.</param>
        /// <returns>A newly allocated document category visibility collection.</returns>
        public BusinessResult<DocumentCategoryVisibilityCollection> LoadDocumentCategoryVisibilities(DocumentCategoryVisibilityFilter documentCategoryVisibilityFilter, ConnectBase connect = null)
        {
            // Check parameters
            ParameterHelper.CheckNullParameter(documentCategoryVisibilityFilter, "documentCategoryVisibilityFilter");
            // Sync - check that if filtering domain data, all is filtering
            SyncSqlQueryService.CheckSyncNullParameter(documentCategoryVisibilityFilter.FilterInfoLevels.HasFlag(FilterInfoLevels.DomainData));

            // The session receives this result, and the success checks below read it after the
            // command runs.
            BusinessResult<DocumentCategoryVisibilityCollection> businessResult = new BusinessResult<DocumentCategoryVisibilityCollection>();
            // This stays null unless the reader step succeeds, so a failed load returns a result
            // whose Value is null.
            DocumentCategoryVisibilityCollection documentCategoryVisibilities = null;
            DocumentCategoryVisibility documentCategoryVisibility;

            // The sync action is read once, before any command runs, and it decides for every row
            // whether the data columns are filled.
            SyncAction syncAction = SyncSqlQueryService.GetSyncAction();

            // This session type is shared by all three methods, so errors raised inside it are
            // recorded on businessResult in the same way for loads, adds and updates.
            using (DataAccessSession<SqlDataExceptionHandler<DocumentCategoryVisibility>> session = new DataAccessSession<SqlDataExceptionHandler<DocumentCategoryVisibility>>(connect, businessResult))
            {
                // The @SELECT and @FROM markers are not plain SQL keywords. The text is passed to
                // SqlQueryService.CompleteMultiKeyQuery together with the filter before it is
                // executed.
                string query = @"@SELECT 
                                        PV.DocumentCategoryVisibility.DocumentCategoryId,
                                        PV.DocumentCategoryVisibility.IsVisible,
                                        PV.DocumentCategoryVisibility.DocumentCategoryOrder
                                    @FROM
                                        PV.DocumentCategoryVisibility ";

                // This is an exact equality test, not HasFlag. A filter that combines DomainData
                // with any other level takes this branch and is limited to the current domain.
                // Only a filter that is exactly DomainData reaches the id list, for example three
                // ids give an IN over those three, and an empty or null list adds no WHERE at all.
                if (documentCategoryVisibilityFilter.FilterInfoLevels != FilterInfoLevels.DomainData)
                {
                    query += " @WHERE PV.DocumentCategoryVisibility.DomainId = @DomainId";
                }
                else if (documentCategoryVisibilityFilter.SyncFilter.IdsToLoad != null && documentCategoryVisibilityFilter.SyncFilter.IdsToLoad.Count > 0)
                {
                    // @IdsToLoad is used as a table source, and no value for it is set in this
                    // method.
                    query += " @WHERE PV.DocumentCategoryVisibility.DocumentCategoryId IN (SELECT Id FROM @IdsToLoad) ";
                }

                using (DataAccessCommand syncCommand = session.CreateSqlCommand(query))
                {
                    // The current domain id is bound even when the chosen branch does not refer to
                    // @DomainId.
                    syncCommand.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());

                    // The key columns DocumentCategoryId and DomainId, together with the filter,
                    // are handed over so the query can be completed for multi-key rows.
                    SqlQueryService.CompleteMultiKeyQuery(syncCommand, "PV.DocumentCategoryVisibility", new string[] { "DocumentCategoryId", "DomainId" }, documentCategoryVisibilityFilter);

                    using (DataAccessReaderResult syncReader = syncCommand.ExecuteReader())
                    {
                        // If executing the reader recorded an error, no collection is created and
                        // no rows are read.
                        if (businessResult.IsSuccess)
                        {
                            // On success an empty collection is returned when the reader yields no
                            // rows, never null.
                            documentCategoryVisibilities = new DocumentCategoryVisibilityCollection();

                            while (syncReader.Read())
                            {
                                documentCategoryVisibility = new DocumentCategoryVisibility();
                                documentCategoryVisibility.DocumentCategoryId = SyncSqlQueryService.GetEntityId(syncReader, "DocumentCategoryId");
                                // For a delete only the id is needed, so IsVisible and
                                // DocumentCategoryOrder keep their defaults of zero.
                                if (syncAction != SyncAction.Delete)
                                {
                                    // IsVisible is read as a short, not as a bool.
                                    documentCategoryVisibility.IsVisible = syncReader.GetValue<short>("IsVisible");
                                    documentCategoryVisibility.DocumentCategoryOrder = syncReader.GetValue<int>("DocumentCategoryOrder");
                                }
                                documentCategoryVisibilities.Add(documentCategoryVisibility);
                            }
                        }
                    }
                }

                // Complete is skipped when any step recorded an error, and the session is then
                // disposed without it.
                if (businessResult.IsSuccess)
                {
                    session.Complete();
                }
            }

            // The result is returned in both cases, so callers should check IsSuccess before they
            // use Value.
            businessResult.Value = documentCategoryVisibilities;
            return businessResult;
        }

        /// <summary>
        /// Adds document category visibilities.
        /// </summary>
        /// <param name="documentCategoryVisibilities">The document category visibilities.</param>
        /// <param name="documentCategoryVisibilityFilter">A filter to restrict the data saving.</param>
        /// <param name="connect">The connection.</param>
        /// <returns>A instance of businessResult.</returns>
        public BusinessResult AddDocumentCategoryVisibilities(DocumentCategoryVisibilityCollection documentCategoryVisibilities, DocumentCategoryVisibilityFilter documentCategoryVisibilityFilter, ConnectBase connect = null)
        {
            // Check parameters
            ParameterHelper.CheckNullParameter(documentCategoryVisibilities, "documentCategoryVisibilities");
            ParameterHelper.CheckNullParameter(documentCategoryVisibilityFilter, "documentCategoryVisibilityFilter");
            // Sync - check that if filtering domain data, all is filtering
            SyncSqlQueryService.CheckSyncNullParameter(documentCategoryVisibilityFilter.FilterInfoLevels.HasFlag(FilterInfoLevels.DomainData));

            BusinessResult businessResult = new BusinessResult();

            // The same session holds every insert in the loop, so a failure part way through
            // leaves the session uncompleted.
            using (DataAccessSession<SqlDataExceptionHandler<DocumentCategoryVisibility>> session = new DataAccessSession<SqlDataExceptionHandler<DocumentCategoryVisibility>>(connect, businessResult))
            {
                // The domain is never taken from the item and is always the current domain, so
                // inserting the same category twice in one domain gives a duplicate key pair.
                string query = @"INSERT INTO PV.DocumentCategoryVisibility
                                        (DocumentCategoryId, DomainId, IsVisible, DocumentCategoryOrder)
                                    VALUES
                                        (@DocumentCategoryId, @DomainId, @IsVisible, @DocumentCategoryOrder);";

                foreach (DocumentCategoryVisibility documentCategoryVisibility in documentCategoryVisibilities)
                {
                    // Null items in the collection are skipped without any error being recorded.
                    if (documentCategoryVisibility != null)
                    {
                        using (DataAccessCommand syncCommand = session.CreateSqlCommand(query))
                        {
                            syncCommand.SetParam("@DocumentCategoryId", documentCategoryVisibility.DocumentCategoryId);
                            syncCommand.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());
                            syncCommand.SetParam("@IsVisible", documentCategoryVisibility.IsVisible);
                            syncCommand.SetParam("@DocumentCategoryOrder", documentCategoryVisibility.DocumentCategoryOrder);

                            // Each command is tagged with the DocumentCategory sync concept before
                            // it runs.
                            SyncSqlQueryService.UseContextInQuery(SyncConcept.DocumentCategory, syncCommand);
                            syncCommand.ExecuteNonQuery();
                        }
                        // The first violation ends the loop and returns at once, so later items
                        // are not inserted and Complete is never reached.
                        if (businessResult.HasViolations())
                        {
                            return businessResult;
                        }
                    }
                }

                // An empty collection sends no command and still completes the session.
                if (businessResult.IsSuccess)
                {
                    session.Complete();
                }
            }

            return businessResult;
        }

        /// <summary>
        /// Updates document category visibilities.
        /// </summary>
        /// <param name="documentCategoryVisibilities">The document category visibilities.</param>
        /// <param name="documentCategoryVisibilityFilter">A filter to restrict the data saving.</param>
        /// <param name="connect">The connection.</param>
        /// <returns>A instance of businessResult.</returns>
        public BusinessResult UpdateDocumentCategoryVisibilities(DocumentCategoryVisibilityCollection documentCategoryVisibilities, DocumentCategoryVisibilityFilter documentCategoryVisibilityFilter, ConnectBase connect = null)
        {
            // Check parameters
            ParameterHelper.CheckNullParameter(documentCategoryVisibilities, "documentCategoryVisibilities");
            ParameterHelper.CheckNullParameter(documentCategoryVisibilityFilter, "documentCategoryVisibilityFilter");
            // Sync - check that if filtering domain data, all is filtering
            SyncSqlQueryService.CheckSyncNullParameter(documentCategoryVisibilityFilter.FilterInfoLevels.HasFlag(FilterInfoLevels.DomainData));

            BusinessResult businessResult = new BusinessResult();

            using (DataAccessSession<SqlDataExceptionHandler<DocumentCategoryVisibility>> session = new DataAccessSession<SqlDataExceptionHandler<DocumentCategoryVisibility>>(connect, businessResult))
            {
                // Rows are matched on both the category id and the current domain, so a category
                // row that belongs to another domain is never changed.
                string query = @"UPDATE
                                            PV.DocumentCategoryVisibility
                                        SET
                                            PV.DocumentCategoryVisibility.IsVisible = @IsVisible,
                                            PV.DocumentCategoryVisibility.DocumentCategoryOrder = @DocumentCategoryOrder
                                        WHERE
                                            PV.DocumentCategoryVisibility.DocumentCategoryId = @DocumentCategoryId
                                            AND PV.DocumentCategoryVisibility.DomainId = @DomainId ;";

                foreach (DocumentCategoryVisibility documentCategoryVisibility in documentCategoryVisibilities)
                {
                    if (documentCategoryVisibility != null)
                    {
                        using (DataAccessCommand syncCommand = session.CreateSqlCommand(query))
                        {
                            // The domain comes from the current context on every pass, in the same
                            // way as in the insert.
                            syncCommand.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());
                            syncCommand.SetParam("@DocumentCategoryId", documentCategoryVisibility.DocumentCategoryId);
                            syncCommand.SetParam("@IsVisible", documentCategoryVisibility.IsVisible);
                            syncCommand.SetParam("@DocumentCategoryOrder", documentCategoryVisibility.DocumentCategoryOrder);

                            SyncSqlQueryService.UseContextInQuery(SyncConcept.DocumentCategory, syncCommand);
                            syncCommand.ExecuteNonQuery();
                        }
                        // As in the insert, the first violation returns at once and leaves the
                        // remaining items unsent and the session uncompleted.
                        if (businessResult.HasViolations())
                        {
                            return businessResult;
                        }
                    }
                }

                // With no violation and no other error recorded, every update in the loop is
                // completed together here.
                if (businessResult.IsSuccess)
                {
                    session.Complete();
                }
            }

            return businessResult;
        }
    }
}
