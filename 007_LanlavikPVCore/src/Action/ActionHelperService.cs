using Lanlavik.Data;
using Lanlavik.Data.SqlClient;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Action;
using Lanlavik.PV.Common.DalTools;
using Microsoft.Data.SqlClient;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Transactions;
using Lanlavik.Progiciel.Data;

namespace Lanlavik.PV.Core.Action
{
    /// <summary>
    /// Provides helper methods for retrieving information related to agricultural actions and their associated supports
    /// or supplies.
    /// </summary>
    public static class ActionHelperService
    {
        /// <summary>
        /// Retrieves the unique identifiers of all valid actions from the specified collection.
        /// </summary>
        /// <param name="actions">The collection of actions to evaluate. Cannot be null.</param>
        /// <param name="businessResult">The business result object used to track the status and messages of the retrieval process. If null, a new instance
        /// will be created internally.</param>
        /// <returns>A list containing the unique identifiers of the successfully processed actions. The list will be empty if no
        /// valid identifiers are found.</returns>
        public static List<Guid> GetExistingActionIds(ActionCollection actions, BusinessResult businessResult)
        {
            // Actions whose Id is found in the PV.Action table under the current domain are
            // returned. Ids that are missing, or that belong to another domain, are left out.
            ParameterHelper.CheckNullParameter(actions, "actions");

            // A null businessResult is replaced by a local one, so any SQL error recorded in it is
            // not seen by the caller.
            if (businessResult == null) businessResult = new BusinessResult();
            List<Guid> actionIds = new List<Guid>();
            List<Guid> actionIdsParam = new List<Guid>();
            string sqlRequest =
            @"SELECT
                                    PV.Action.Id 
                                FROM
                                    PV.Action
                                WHERE
                                    PV.Action.Id IN (SELECT id FROM @actionIdList) 
                                    AND
                                    PV.Action.DomainId = @DomainId;";

            foreach (Common.Action.Action action in actions)
            {
                actionIdsParam.Add(action.Id);
            }
            // The query runs in its own transaction, separate from any ambient one. The scope is
            // completed even after a caught SqlException, and the ids read so far are still
            // returned.
            using (var scope = TransactionScopeHelper.GetNewTransactionScope(TransactionScopeOption.RequiresNew))
            {
                using (Connect connect = new Connect())
                {
                    try
                    {
                        connect.Open();

                        using (var sqlCommand = connect.CreateSqlCommand(sqlRequest))
                        {
                            sqlCommand.Parameters.Clear();

                            // create the GUID list parameter
                            sqlCommand.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@actionIdList", actionIdsParam));
                            sqlCommand.Parameters.Add(SqlQueryService.CreateDomainIdParameter());

                            using (var dataReader = sqlCommand.ExecuteReader())
                            {
                                while (dataReader.Read())
                                {
                                    Guid id = SqlQueryService.GetGuidFromDataReader(dataReader, "Id");

                                    if (!GuidHelper.IsNullOrEmpty(id))
                                    {
                                        actionIds.Add(id);
                                    }
                                }
                            }
                        }
                    }
                    catch (SqlException ex)
                    {
                        // Only the first action is passed to the handler to give context for the
                        // error. When the collection is empty it receives null.
                        new SqlDataExceptionHandlerAction().Analyze(ex, actions.FirstOrDefault(), businessResult);
                    }
                }

                scope.Complete();
            }
            return actionIds;
        }

        /// <summary>
        /// Counts the rows in tableName that link to any of the given actions within the current
        /// domain, so an action with three supports counts three times. tableName is inserted into
        /// the SQL text directly, so it must come from the fixed names used by the public wrappers
        /// in this class.
        /// </summary>
        private static BusinessResult<int> GetActionSupportProdFactCount(List<Guid> actionIds, string tableName, ConnectBase connect)
        {
            ParameterHelper.CheckNullParameter(actionIds, "actionIds");
            ParameterHelper.CheckNullParameter(tableName, "tableName");

            var result = new BusinessResult<int>();

            using (var session = new DataAccessSession<SqlDataExceptionHandler<object>>(connect, result))
            {
                string request = $@" SELECT COUNT({tableName}.ActionId) as CountSupport
										FROM {tableName}
										WHERE {tableName}.ActionId IN (Select Id FROM @ActionIds)
										AND {tableName}.DomainId = @DomainId;";

                using (Lanlavik.Data.SqlClient.DataAccessCommand command = session.CreateSqlCommand(request))
                {
                    command.Parameters.Add(Common.DalTools.SqlQueryService.CreateGuidTableParameter("@ActionIds", actionIds));
                    command.SetParam("@DomainId", Common.DalTools.SqlQueryService.GetCurrentDomainId());

                    using (DataAccessScalarResult countResult = command.ExecuteScalar())
                    {
                        // COUNT always returns one row, so with no matching rows the value is 0
                        // and not null.
                        result.Value = Convert.ToInt32(countResult.CommandResult, System.Globalization.CultureInfo.InvariantCulture);
                    }
                }

                // The session is completed only on success. On failure Value is reset to 0, so
                // callers should check IsSuccess rather than read a zero as "no links".
                if (result.IsSuccess)
                {
                    session.Complete();
                }
                else result.Value = 0;
            }

            return result; 
        }

        /// <summary>
        /// Retrieves the count of supplies used for actions with the specified identifiers.
        /// </summary>
        /// <param name="actionIds">The list of unique identifiers for the actions to count supplies for. Cannot be null.</param>
        /// <param name="connect">The database connection to use for retrieving the count of supplies per action.</param>
        /// <returns>A result containing the number of times the specified actions were used in supports.</returns>
        public static BusinessResult<int> GetActionSupportSupplyCount(List<Guid> actionIds, ConnectBase connect)
        {
            return GetActionSupportProdFactCount(actionIds, "PV.ActionSupport_Supply", connect);
        }

        /// <summary>
        /// Retrieves the total number of harvest supports associated with the specified actions.
        /// </summary>
        /// <param name="actionIds">A list of unique identifiers representing the actions for which to retrieve harvest support information. Cannot be null.</param>
        /// <param name="connect">The database connection to use for retrieving the harvest support information.</param>
        /// <returns>A result containing the number of harvest supports used in the actions.</returns>
        public static BusinessResult<int> GetActionSupportHarvestCount(List<Guid> actionIds, ConnectBase connect)
        {
            return GetActionSupportProdFactCount(actionIds, "PV.ActionSupport_Harvest", connect);
        }
    }
}
