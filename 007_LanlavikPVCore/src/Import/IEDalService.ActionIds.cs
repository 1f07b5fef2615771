/*
 * Reads export data from the PV database, always limited to the current domain: the action ids to
 * export for a set of plots, an operation's name, a stored export definition, and identity rows
 * for farms. Each public method opens its own RequiresNew transaction scope and Connect. A
 * SqlException is passed to SqlDataExceptionHandler, which records it on the returned
 * BusinessResult instead of letting it escape. GetActionIds builds its SQL from string fragments
 * chosen by status flags, last export timestamp, customer kind and export date range. Its two
 * private helpers add SQL and status ids that must match the parameters it adds later.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Data.SqlClient;
using System.Transactions;

using Lanlavik.Data;

using Lanlavik.Rights;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.Progiciel.Data;
using Lanlavik.PV.Common.Export;
using Lanlavik.PV.Common.Resources;
using Lanlavik.PV.Common.Action;
using Lanlavik.PV.Common.Right;

namespace Lanlavik.PV.Core.Import
{
    public partial class IEDalService
    {
        /// <summary>
        /// Returns, for each plot id in fieldIds, the ids of the actions linked to it through
        /// PV.ActionSupport. This includes plots of kind 4 that reach actions through their main
        /// plot. When lastExportTimeStamp is set, only actions that changed since then are
        /// returned, and what counts as a change depends on the customer kind. actionCount receives
        /// the number of rows read, which is the total length of all lists in the dictionary.
        /// </summary>
        public static BusinessResult<Dictionary<Guid, List<Guid>>> GetActionIds(List<Guid> fieldIds, ActionStatuses actionStatuses, DateTime? lastExportTimeStamp, bool hasSubscriptionCode, ExportFilterDatas exportCueParameters, out int actionCount)
        {
            BusinessResult<Dictionary<Guid, List<Guid>>> result = new BusinessResult<Dictionary<Guid, List<Guid>>>();
            // fieldIds later becomes the @PlotIds table parameter that every branch of the query
            // joins on, so a null list is rejected before any SQL is built.
            ParameterHelper.CheckNullParameter(fieldIds, "fieldIds");
            // An out parameter must be assigned before any return. It stays 0 if the query fails
            // before the first row is read.
            actionCount = 0;

            // Only ActionId and PlotId are read back. FarmGroupId and ActionOrder are selected
            // because the final ORDER BY sits after a UNION, and there it may only use columns in
            // the select list.
            string select = " SELECT PV.ActionSupport.ActionId as ActionId, PV.Plot.Id as PlotId, PV.Action.FarmGroupId, PV.Action.ActionOrder ";
            string from = "  FROM PV.ActionSupport ";
            // The inner join on PV.Plot keeps only plots of the current domain whose id is in
            // @PlotIds, so unrelated plots on the same support are excluded.
            string join = "  INNER JOIN PV.Plot ON PV.Plot.SupportId = PV.ActionSupport.SupportId\r\n                                        AND PV.Plot.DomainId = @DomainId\r\n                                        AND PV.Plot.Id IN (SELECT Id FROM @PlotIds)\r\n                                    INNER JOIN PV.Action ON PV.Action.Id = PV.ActionSupport.ActionId ";
            string where = " WHERE PV.ActionSupport.DomainId = @DomainId ";
            // Appended once, after every UNION branch, so it orders the whole combined result.
            // Each plot's list therefore comes out grouped by farm group and then in ActionOrder.
            string orderBy = " ORDER BY PV.Action.FarmGroupId, PV.Action.ActionOrder;";

            // Filled only for API customers with a last export timestamp; otherwise it adds
            // nothing to the final SQL.
            string unionQueryAPIExport = string.Empty;

            // Second branch: plots of kind 4 that are also in @PlotIds, joined to their main plot
            // through MainPlotId. The reported PlotId is the kind-4 plot itself. UNION, not UNION
            // ALL, drops identical rows, so a pair found by two branches is returned and counted
            // once.
            string unionSelectCIP = " UNION SELECT PV.ActionSupport.ActionId as ActionId, CIPPlot.Id as PlotId, PV.Action.FarmGroupId, PV.Action.ActionOrder  ";
            string unionFromCIP = " FROM PV.ActionSupport ";
            string unionJoinPlotCIP = " JOIN PV.Plot CIPPlot ON CIPPlot.SupportId = PV.ActionSupport.SupportId \r\n                                                        AND CIPPlot.DomainId = @DomainId\r\n                                                        AND CIPPlot.Id IN (SELECT Id FROM @PlotIds)\r\n                                                        AND CIPPlot.PVPlotKindId = 4\r\n                                                   JOIN PV.Action ON PV.Action.Id = PV.ActionSupport.ActionId \r\n                                                   JOIN PV.Plot MainPlot ON MainPlot.Id = CIPPlot.MainPlotId AND MainPlot.DomainId = @DomainId";
            string unionWhereCIP = " WHERE PV.ActionSupport.DomainId = @DomainId ";

            // Fragments of a third, API-only branch for kind-4 plots. Apart from the status
            // condition added below, they stay empty unless the API timestamp case sets them.
            string unionSelectApiCIP = string.Empty;
            string unionFromApiCIP = string.Empty;
            string unionJoinPlotApiCIP = string.Empty;
            string unionWhereApiCIP = string.Empty;

            List<int> actionStatusIds = new List<int>();


            // The customer kind decides which joins and change conditions are added when a last
            // export timestamp is given.
            CustomerKind customerKind = FunctionManagerServerHelper.GetSolutionCustomerKind();

            // The same status condition is put in every branch's where string so all branches
            // return the same statuses. The @ActionStatusIds parameter is added later under the
            // identical condition, because SQL that names a table variable without a matching
            // parameter fails.
            if (actionStatuses != ActionStatuses.All)
            {
                where += " AND PV.Action.ActionStatusId IN (SELECT Id FROM @ActionStatusIds) ";
                unionWhereCIP += " AND PV.Action.ActionStatusId IN (SELECT Id FROM @ActionStatusIds) ";
                unionWhereApiCIP += " AND PV.Action.ActionStatusId IN (SELECT Id FROM @ActionStatusIds) ";
                // Turns the flags into the integer status ids passed as @ActionStatusIds.
                FillActionStatusIds(actionStatuses, actionStatusIds);
            }

            // Without a timestamp there is no incremental filter: every action of the listed
            // plots, with the chosen statuses, is returned.
            if (lastExportTimeStamp != null)
            {
                // SI case: both the main and the kind-4 branches inner-join the plot's
                // specification and the farm group's collaboration row for that specification.
                // Plots without such a row drop out. A row is kept when the consent, the plot's
                // attachment to the specification or the action itself is newer than the
                // timestamp. The kind-4 branch takes the specification from the main plot.
                if (customerKind == CustomerKind.SI)
                {
                    join += " JOIN PV.Specification_Plot SpecifPlot ON SpecifPlot.PlotId = Plot.Id\r\n                                    JOIN PV.Specification Cdc ON Cdc.Id = SpecifPlot.SpecificationId AND Cdc.DomainId = @DomainId  \r\n                                    JOIN PV.Farm Farm ON Farm.FarmId = PV.Plot.FarmId AND Farm.DomainId = @DomainId \r\n                                    JOIN PV.FarmGroup FarmGroup On FarmGroup.Id = Farm.FarmGroupId AND FarmGroup.DomainId = @DomainId \r\n                                    JOIN PV.FarmGroupCollabPlatform FarmGroupCollab ON FarmGroupCollab.FarmGroupId = FarmGroup.Id AND FarmGroupCollab.DomainId = @DomainId AND FarmGroupCollab.SpecificationId = Cdc.Id";
                    unionJoinPlotCIP += "  JOIN PV.Specification_Plot SpecifPlot ON SpecifPlot.PlotId = MainPlot.Id\r\n                                                      JOIN PV.Specification Cdc ON Cdc.Id = SpecifPlot.SpecificationId AND Cdc.DomainId = @DomainId\r\n                                                      JOIN PV.Farm Farm ON Farm.FarmId = CIPPlot.FarmId\r\n                                                      JOIN PV.FarmGroup FarmGroup On FarmGroup.Id = Farm.FarmGroupId AND FarmGroup.DomainId = @DomainId\r\n                                                      JOIN PV.FarmGroupCollabPlatform FarmGroupCollab ON FarmGroupCollab.FarmGroupId = FarmGroup.Id \r\n                                                        AND FarmGroupCollab.DomainId = @DomainId AND FarmGroupCollab.SpecificationId = Cdc.Id ";
                    unionWhereCIP += " AND ( FarmGroupCollab.ConsentementUTCDate > @LastExportTimeStamp\r\n                                                            OR SpecifPlot.AttachementUTCDate > @LastExportTimeStamp\r\n                                                            OR PV.Action.LastModificationUTCDate > @LastExportTimeStamp) ";
                    where += " AND ( FarmGroupCollab.ConsentementUTCDate > @LastExportTimeStamp\r\n                                        OR SpecifPlot.AttachementUTCDate > @LastExportTimeStamp\r\n                                        OR PV.Action.LastModificationUTCDate > @LastExportTimeStamp) ";
                }
                else if (customerKind == CustomerKind.API)
                {
                    // API case. The copies of from, join and where are taken here, before the API
                    // joins and timestamp conditions are added to the originals. So the extra
                    // branch starts from the base query plus the status condition only. Strings
                    // are immutable, so later += on join and where leave the copies untouched.
                    string unionSelectApiExport = " UNION SELECT PV.ActionSupport.ActionId as ActionId, PV.Plot.Id as PlotId, PV.Action.FarmGroupId, PV.Action.ActionOrder ";
                    string unionJoinApiExport = join;
                    string unionFromApiExport = from;
                    string unionWhereApiExport = where;

                    unionSelectApiCIP = " UNION SELECT PV.ActionSupport.ActionId as ActionId, CIPPlot.Id as PlotId, PV.Action.FarmGroupId, PV.Action.ActionOrder  ";
                    unionFromApiCIP = " FROM PV.ActionSupport ";
                    unionJoinPlotApiCIP = " JOIN PV.Plot CIPPlot ON CIPPlot.SupportId = PV.ActionSupport.SupportId \r\n                                                    AND CIPPlot.DomainId = @DomainId\r\n                                                    AND CIPPlot.Id IN (SELECT Id FROM @PlotIds)\r\n                                                    AND CIPPlot.PVPlotKindId = 4\r\n                                                 JOIN PV.Action ON PV.Action.Id = PV.ActionSupport.ActionId \r\n                                                 JOIN PV.Plot MainPlot ON MainPlot.Id = CIPPlot.MainPlotId AND MainPlot.DomainId = @DomainId";
                    // Prefixes the WHERE keyword to whatever status condition was already
                    // collected for this branch, so the status filter ends up after the WHERE.
                    unionWhereApiCIP = " WHERE PV.ActionSupport.DomainId = @DomainId " + unionWhereApiCIP;

                    // The main and kind-4 branches now keep only farm groups with
                    // OrganismClientKindId 1 and a non-empty CustomerId.
                    join += " JOIN PV.Farm Farm ON Farm.FarmId = PV.Plot.FarmId AND Farm.DomainId = @DomainId \r\n                                    JOIN PV.FarmGroup FarmGroup On FarmGroup.Id = Farm.FarmGroupId AND FarmGroup.DomainId = @DomainId AND OrganismClientKindId = 1 AND LEN(CustomerId) > 0 ";
                    unionJoinPlotCIP += " JOIN PV.Farm Farm ON Farm.FarmId = CIPPlot.FarmId AND Farm.DomainId = @DomainId \r\n                                                     JOIN PV.FarmGroup FarmGroup On FarmGroup.Id = Farm.FarmGroupId AND FarmGroup.DomainId = @DomainId AND OrganismClientKindId = 1 AND LEN(CustomerId) > 0 ";

                    // The extra API branches take the opposite set: farm groups whose kind is not
                    // 1 or whose CustomerId is empty or null. A farm group is therefore handled by
                    // one side or the other, never both.
                    unionJoinApiExport += " JOIN PV.Farm Farm ON Farm.FarmId = PV.Plot.FarmId AND Farm.DomainId = @DomainId \r\n                                    JOIN PV.FarmGroup FarmGroup On FarmGroup.Id = Farm.FarmGroupId AND FarmGroup.DomainId = @DomainId  AND((OrganismClientKindId <> 1)OR(LEN(CustomerId) = 0 or CustomerId Is Null)) ";
                    unionJoinPlotApiCIP += " JOIN PV.Farm Farm ON Farm.FarmId = CIPPlot.FarmId AND Farm.DomainId = @DomainId \r\n                                    JOIN PV.FarmGroup FarmGroup On FarmGroup.Id = Farm.FarmGroupId AND FarmGroup.DomainId = @DomainId  AND((OrganismClientKindId <> 1)OR(LEN(CustomerId) = 0 or CustomerId Is Null)) ";

                    // As in the SI case, FarmGroupCollab is matched on the specification, so only
                    // consents given for the plot's own specification count.
                    join += "  JOIN PV.Specification_Plot SpecifPlot ON SpecifPlot.PlotId = Plot.Id\r\n                                     JOIN PV.Specification Cdc ON Cdc.Id = SpecifPlot.SpecificationId AND Cdc.DomainId = @DomainId  \r\n                                     JOIN PV.FarmGroupCollabPlatform FarmGroupCollab ON FarmGroupCollab.FarmGroupId = FarmGroup.Id AND FarmGroupCollab.DomainId = @DomainId AND FarmGroupCollab.SpecificationId = Cdc.Id ";

                    // In the kind-4 branch the specification comes from the main plot, matching
                    // the SI case.
                    unionJoinPlotCIP += "  JOIN PV.Specification_Plot SpecifPlot ON SpecifPlot.PlotId = MainPlot.Id\r\n                                     JOIN PV.Specification Cdc ON Cdc.Id = SpecifPlot.SpecificationId AND Cdc.DomainId = @DomainId  \r\n                                     JOIN PV.FarmGroupCollabPlatform FarmGroupCollab ON FarmGroupCollab.FarmGroupId = FarmGroup.Id AND FarmGroupCollab.DomainId = @DomainId AND FarmGroupCollab.SpecificationId = Cdc.Id ";

                    where += " AND (SpecifPlot.AttachementUTCDate > @LastExportTimeStamp\r\n                                    OR PV.Action.LastModificationUTCDate > @LastExportTimeStamp\r\n                                    OR FarmGroupCollab.ConsentementUTCDate > @LastExportTimeStamp) ";
                    // Same three change dates as the main branch: attachment, action modification
                    // or consent after the timestamp.
                    unionWhereCIP += "AND (SpecifPlot.AttachementUTCDate > @LastExportTimeStamp\r\n                                                            OR PV.Action.LastModificationUTCDate > @LastExportTimeStamp\r\n                                                            OR FarmGroupCollab.ConsentementUTCDate > @LastExportTimeStamp) ";

                    // With a subscription code, the farm groups outside the customer set are
                    // joined to the plot's specification, with no consent row required. A row
                    // counts as changed when the specification's platform linking, the plot's
                    // attachment or the action is newer than the timestamp.
                    if (hasSubscriptionCode)
                    {
                        unionJoinApiExport += " JOIN PV.Specification_Plot SpecifPlot ON SpecifPlot.PlotId = Plot.Id\r\n                                    JOIN PV.Specification Cdc ON Cdc.Id = SpecifPlot.SpecificationId  AND Cdc.DomainId = @DomainId  ";
                        unionJoinPlotApiCIP += " JOIN PV.Specification_Plot SpecifPlot ON SpecifPlot.PlotId = MainPlot.Id\r\n                                    JOIN PV.Specification Cdc ON Cdc.Id = SpecifPlot.SpecificationId  AND Cdc.DomainId = @DomainId  ";
                        unionWhereApiExport += " AND (Cdc.PlatformLinkingUTCDate > @LastExportTimeStamp\r\n                                        OR SpecifPlot.AttachementUTCDate > @LastExportTimeStamp\r\n                                        OR PV.Action.LastModificationUTCDate > @LastExportTimeStamp) ";
                        unionWhereApiCIP += " AND (Cdc.PlatformLinkingUTCDate > @LastExportTimeStamp\r\n                                                                OR SpecifPlot.AttachementUTCDate > @LastExportTimeStamp\r\n                                                                OR PV.Action.LastModificationUTCDate > @LastExportTimeStamp) ";
                    }
                    else
                    {
                        // Without a subscription code, only the action's own modification date
                        // counts, and no specification join is added. Plots without a
                        // specification still qualify.
                        unionWhereApiExport += " AND PV.Action.LastModificationUTCDate > @LastExportTimeStamp ";
                        unionWhereApiCIP += " AND PV.Action.LastModificationUTCDate > @LastExportTimeStamp ";
                    }

                    // Assembled here and inserted right after the main branch when the full
                    // statement is built.
                    unionQueryAPIExport = unionSelectApiExport + unionFromApiExport + unionJoinApiExport + unionWhereApiExport;
                }
            }

            where = FillWhereQueryWithExportCueParameters(exportCueParameters, where);

            string sql;
            // Branch order: main query, optional API export branch, kind-4 branch, then the API
            // kind-4 branch added below; ORDER BY comes last. All branches select the same four
            // columns, which UNION requires.
            sql = select + from + join + where + unionQueryAPIExport + unionSelectCIP + unionFromCIP + unionJoinPlotCIP + unionWhereCIP;

            // The API kind-4 branch is appended only for API customers. For other kinds its
            // fragments are never used.
            if (customerKind == CustomerKind.API)
            {
                sql = sql + unionSelectApiCIP + unionFromApiCIP + unionJoinPlotApiCIP + unionWhereApiCIP;
            }

            // The ORDER BY must be the very last clause; placed before a UNION it would be a
            // syntax error.
            sql += orderBy;

            // RequiresNew runs this read in its own transaction, separate from any ambient
            // transaction of the caller.
            using (TransactionScope scope = Lanlavik.Data.TransactionScopeHelper.GetNewTransactionScope(TransactionScopeOption.RequiresNew))
            {
                using (Connect connect = new Connect())
                {
                    try
                    {
                        connect.Open();
                        using (SqlCommand command = connect.CreateSqlCommand(sql))
                        {
                            command.Parameters.Clear();
                            command.Parameters.Add(SqlQueryService.CreateDomainIdParameter("@DomainId"));
                            command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@PlotIds", fieldIds));
                            // Each optional parameter is added under the same condition that put
                            // its name into the SQL, so every referenced variable is declared.
                            if (actionStatuses != ActionStatuses.All)
                            {
                                command.Parameters.Add(SqlQueryService.CreateIntTableParameter("@ActionStatusIds", actionStatusIds));
                            }
                            if (lastExportTimeStamp != null)
                            {
                                command.Parameters.Add(SqlQueryService.CreateDateParameter("@LastExportTimeStamp", lastExportTimeStamp.Value));
                            }
                            // Must mirror the checks in FillWhereQueryWithExportCueParameters: the
                            // dates are bound only when both are present on a differential export,
                            // exactly when the BETWEEN clause was added.
                            if (exportCueParameters != null && exportCueParameters.IsDiferential)
                            {
                                if (exportCueParameters.StartingDate != null)
                                {
                                    if (exportCueParameters.EndingDate != null)
                                    {
                                        // .Date truncates both bounds to midnight, and BETWEEN
                                        // includes both ends.
                                        command.Parameters.Add(SqlQueryService.CreateDateParameter("@StartingDate", exportCueParameters.StartingDate.Value.Date));
                                        command.Parameters.Add(SqlQueryService.CreateDateParameter("@EndingDate", exportCueParameters.EndingDate.Value.Date));
                                    }
                                }
                            }
                            using (SqlDataReader dataReader = command.ExecuteReader())
                            {
                                // Keyed by PlotId; each list keeps the order in which the rows
                                // arrive.
                                Dictionary<Guid, List<Guid>> actions = new Dictionary<Guid, List<Guid>>();

                                while (dataReader.Read())
                                {
                                    // For rows from the kind-4 branches this is the kind-4 plot's
                                    // id, which was also in fieldIds.
                                    Guid currentFieldId = SqlQueryService.GetGuidFromDataReader(dataReader, "PlotId");

                                    // Example: rows (P1,A1), (P1,A2), (P2,A3) give {P1:[A1,A2],
                                    // P2:[A3]}, with actionCount 3.
                                    if (actions.ContainsKey(currentFieldId))
                                    {
                                        actions[currentFieldId].Add(SqlQueryService.GetGuidFromDataReader(dataReader, "ActionId"));
                                    }
                                    else
                                    {
                                        List<Guid> actionIds = new List<Guid>() { SqlQueryService.GetGuidFromDataReader(dataReader, "ActionId") };
                                        actions.Add(currentFieldId, actionIds);
                                    }

                                    // Counts rows, not distinct actions: an action linked to two
                                    // plots is counted twice.
                                    actionCount++;
                                }

                                result.Value = actions;
                            }
                        }
                        // Completed only after every row has been read; on an exception the scope
                        // is disposed without completing.
                        scope.Complete();
                    }
                    catch (SqlException ex)
                    {
                        // The error is recorded on result and result.Value stays unset. Exceptions
                        // other than SqlException are not caught here and propagate.
                        new SqlDataExceptionHandler<object>().Analyze(ex, result);
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Adds the BETWEEN filter on the action's starting date only for a differential export
        /// that has both a starting and an ending date; otherwise the where string comes back
        /// unchanged. If only one date is set, no range filter is applied at all.
        /// </summary>
        private static string FillWhereQueryWithExportCueParameters(ExportFilterDatas exportCueParameters, string whereQuery)
        {
            if (exportCueParameters != null && exportCueParameters.IsDiferential)
            {
                if (exportCueParameters.StartingDate != null)
                {
                    if (exportCueParameters.EndingDate != null)
                    {
                        whereQuery += " AND PV.Action.StartingDate BETWEEN @StartingDate AND @EndingDate ";
                    }
                }
            }
            return whereQuery;
        }


        /// <summary>
        /// Each of the three flags is tested on its own and adds its status id in a fixed order.
        /// For example, InProgress|Done yields [InProgress, Done]. A value carrying none of the
        /// three flags leaves the list empty.
        /// </summary>
        private static void FillActionStatusIds(ActionStatuses actionStatuses, List<int> actionStatusIds)
        {
            if ((actionStatuses & ActionStatuses.InProgress) == ActionStatuses.InProgress)
            {
                actionStatusIds.Add((int)ActionStatusId.InProgress);
            }

            if ((actionStatuses & ActionStatuses.Done) == ActionStatuses.Done)
            {
                actionStatusIds.Add((int)ActionStatusId.Done);
            }

            if ((actionStatuses & ActionStatuses.Validated) == ActionStatuses.Validated)
            {
                actionStatusIds.Add((int)ActionStatusId.Validated);
            }
        }

         /// <summary>
         /// Reads the name of one operation in the current domain; an id from another domain finds
         /// no row.
         /// </summary>
         public static BusinessResult<string> GetOperationName(Guid operationId)
        {
            BusinessResult<string> result = new BusinessResult<string>();
            ParameterHelper.CheckNullParameter(operationId, "operationId");
            string sql = "SELECT PV.Operation.Name as Name from PV.Operation WHERE Id=@OperationId And DomainId = @DomainId";
            using (TransactionScope scope = TransactionScopeHelper.GetNewTransactionScope(TransactionScopeOption.RequiresNew))
            {
                using (Connect connect = new Connect())
                {
                    try
                    {
                        connect.Open();
                        using (SqlCommand command = connect.CreateSqlCommand(sql))
                        {
                            command.Parameters.Clear();
                            command.Parameters.Add(SqlQueryService.CreateDomainIdParameter("@DomainId"));
                            command.Parameters.Add(SqlQueryService.CreateGuidParameter("@OperationId", operationId));


                            using (SqlDataReader dataReader = command.ExecuteReader())
                            {
                                // Only the first row is used; the loop breaks right away. If no
                                // row matches, result.Value keeps its default.
                                while (dataReader.Read())
                                {
                                    result.Value = SqlQueryService.GetStringFromDataReader(dataReader, "Name");
                                    break;
                                }
                            }
                        }
                        scope.Complete();
                    }
                    catch (SqlException ex)
                    {
                        // A SqlException is recorded on the result, and the scope is left
                        // uncompleted.
                        new SqlDataExceptionHandler<object>().Analyze(ex, result);
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Builds an ExportParameters for the stored export: its base settings first, then its
        /// concepts, each filled with its variables. All concepts and variables are loaded over a
        /// single open connection.
        /// </summary>
        public static BusinessResult<ExportParameters> LoadExportParameter(Guid exportId)
        {
            BusinessResult<ExportParameters> result = new BusinessResult<ExportParameters>();
            // A separate result object handed to GetFunctions. It is not the result returned by
            // this method.
            BusinessResult businessResult = new BusinessResult();

            ParameterHelper.CheckNullParameter(exportId, "exportId");

            ExportParameters exportParameters = new ExportParameters();
            // CreateIEParameter fills the instance passed in, and its Value is cast back to
            // ExportParameters. This call runs before the transaction scope and connection below
            // are opened.
            exportParameters = (ExportParameters)CreateIEParameter(exportId, null, exportParameters, null).Value;

            using (TransactionScope scope = TransactionScopeHelper.GetNewTransactionScope(TransactionScopeOption.RequiresNew))
            {
                using (Connect connect = new Connect())
                {
                    try
                    {
                        connect.Open();

                        exportParameters.ExportConcepts = CreateExportConcept(exportId, connect);
                        // Loaded once and shared by every CreateExportVariables call in the loop.
                        FunctionManager functionManager = ComputeRightDalService.GetFunctions(connect, businessResult, false);

                        // An index loop is used because each concept is replaced in place by the
                        // object CreateExportVariables returns.
                        for (int i = 0; i < exportParameters.ExportConcepts.Count; i++)
                        {
                            exportParameters.ExportConcepts[i] = CreateExportVariables(connect, exportId, exportParameters.ExportConcepts[i], functionManager);
                        }

                        // The scope is completed and the value published only when result carries
                        // no violations.
                        if (!result.HasViolations())
                        {
                            scope.Complete();

                            result.Value = exportParameters;
                        }
                    }
                    catch (SqlException ex)
                    {
                        // Sets Value to null and returns inside the using blocks. This disposes
                        // the connection and the uncompleted scope on the way out.
                        new SqlDataExceptionHandler<ExportParameters>().Analyze(ex, result);

                        result.Value = null;
                        return result;
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Returns one identity row per farm: id, name, national identification as Siret, PAC
        /// identification as Pacage, farm group, company and country code. The rows are sorted by
        /// national identification. concept tells how ids is read: as plot ids for Field, or as
        /// farm ids for BusinessSite.
        /// </summary>
        public static BusinessResult<List<FarmInfoExport>> GetFarmInfos(List<Guid> ids, Concept concept)
        {
            ParameterHelper.CheckNullParameter(ids, "ids");
            ParameterHelper.CheckNullParameter(concept, "concept");

            BusinessResult<List<FarmInfoExport>> result = new BusinessResult<List<FarmInfoExport>>();
            SqlCommand command;
            SqlDataReader dataReader;
            string sql;

            List<FarmInfoExport> siretIds = new List<FarmInfoExport>();

            using (TransactionScope scope = Lanlavik.Data.TransactionScopeHelper.GetNewTransactionScope(TransactionScopeOption.RequiresNew))
            {
                using (Connect connect = new Connect())
                {
                    try
                    {
                        connect.Open();

                        // DISTINCT collapses the repeated rows that appear when several listed
                        // plots belong to the same farm. The country code comes from a scalar
                        // subquery on the third's location. If that subquery returned more than
                        // one row, SQL Server would raise an error, which ends in the catch below
                        // with a null Value.
                        sql = @"SELECT DISTINCT PV.Farm.FarmId as FarmId,
                                                     PV.FarmGroup.CompanyId as CompanyId,
                                                     PV.Farm.FarmGroupId as FarmGroupId,
                                                     PV.Third.Name as Name,
                                                     PV.Third.NationalIdentification as NationalIdentification,
                                                     PV.Farm.PACIdentification as PACIdentification,
                                                     (SELECT PV_System.Country.Code
                                                      FROM PV_System.Country
                                                      WHERE PV_System.Country.LocationId = PV.Third.CountryLocationId
                                                     ) as CountryCodeISO
                                              FROM PV.Farm 
                                                INNER JOIN PV.Third ON PV.Third.Id = PV.Farm.FarmId 
                                                INNER JOIN PV.FarmGroup ON PV.Farm.FarmGroupId = PV.FarmGroup.Id 
                                             ";

                        switch (concept)
                        {
                            case Common.Concept.Field:
                                // Field: ids are plot ids, matched through the farm's plots in the
                                // same domain. A farm with three listed plots joins three times,
                                // and DISTINCT leaves one row.
                                sql += @"INNER JOIN PV.Plot ON (PV.Plot.FarmId = PV.Farm.FarmId AND PV.Plot.DomainId = PV.Farm.DomainId) 
                                                       INNER JOIN @ids I ON (I.Id = PV.Plot.Id) ";
                                break;
                            case Concept.BusinessSite:
                                // BusinessSite: ids are farm ids and are matched directly.
                                sql += @"INNER JOIN @ids I ON (I.Id = PV.Farm.FarmId) ";
                                break;
                        }

                        sql += @"WHERE PV.Farm.DomainId = @DomainId 
                                               ORDER BY PV.Third.NationalIdentification";

                        using (command = connect.CreateSqlCommand(sql))
                        {
                            command.Parameters.Clear();
                            command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                            command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@ids", ids));

                            using (dataReader = command.ExecuteReader())
                            {
                                while (dataReader.Read())
                                {
                                    {
                                        // One FarmInfoExport per row. Siret and Pacage are filled
                                        // from NationalIdentification and PACIdentification.
                                        FarmInfoExport siret = new FarmInfoExport();
                                        siret.Id = SqlQueryService.GetGuidFromDataReader(dataReader, "FarmId");
                                        siret.Name = SqlQueryService.GetStringFromDataReader(dataReader, "Name");
                                        siret.Siret = SqlQueryService.GetStringFromDataReader(dataReader, "NationalIdentification");
                                        siret.Pacage = SqlQueryService.GetStringFromDataReader(dataReader, "PACIdentification");
                                        siret.FarmGroupId = SqlQueryService.GetGuidFromDataReader(dataReader, "FarmGroupId");
                                        siret.CompanyId = SqlQueryService.GetGuidFromDataReader(dataReader, "CompanyId");
                                        siret.CountryCodeISO = SqlQueryService.GetStringFromDataReader(dataReader, "CountryCodeISO");

                                        siretIds.Add(siret);
                                    }
                                }
                            }
                        }
                    }
                    catch (SqlException ex)
                    {
                        // On a SqlException the error is recorded and the method returns with a
                        // null Value instead of a partial list.
                        new SqlDataExceptionHandler<FarmInfoExport>().Analyze(ex, result);

                        result.Value = null;
                        return result;
                    }
                }
            }

            // The list is published only after the reader has been fully consumed.
            result.Value = siretIds;
            return result;
        }

        /// <summary>
        /// Same farm identity query as GetFarmInfos, with ids always read as farm ids. Rows are
        /// then filtered in code: with needSiretInfos only farms having a national identification
        /// are kept, otherwise only farms having a PAC identification.
        /// </summary>
        public static BusinessResult<List<FarmInfoExport>> GetFarmWithPacageOrSiretInfos(List<Guid> ids, bool needSiretInfos)
        {
            ParameterHelper.CheckNullParameter(ids, "ids");

            BusinessResult<List<FarmInfoExport>> result = new BusinessResult<List<FarmInfoExport>>();
            SqlCommand command;
            SqlDataReader dataReader;
            string sql;

            List<FarmInfoExport> entities = new List<FarmInfoExport>();

            using (TransactionScope scope = Lanlavik.Data.TransactionScopeHelper.GetNewTransactionScope(TransactionScopeOption.RequiresNew))
            {
                using (Connect connect = new Connect())
                {
                    try
                    {
                        connect.Open();

                        sql = @"SELECT DISTINCT PV.Farm.FarmId as FarmId,
                                                     PV.FarmGroup.CompanyId as CompanyId,
                                                     PV.Farm.FarmGroupId as FarmGroupId,
                                                     PV.Third.Name as Name,
                                                     PV.Third.NationalIdentification as NationalIdentification,
                                                     PV.Farm.PACIdentification as PACIdentification,
                                                     (SELECT PV_System.Country.Code
                                                      FROM PV_System.Country
                                                      WHERE PV_System.Country.LocationId = PV.Third.CountryLocationId
                                                     ) as CountryCodeISO
                                              FROM PV.Farm 
                                                INNER JOIN PV.Third ON PV.Third.Id = PV.Farm.FarmId 
                                                INNER JOIN PV.FarmGroup ON PV.Farm.FarmGroupId = PV.FarmGroup.Id 
                                             ";

                        // ids are treated as farm ids; there is no plot variant here.
                        sql += @"INNER JOIN @ids I ON (I.Id = PV.Farm.FarmId) ";

                        sql += @"WHERE PV.Farm.DomainId = @DomainId 
                                               ORDER BY PV.Third.NationalIdentification";

                        using (command = connect.CreateSqlCommand(sql))
                        {
                            command.Parameters.Clear();
                            command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                            command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@ids", ids));

                            using (dataReader = command.ExecuteReader())
                            {
                                while (dataReader.Read())
                                {
                                    // Example: a farm with a national identification but an empty
                                    // PAC identification is kept when needSiretInfos is true and
                                    // skipped when it is false. A null and an empty string are
                                    // treated the same.
                                    if ((!needSiretInfos && !string.IsNullOrEmpty(SqlQueryService.GetStringFromDataReader(dataReader, "PACIdentification"))) ||
                                        (needSiretInfos && !string.IsNullOrEmpty(SqlQueryService.GetStringFromDataReader(dataReader, "NationalIdentification"))))
                                    {
                                        FarmInfoExport exports = new FarmInfoExport();
                                        exports.Id = SqlQueryService.GetGuidFromDataReader(dataReader, "FarmId");
                                        exports.Name = SqlQueryService.GetStringFromDataReader(dataReader, "Name");
                                        exports.Siret = SqlQueryService.GetStringFromDataReader(dataReader, "NationalIdentification");
                                        exports.Pacage = SqlQueryService.GetStringFromDataReader(dataReader, "PACIdentification");
                                        exports.FarmGroupId = SqlQueryService.GetGuidFromDataReader(dataReader, "FarmGroupId");
                                        exports.CompanyId = SqlQueryService.GetGuidFromDataReader(dataReader, "CompanyId");
                                        exports.CountryCodeISO = SqlQueryService.GetStringFromDataReader(dataReader, "CountryCodeISO");

                                        entities.Add(exports);
                                    }
                                }
                            }
                        }
                    }
                    catch (SqlException ex)
                    {
                        // On a SqlException the error is recorded and Value is set to null, so
                        // callers get no partial list.
                        new SqlDataExceptionHandler<FarmInfoExport>().Analyze(ex, result);

                        result.Value = null;
                        return result;
                    }
                }
            }

            // Holds only the farms that passed the identifier filter. The list is empty, not null,
            // when none did.
            result.Value = entities;
            return result;
        }

    }
}
