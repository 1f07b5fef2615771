/*
 * Loads every action status row of the current domain into an ActionStatusCollection wrapped in a
 * BusinessResult. The query runs inside a transaction scope whose option is derived from the
 * caller's connect, on a connection obtained from DalHelper for that connect. The connection is
 * released in the finally block on every path. A SqlException is turned into errors on the result
 * by SqlDataExceptionHandler, and that result is returned to the caller.
 */
using System;
using Base = Lanlavik.Progiciel.Data;
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Action;
using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Resources;
using Lanlavik.PV.Common.Sync;
using Microsoft.Data.SqlClient;
using System.Transactions;


namespace Lanlavik.PV.Core.Action
{
    public class ActionStatusDalService
    {
        #region " methods "

        #region " load methods "
        /// <summary>
        /// Returns one ActionStatus per row, ordered by Id; the filter is checked for null before
        /// anything runs and must be non-null.
        /// </summary>
        public BusinessResult<ActionStatusCollection> LoadActionStatus(ActionStatusFilter actionStatusFilter, Base.Connect connect)
        {
            ParameterHelper.CheckNullParameter(actionStatusFilter, "actionsStatusFilter");

            // Passes whether the filter asks for FilterInfoLevels.ActionSupports to the sync check
            // before any database work starts.
            SyncSqlQueryService.CheckSyncNullParameter(actionStatusFilter.FilterInfoLevels == FilterInfoLevels.ActionSupports);

            BusinessResult<ActionStatusCollection> businessResult = new BusinessResult<ActionStatusCollection>();
            // The collection exists before the query runs, so a domain with no rows yields an
            // empty collection rather than a null Value.
            businessResult.Value = new ActionStatusCollection();

            // Starts as null so that if GetConnectLocal throws, the finally block still receives a
            // defined value.
            Base.Connect connectLocal = null;
            string sql = string.Empty;

            using (var transactionScope = TransactionScopeHelper.GetNewTransactionScope(DalHelper.GetTransactionScopeOption(connect)))
            {
                try
                {
                    connectLocal = DalHelper.GetConnectLocal(connect);

                    // The name column comes from GetResourceString with "NameResourceId" and the
                    // alias "Name"; the reader below depends on that alias.
                    sql = @"
                    SELECT  Id, " + SqlQueryService.GetResourceString("NameResourceId", "Name") + @", ImageResourceId, Code
                    FROM    PV_System.ActionStatus
                    WHERE   DomainId = @lanlavikDomainId
                    ORDER BY Id
                    ";

                    using (SqlCommand sqlCommand = connectLocal.CreateSqlCommand(sql))
                    {
                        // Clearing first guarantees the domain parameter is the only one on the
                        // command.
                        sqlCommand.Parameters.Clear();
                        sqlCommand.Parameters.Add(SqlQueryService.CreateLanlavikDomainIdParameter("@lanlavikDomainId"));

                        using (var reader = sqlCommand.ExecuteReader())
                        {
                            while (reader.Read())
                            {
                                ActionStatus actionStatus = new ActionStatus();
                                actionStatus.Id = SqlQueryService.GetIntFromDataReader(reader, "Id");
                                actionStatus.Name = SqlQueryService.GetStringFromDataReader(reader, "Name");
                                // The image id is read as a string and parsed into a Guid; a value
                                // not in Guid format throws a FormatException, which the
                                // SqlException catch below does not handle.
                                actionStatus.ImageId = new Guid(SqlQueryService.GetStringFromDataReader(reader, "ImageResourceId"));
                                actionStatus.Code = SqlQueryService.GetStringFromDataReader(reader, "Code");

                                businessResult.Value.Add(actionStatus);
                            }
                        }

                    }

                    // The scope is completed only on success; a scope disposed without Complete
                    // rolls back its transaction.
                    if (businessResult.IsSuccess)
                    {
                        transactionScope.Complete();
                    }
                }
                catch (SqlException ex)
                {
                    // analyze any exception for business at SQL level
                    var exceptionHandler = new SqlDataExceptionHandler<ActionStatus>();
                    // Violations found in the exception are added to businessResult.
                    exceptionHandler.Analyze(ex, businessResult);
                    // On a SqlException the caller gets the analyzed result, with the errors
                    // added to businessResult.
                    return businessResult;
                }
                finally
                {
                    // Runs on the return inside the catch as well, so the connection is released
                    // on success and on SqlException alike.
                    DalHelper.DisposeConnectLocal(connectLocal, connect);
                }
            }
            return businessResult;
        }
        #endregion

        #region " save methods "
        #endregion

        #region " save process "
        #endregion

        #region " private methods "
        #endregion
        #endregion
    }
}
