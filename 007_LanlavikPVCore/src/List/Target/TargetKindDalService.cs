using System;
using System.Collections.Generic;
using System.Transactions;

using Microsoft.Data.SqlClient;

using Lanlavik.Data;
using Lanlavik.Progiciel.Data;
using Lanlavik.PV.Common.DalTools;

using Lanlavik.PV.Common.List.Target;


namespace Lanlavik.PV.Core.List.Target
{
    /// <summary>
    /// Defines a class as the DataAccess Layer service of the TargetKind entity type.
    /// </summary>
    public class TargetKindDalService
    {

        /// <summary>
        /// Loads all target kind.
        /// </summary>
        /// <param name="targetKindFilter">Filter of the target kind.</param>
        /// <param name="connect">Connection to the database.</param>
        /// <returns>All target kinds.</returns>
        public BusinessResult<TargetKindCollection> LoadTargetKinds(TargetKindFilter targetKindFilter, Progiciel.Data.Connect connect)
        {
            // 2- Checks input parameters.
            Common.ParameterHelper.CheckNullParameter(targetKindFilter, nameof(targetKindFilter));
            // In sync mode the sync query helper performs its own null-parameter check, so the
            // filter level is passed in to let it apply only when FilterInfoLevels is Sync.
            Common.Sync.SyncSqlQueryService.CheckSyncNullParameter(targetKindFilter.FilterInfoLevels == Common.BusinessFilter.FilterInfoLevels.Sync);

            var businessResult = new BusinessResult<TargetKindCollection>();

            String query = @"    SELECT PV_System.TargetKind.Id
                                             , PV_System.TargetKind.Name
                                             FROM PV_System.TargetKind
                                             WHERE PV_System.TargetKind.DomainId = @LanlavikDomainId;";

            // The scope option comes from the caller's connection, so a load made inside an outer
            // transaction runs within it instead of opening an independent one.
            using (TransactionScope transactionScope = TransactionScopeHelper.GetNewTransactionScope(DalHelper.GetTransactionScopeOption(connect)))
            {
                TargetKindCollection targetKinds = new TargetKindCollection();
                TargetKind targetKind = null;
                // Kept outside the try so the finally block can release it even when opening the
                // connection throws.
                Connect connectLocal = null;

                try
                {
                    //- 3- Opens connect.
                    connectLocal = DalHelper.GetConnectLocal(connect);
                    //- 8- Prepares the SQL command.
                    using SqlCommand command = connectLocal.CreateSqlCommand(query);
                    // The command is freshly created, so clearing is only a guard against
                    // parameters left by the connection helper.
                    command.Parameters.Clear();
                    command.Parameters.Add(SqlQueryService.CreateLanlavikDomainIdParameter("@LanlavikDomainId"));
                    //- 10- Reads data streaming
                    using SqlDataReader dataReader = command.ExecuteReader();
                    //- 11- Reads and converts each line.
                    while (dataReader.Read())
                    {
                        // Each row becomes a new TargetKind; the shared variable is only reused as
                        // a holder, so every element added is a distinct object.
                        targetKind = new TargetKind()
                        {
                            Id = SqlQueryService.GetIntFromDataReader(dataReader, "Id"),
                            Name = SqlQueryService.GetStringFromDataReader(dataReader, "Name")
                        };
                        targetKinds.Add(targetKind);
                    }

                    //- 12- Completes the transaction if no error has been detected.
                    if (businessResult.IsSuccess)
                    {
                        // Without Complete the scope rolls back on dispose; nothing here adds
                        // violations, so the scope always completes unless a SqlException is
                        // thrown.
                        transactionScope.Complete();
                    }
                }
                catch (SqlException e)
                {
                    // The generic handler records the SQL error on businessResult, which is
                    // returned so callers can see those violations.
                    SqlDataExceptionHandler<TargetKind> sqlDataExceptionHandler = new SqlDataExceptionHandler<TargetKind>();
                    sqlDataExceptionHandler.Analyze(e, businessResult);
                    return businessResult;
                }
                finally
                {
                    // Only a connection opened locally is disposed; a connection supplied by the
                    // caller stays open for its owner.
                    DalHelper.DisposeConnectLocal(connectLocal, connect);
                }
                // An empty table yields a successful result holding an empty collection, not null.
                businessResult.Value = targetKinds;
                return businessResult;
            }
        }
    }
}
