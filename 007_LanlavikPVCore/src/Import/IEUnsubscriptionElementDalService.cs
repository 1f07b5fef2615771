/*
 * Stores and queries rows of PV.IEUnsubscriptionElement, where a row is identified by element id,
 * subscription code, farm and domain, and also carries an unsubscription date, a harvest year and
 * a concept. AddOrUpdate loads the incoming elements into a table-valued parameter and upserts
 * them with one MERGE. Load and GetIdsbyConcept read elements back. Three delete methods remove
 * rows by (element id, subscription code) pair, by harvest year or by element id alone. The last
 * Delete instead removes the plots or actions those elements refer to. Each SQL statement is
 * limited to the current domain id, and the session-based writes call Complete only when their
 * BusinessResult reports success.
 */
using Microsoft.Data.SqlClient;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Lanlavik.Data;
using Lanlavik.Data.SqlClient;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Action;
using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Import;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.PV.Core.Action;
using Lanlavik.PV.Core.Parcels.Plot;
using System.Globalization;

using SqlConnect = Lanlavik.Progiciel.Data.Connect;

namespace Lanlavik.PV.Core.Import
{
    public static class IEUnsubscriptionElementDalService
    {
        /// <summary>
        /// Upserts the batch in its own transaction (RequiresNew), so it commits or fails
        /// independently of any surrounding transaction. Database errors are reported through the
        /// SqlDataExceptionHandlerIEUnsubscriptionElement handler into the caller's businessResult.
        /// An empty collection returns before any session is opened.
        /// </summary>
        internal static void AddOrUpdate(IReadOnlyCollection<IEUnsubscriptionElement> iEUnsubscriptionElements, BusinessResult businessResult, ConnectBase connect)
        {
            if (iEUnsubscriptionElements.Count == 0)
            {
                return;
            }

            // The match uses the four key columns. The UPDATE writes those same key columns back
            // with equal values, so on a match only UnsubscriptionDate, HarvestYearId and
            // ConceptId actually change. HOLDLOCK keeps the match test and the insert under one
            // range lock, so two concurrent merges of the same key cannot both insert it.
            string sqlMergeQuery = @"
MERGE
        INTO PV.IEUnsubscriptionElement WITH (HOLDLOCK) AS IEUnsubscriptionElement
USING @IEUnsubscriptionElements IEUnsubscriptionElementsTable
        ON (IEUnsubscriptionElement.IdElement = IEUnsubscriptionElementsTable.IdElement 
            AND IEUnsubscriptionElement.SubscriptionCode = IEUnsubscriptionElementsTable.SubscriptionCode
            AND IEUnsubscriptionElement.FarmId = IEUnsubscriptionElementsTable.FarmId
            AND IEUnsubscriptionElement.DomainId = IEUnsubscriptionElementsTable.DomainId)
WHEN MATCHED THEN
        UPDATE SET
        IEUnsubscriptionElement.IdElement = IEUnsubscriptionElementsTable.IdElement,
        IEUnsubscriptionElement.UnsubscriptionDate = IEUnsubscriptionElementsTable.UnsubscriptionDate,
        IEUnsubscriptionElement.SubscriptionCode = IEUnsubscriptionElementsTable.SubscriptionCode,                            
        IEUnsubscriptionElement.DomainId = IEUnsubscriptionElementsTable.DomainId,                            
        IEUnsubscriptionElement.HarvestYearId = IEUnsubscriptionElementsTable.HarvestYearId,                            
        IEUnsubscriptionElement.ConceptId = IEUnsubscriptionElementsTable.ConceptId,                            
        IEUnsubscriptionElement.FarmId = IEUnsubscriptionElementsTable.FarmId
WHEN NOT MATCHED THEN
        INSERT (
                IdElement, 
                UnsubscriptionDate, 
                SubscriptionCode, 
                DomainId, 
                HarvestYearId, 
                ConceptId, 
                FarmId) 
        VALUES (
                IEUnsubscriptionElementsTable.IdElement, 
                IEUnsubscriptionElementsTable.UnsubscriptionDate, 
                IEUnsubscriptionElementsTable.SubscriptionCode, 
                IEUnsubscriptionElementsTable.DomainId, 
                IEUnsubscriptionElementsTable.HarvestYearId, 
                IEUnsubscriptionElementsTable.ConceptId, 
                IEUnsubscriptionElementsTable.FarmId);";

            using (DataAccessSession<SqlDataExceptionHandlerIEUnsubscriptionElement> session = new DataAccessSession<SqlDataExceptionHandlerIEUnsubscriptionElement>(connect, System.Transactions.TransactionScopeOption.RequiresNew, businessResult))
            {
                using (DataTable iEUnsubscriptionElementsDataTable = IEUnsubscriptionElementDataTable.Create())
                {
                    // One timestamp is taken for the whole batch and passed with every row, so all
                    // rows written by one call share the same value.
                    DateTime timestamp = DateTime.UtcNow;
                    // The domain id comes from the current context rather than from the items, and
                    // it becomes part of each row's merge key.
                    int domainId = SqlQueryService.GetCurrentDomainId();

                    foreach (IEUnsubscriptionElement item in iEUnsubscriptionElements)
                    {
                        // Items with a null or empty subscription code are skipped. If every item
                        // is skipped, the merge still runs against an empty table and changes
                        // nothing.
                        if (string.IsNullOrEmpty(item.SubscriptionCode))
                        {
                            continue; // Souscription non valable -> On passe
                        }

                        IEUnsubscriptionElementDataTable.Insert(iEUnsubscriptionElementsDataTable, domainId, item, timestamp);
                    }

                    using (DataAccessCommand command = session.CreateSqlCommand(sqlMergeQuery))
                    {
                        // The DataTable built by IEUnsubscriptionElementDataTable.Create must have
                        // the column layout of the SQL table type
                        // PV.IEUnsubscriptionElementTableType, or the parameter will be rejected.
                        command.Parameters.Add(SqlQueryService.CreateDataTableParameter("@IEUnsubscriptionElements", "PV.IEUnsubscriptionElementTableType", iEUnsubscriptionElementsDataTable));
                        command.ExecuteNonQuery();
                    }
                }

                // The handler records failures in businessResult, so Complete is reached only when
                // the merge succeeded. Otherwise the session is disposed without being completed.
                if (businessResult.IsSuccess)
                {
                    session.Complete();
                }
            }
        }

        /// <summary>
        /// Each tuple is an (element id, subscription code) pair: Item1 is joined to Value1 and
        /// Item2 to Value2 of the list parameter. A row is deleted only when both parts match and
        /// the row belongs to the current domain. Failures are reported into the caller's br.
        /// </summary>
        public static void Delete(IReadOnlyCollection<Tuple<Guid, string>> ids, ConnectBase conn, BusinessResult br)
        {
            if (ids.Count == 0)
            {
                return;
            }

            string sqlQuery = @"
DELETE IEUE
FROM PV.IEUnsubscriptionElement IEUE
    INNER JOIN @Ids Ids ON IEUE.IdElement = Ids.Value1 AND IEUE.SubscriptionCode = Ids.Value2
WHERE IEUE.DomainId = @DomainId;
";
            SqlQueryService.ExecuteNonQuery(sqlQuery, 
                                            conn, 
                                            br,
                                            SqlQueryService.CreateDomainIdParameter(),
                                            SqlQueryService.CreateNListParameter("@Ids", ids));
        }

        /// <summary>
        /// Removes every row of the given harvest years in the current domain and returns a newly
        /// created result for the caller to inspect.
        /// </summary>
        public static BusinessResult DeleteFromHarvestYearIds(IEnumerable<Guid> harvestYearIds, ConnectBase connect)
        {
            BusinessResult businessResult = new BusinessResult();

            // With no ids, the new result is returned as is, without opening a session.
            if (harvestYearIds.Any() == false)
            {
                return businessResult;
            }

            string sqlDeleteQuery = @"   DELETE FROM PV.IEUnsubscriptionElement
                                WHERE HarvestYearId IN (SELECT Id FROM @HarvestYearIds)
                                AND DomainId = @DomainId;";

            using (DataAccessSession<SqlDataExceptionHandler<object>> session = new DataAccessSession<SqlDataExceptionHandler<object>>(connect, businessResult))
            {
                using (DataAccessCommand command = session.CreateSqlCommand(sqlDeleteQuery))
                {                    
                    command.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());                   
                    command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@HarvestYearIds", harvestYearIds));
                    command.ExecuteNonQuery();
                }

                if (businessResult.IsSuccess)
                {
                    session.Complete();
                }
            }

            return businessResult;
        }

        /// <summary>
        /// Opens its own connection and returns the reader produced by ExecuteReader in
        /// businessResult.Value. This method neither reads nor disposes that reader, so the caller
        /// must consume and dispose it.
        /// </summary>
        internal static BusinessResult<IDataReader> Load(HashSet<Guid> idsToLoad)
        {
            BusinessResult<IDataReader> businessResult = new BusinessResult<IDataReader>();

            ConnectBase connect = new SqlConnect();
            connect.Open();

            // Because every join is an INNER JOIN, an element whose farm (Third), harvest year or
            // concept row is missing is not returned. Third and HarvestYear are also matched on
            // the element's domain. The farm's NationalIdentification is exposed under the alias
            // Siret, and HarvestYear.YearId under HarvestYear.
            string getUnknowElementQuery = @"SELECT IEUE.IdElement as IdElement, IEUE.ConceptId as ConceptId, C.NameResourceId, T.NationalIdentification as Siret, HY.YearId as HarvestYear, IEUE.UnsubscriptionDate as UnsubscriptionDate 
FROM PV.IEUnsubscriptionElement IEUE
INNER JOIN PV.Third T ON T.Id = IEUE.FarmId AND T.DomainId = IEUE.DomainId
INNER JOIN PV.HarvestYear HY ON HY.Id = IEUE.HarvestYearId AND HY.DomainId = IEUE.DomainId
INNER JOIN PV_System.Concept C ON C.Id = IEUE.ConceptId
WHERE IEUE.IdElement in (SELECT Id FROM @IdsToLoad)
AND IEUE.DomainId = @DomainId";

            using (DataAccessSession<SqlDataExceptionHandlerIEUnsubscriptionElement> session = new DataAccessSession<SqlDataExceptionHandlerIEUnsubscriptionElement>(connect, System.Transactions.TransactionScopeOption.RequiresNew, businessResult))
            {
                using (DataAccessCommand command = session.CreateSqlCommand(getUnknowElementQuery))
                {
                    command.Parameters.Clear();
                    command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                    command.Parameters.Add(SqlQueryService.CreateTableParameter("@IdsToLoad", idsToLoad));

                    DataAccessReaderResult result = command.ExecuteReader();
                    businessResult.Value = result;
                }
            }

            return businessResult;
        }

        /// <summary>
        /// Returns the distinct element ids that match one subscription code, any of the given
        /// farms, one harvest year and one concept in the current domain. The result's Value starts
        /// as an empty set, so a query with no matching rows yields an empty set rather than null.
        /// </summary>
        internal static BusinessResult<HashSet<Guid>> GetIdsbyConcept(Concept concept, DateTime? lastExportTimestamp, string subscriptionCode, List<Guid> farmIds, Guid harvestYearId)
        {
            BusinessResult<HashSet<Guid>> businessResult = new BusinessResult<HashSet<Guid>>
            {
                Value = new HashSet<Guid>()
            };

            string getIdsQuery = @"   SELECT IEUE.IdElement as ElementId
                                FROM PV.IEUnsubscriptionElement IEUE
                                WHERE IEUE.SubscriptionCode = @SubscriptionCode
                                    AND IEUE.FarmId in (SELECT Id FROM @FarmIds)
                                    AND IEUE.HarvestYearId = @HarvestYearId
                                    AND IEUE.ConceptId = @ConceptId
                                    AND IEUE.DomainId = @DomainId";

            if (lastExportTimestamp.HasValue)
            {
                // The date filter and the @LastExportDate parameter are both added only when a
                // timestamp is given, so the two conditions must stay in step. The comparison is
                // strict: an element unsubscribed exactly at the last export time is not returned.
                getIdsQuery += @" AND IEUE.UnsubscriptionDate > @LastExportDate;";
            }

            using (DataAccessSession<SqlDataExceptionHandlerIEUnsubscriptionElement> session = new DataAccessSession<SqlDataExceptionHandlerIEUnsubscriptionElement>(businessResult))
            {
                using (DataAccessCommand command = session.CreateSqlCommand(getIdsQuery))
                {
                    command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                    // The concept's string value must be an integer in invariant-culture form. For
                    // example, "12" becomes 12, while a non-numeric string makes Convert.ToInt32
                    // throw a FormatException.
                    command.Parameters.Add(SqlQueryService.CreateIntParameter("@ConceptId", Convert.ToInt32(EnumHelperPV.StringValueOf(concept), CultureInfo.InvariantCulture)));

                    if (lastExportTimestamp.HasValue)
                    {
                        command.Parameters.Add(SqlQueryService.CreateDateParameter("@LastExportDate", lastExportTimestamp.Value));
                    }

                    command.Parameters.Add(SqlQueryService.CreateStringParameter("@SubscriptionCode", subscriptionCode, false));
                    command.Parameters.Add(SqlQueryService.CreateTableParameter("@FarmIds", farmIds));
                    command.Parameters.Add(SqlQueryService.CreateGuidParameter("@HarvestYearId", harvestYearId));

                    using (DataAccessReaderResult reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            // Rows are read by the ElementId alias from the SELECT. The HashSet
                            // drops duplicates, although the table's key should not produce any
                            // for a single subscription code, farm set and domain.
                            businessResult.Value.Add(SqlQueryService.GetGuidFromDataReader(reader, "ElementId"));
                        }
                    }
                }
            }

            return businessResult;
        }

        /// <summary>
        /// Deletes records by element id alone, across all subscriptions, limited to the current
        /// domain.
        /// </summary>
        internal static BusinessResult DeleteIdsInUnsubscriptionElementTable(List<Guid> elementIdsToDelete)
        {
            // Unlike the other deletes, this method does not check for an empty list first. An
            // empty list still runs the DELETE, which then removes nothing. The query's errors are
            // collected into this new result, which is returned.
            BusinessResult businessResult = new BusinessResult();

            string deleteQuery = @"DELETE PV.IEUnsubscriptionElement
WHERE IdElement IN (SELECT Id FROM @ElementIdsToDelete)
AND DomainId = @DomainId";

            using (DataAccessSession<SqlDataExceptionHandlerIEUnsubscriptionElement> session = new DataAccessSession<SqlDataExceptionHandlerIEUnsubscriptionElement>(null, System.Transactions.TransactionScopeOption.RequiresNew, businessResult))
            {
                using (DataAccessCommand command = session.CreateSqlCommand(deleteQuery))
                {
                    command.Parameters.Clear();
                    command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                    command.Parameters.Add(SqlQueryService.CreateTableParameter("@ElementIdsToDelete", elementIdsToDelete));
                    command.ExecuteNonQuery();
                }

                // Commits only when no error was recorded, matching the pattern used by
                // AddOrUpdate.
                if (businessResult.IsSuccess)
                {
                    session.Complete();
                }
            }

            return businessResult;
        }

        /// <summary>
        /// Deletes the business objects themselves, not rows of PV.IEUnsubscriptionElement. Plot,
        /// Ilot and Lot elements are removed permanently through PlotDalService. Action elements
        /// are removed through InputActionService.
        /// </summary>
        public static BusinessResult Delete(List<UnsubscriptionElement> unsubscriptionElements, Concept concept)
        {
            BusinessResult result = new BusinessResult();

            switch (concept)
            {
                case Concept.Plot:
                case Concept.Ilot:
                case Concept.Lot:
                    // The element ids are put into a HashSet, so duplicates collapse before
                    // DeletePlots runs. The filter asks only for id-level information.
                    PlotDalService.DeletePlots(new PlotFilter()
                    {
                        FilterInfoLevels = Common.BusinessFilter.FilterInfoLevels.Id
                    },
                        new HashSet<Guid>(unsubscriptionElements.Select(item => item.IdElement).ToList()),
                        DeleteKinds.Permanent,
                        null,
                        result);
                    break;
                case Concept.Action:
                    // The out argument replaces the result created above, so for actions the
                    // returned object is the one produced by DeleteActions. The id list is passed
                    // as is, including any duplicates.
                    new InputActionService().DeleteActions(unsubscriptionElements.Select(item => item.IdElement).ToList(), ActionDeleteMode.Connection, out result);
                    break;
                default:
                    // Any concept other than Plot, Ilot, Lot or Action throws
                    // NotImplementedException instead of returning a result.
                    throw new NotImplementedException();
            }

            return result;
        }
    }
}
