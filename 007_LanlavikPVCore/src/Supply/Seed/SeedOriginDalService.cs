/*
 * Loads the id and name of every seed origin stored under the Lanlavik domain into a
 * SeedOriginCollection wrapped in a BusinessResult. The query runs inside a transaction scope
 * whose option is derived from the caller's Connect. It uses a connection obtained from that
 * Connect, which is handed back for disposal in finally. A SqlException is analysed into the
 * result instead of propagating.
 */
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Supply.Seed;
using Lanlavik.PV.Common.Sync;
using Microsoft.Data.SqlClient;
using Lanlavik.Progiciel.Data;
using System.Transactions;

namespace Lanlavik.PV.Core.Supply.Seed
{
    public class SeedOriginDalService
    {
        /// <summary>
        /// Retourne l'ensemble des origines de semences trouvées pour le filtre donné
        /// </summary>
        /// <param name="seedOriginFilter"></param>
        /// <param name="connect">Connexion</param>
        /// <returns></returns>
        public BusinessResult<SeedOriginCollection> LoadSeedOrigins(SeedOriginFilter seedOriginFilter, Connect connect)
        {
            // A null filter is rejected before any connection or transaction is opened.
            ParameterHelper.CheckNullParameter(seedOriginFilter, nameof(seedOriginFilter));

            SyncSqlQueryService.CheckSyncNullParameter(seedOriginFilter.FilterInfoLevels == Common.BusinessFilter.FilterInfoLevels.SyncEntityLight);

            BusinessResult<SeedOriginCollection> result = new BusinessResult<SeedOriginCollection>();
            
            string selectQueryPart;
            SqlCommand dataCommand;
            SqlDataReader dataReader;

            SeedOriginCollection seedOriginCollection = new SeedOriginCollection();
            SeedOrigin seedOrigin;

            Connect connectLocal = null;

            // The scope option depends on the connect argument passed by the caller, including
            // when it is null.
            TransactionScopeOption transactionScopeOption = DalHelper.GetTransactionScopeOption(connect);

            using (TransactionScope TransactionScope = Data.TransactionScopeHelper.GetNewTransactionScope(transactionScopeOption))
            {
                try
                {
                    // Obtained inside the try so that finally can still pass it, possibly null,
                    // together with connect to DisposeConnectLocal.
                    connectLocal = DalHelper.GetConnectLocal(connect);

                    #region SQL WHERE
                    selectQueryPart = @"    SELECT PV_System.SeedOrigin.Id
                                                , PV_System.SeedOrigin.Name
                                                FROM PV_System.SeedOrigin
                                                WHERE PV_System.SeedOrigin.DomainId = @LanlavikDomainId;";
                    #endregion

                    using (dataCommand = connectLocal.CreateSqlCommand(selectQueryPart))
                    {
                        dataCommand.Parameters.Clear();
                        // The parameter is built from the Lanlavik domain, not the current domain,
                        // so every caller gets the same origins.
                        dataCommand.Parameters.Add(SqlQueryService.CreateLanlavikDomainIdParameter("@LanlavikDomainId"));
                        using (dataReader = dataCommand.ExecuteReader())
                        {
                            while (dataReader.Read())
                            {
                                seedOrigin = new SeedOrigin();
                                // Seed origin ids are read as integers.
                                seedOrigin.Id = SqlQueryService.GetIntFromDataReader(dataReader, "Id");
                                seedOrigin.Name = SqlQueryService.GetStringFromDataReader(dataReader, "Name");
                                seedOriginCollection.Add(seedOrigin);
                            }
                        }
                    }
                    if (result.IsSuccess)
                    {
                        // result is only modified in the catch, so the scope completes whenever
                        // the query and the reading finish without a SqlException.
                        TransactionScope.Complete();
                    }
                }

                #region Catch
                catch (SqlException ex)
                {
                    SqlDataExceptionHandler<SeedOrigin> sqlDataExceptionHandler = new SqlDataExceptionHandler<SeedOrigin>();
                    sqlDataExceptionHandler.Analyze(ex, result);
                    // Returning here leaves the scope uncompleted and Value unset, while finally
                    // still releases the connection.
                    return result;
                }
                finally
                {
                    DalHelper.DisposeConnectLocal(connectLocal, connect);
                }
                #endregion
            }
            result.Value = seedOriginCollection;
            return result;
        }
    }
}
