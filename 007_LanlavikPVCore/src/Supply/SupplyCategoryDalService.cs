/*
 * Loads every supply category of the current domain into a SupplyCategoryCollection wrapped in a
 * BusinessResult. It runs one fixed query with a single domain parameter and maps each row's Id
 * and Name into a SupplyCategory. The query runs on a local connection taken from the caller's
 * connect, inside a transaction scope chosen from that connect. A SqlException is turned into
 * violations on the result, which then comes back with no Value.
 */
namespace Lanlavik.PV.Core.Supply
{
    using System.Data.Common;
    using System.Diagnostics.CodeAnalysis;
    using System.Transactions;

    using global::Lanlavik.Data;
    using global::Lanlavik.PV.Common;
    using global::Lanlavik.PV.Common.DalTools;
    using global::Lanlavik.PV.Common.Supply;
    using global::Lanlavik.Progiciel.Data;
    using Lanlavik.PV.Common.BusinessFilter;
    using Lanlavik.PV.Common.Sync;
    using Microsoft.Data.SqlClient;

    /// <summary>
    /// Exposes DAL methods for SupplyCategory
    /// </summary>
    public class SupplyCategoryDalService
    {
        /// <summary>
        /// Loads all SupplyCategory, according to the specified criteria
        /// </summary>
        /// <param name="supplyCategoryFilter">Filter criteria </param>
        /// <param name="connect">Connect used to process queries to the database</param>
        /// <returns>Collection of Supply Category </returns>
        [SuppressMessage("Microsoft.Reliability", "CA2000", Justification = "The data reader will be included in BusinessResult object which is returned to the consumer")]
        public BusinessResult<SupplyCategoryCollection> LoadSupplyCategorys(SupplyCategoryFilter supplyCategoryFilter, Connect connect)
        {
            // The filter adds no conditions to the query, but its FilterInfoLevels is read on the
            // next line, so it must not be null.
            ParameterHelper.CheckNullParameter(supplyCategoryFilter, "supplyCategoryFilter");
            SyncSqlQueryService.CheckSyncNullParameter(supplyCategoryFilter.FilterInfoLevels == FilterInfoLevels.SyncAllData);

            var businessResult = new BusinessResult<SupplyCategoryCollection>();
            string requestText;
            SqlCommand mySqlCommand;
            SqlDataReader dataReader;
            var riskPhrasecollection = new SupplyCategoryCollection();
            SupplyCategory supplyCategory;
            Connect connectLocal = null;

            // The scope option comes from the caller's connect. If Complete is not reached,
            // disposing the scope rolls its work back.
            using (TransactionScope scope = TransactionScopeHelper.GetNewTransactionScope(DalHelper.GetTransactionScopeOption(connect)))
            {
                try
                {
                    // connect reference points to connect object
                    connectLocal = DalHelper.GetConnectLocal(connect);

                    // Only Id is listed, so the Name column read below is expected from the
                    // resource fragment. There are no optional filters, so the text and its one
                    // parameter never vary.
                    requestText = @"   SELECT PV_System.SupplyCategory.Id
                                                , " + SqlQueryService.GetResourceString() + @"    FROM PV_System.SupplyCategory
                                                WHERE PV_System.SupplyCategory.DomainId = @LanlavikDomainId;";

                    // Like the phrase load, scope.Complete is called once the read succeeds, so this
                    // scope commits what it started.
                    using (mySqlCommand = connectLocal.CreateSqlCommand(requestText))
                    {
                        // The parameter list is cleared so only the domain parameter is sent.
                        mySqlCommand.Parameters.Clear();

                        // Matches the @LanlavikDomainId placeholder, the only one in the query.
                        mySqlCommand.Parameters.Add(SqlQueryService.CreateLanlavikDomainIdParameter("@LanlavikDomainId"));

                        // The reader is disposed before scope.Complete.
                        using (dataReader = mySqlCommand.ExecuteReader())
                        {
                            while (dataReader.Read())
                            {
                                supplyCategory = new SupplyCategory();
                                // Id is read as an int and Name as a string. Each row gives
                                // exactly one category.
                                supplyCategory.Id = SqlQueryService.GetIntFromDataReader(dataReader, "Id");
                                supplyCategory.Name = SqlQueryService.GetStringFromDataReader(dataReader, "Name");
                                riskPhrasecollection.Add(supplyCategory);
                            }
                        }

                    }

                    // Unlike the phrase load, there is no IsSuccess test, so this is reached
                    // whenever the read raised no SqlException.
                    scope.Complete();
                }
                catch (SqlException e)
                {
                    // The SQL error is recorded on businessResult, which is returned so those
                    // violations reach the caller.
                    new SqlDataExceptionHandler<SupplyCategory>().Analyze(e, businessResult);
                    // Returning here skips both Complete and the Value assignment, so the caller
                    // gets violations and no collection.
                    return businessResult;
                }
                finally
                {
                    // Runs on every exit from the try, including the early return, so the local
                    // connection is handled on each path.
                    DalHelper.DisposeConnectLocal(connectLocal, connect);
                }
            }

            // If the domain has no categories, Value is an empty collection, not null.
            businessResult.Value = riskPhrasecollection;
            return businessResult;
        }

    }
}
