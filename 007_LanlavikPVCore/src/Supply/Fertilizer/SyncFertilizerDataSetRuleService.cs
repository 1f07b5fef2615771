/*
 * Reports which fertilizer data sets already have a stored PV.FertilizerDataSet row in the current
 * domain for the same supply and either the same harvest year or no harvest year. One SqlCommand
 * is prepared and re-run for each data set with fresh parameters. An SqlException is written into
 * the caller's BusinessResult and turns the return value into null.
 */
namespace Lanlavik.PV.Core.Supply.Fertilizer
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Lanlavik.Data;
    using Lanlavik.Data.SqlClient;
    using Lanlavik.PV.Common;
    using Lanlavik.PV.Common.DalTools;
    using Lanlavik.PV.Common.Supply.Fertilizer;
    using Lanlavik.Progiciel.Data;

    /// <summary>
    /// SyncFertilizerDataSetRuleService
    /// </summary>
    public class SyncFertilizerDataSetRuleService
    {
        #region GetExistingHarvestYearDataSet

        /// <summary>
        /// Test if domain has the fertilizerDataSet harvest year configured
        /// If the fertilizerDataSet harvest year at domain is configured the domain is able to take technical job
        /// </summary>
        /// <param name="fertilizerDataSets">FertilizerDataSets</param>
        /// <param name="connect">The connection to query the database with.</param>
        /// <param name="businessResult">BusinessResult instance to use if error.</param>
        /// <returns>The list of ids of the existing data sets, empty if nothing found, null on database error</returns>
        public List<Guid> GetExistingHarvestYearDataSet(List<FertilizerDataSet> fertilizerDataSets, Connect connect, BusinessResult businessResult)
        {
            // Both checks run before any connection is obtained, so bad arguments never open one.
            ParameterHelper.CheckNullParameter(fertilizerDataSets, "fertilizerDataSets");
            ParameterHelper.CheckNullParameter(businessResult, "businessResult");

            // The connection from GetConnectLocal is released by DisposeConnectLocal in the
            // finally block, including after an SqlException.
            Connect connectLocal = DalHelper.GetConnectLocal(connect);
            List<Guid> idSyncs = new List<Guid>();

            try
            {
                // IF EXISTS always returns a single 1 or 0. A stored row with a NULL HarvestYearId
                // matches any requested year, so a data set for year Y counts as existing when a
                // year-less row exists for its supply.
                string query = "IF EXISTS (SELECT PV.FertilizerDataSet.Id\r\n" +
                                                "                                                FROM PV.FertilizerDataSet\r\n" +
                                                "                                                WHERE PV.FertilizerDataSet.DomainId = @DomainId\r\n" +
                                                "                                                  AND PV.FertilizerDataSet.FertilizerSupplyId = @SupplyId\r\n" +
                                                "                                                  AND (PV.FertilizerDataSet.HarvestYearId = @HarvestYearId OR (PV.FertilizerDataSet.HarvestYearId IS NULL)))\r\n" +
                                                "                                        SELECT 1\r\n" +
                                                "                                     ELSE\r\n" +
                                                "                                        SELECT 0;";

                using (Microsoft.Data.SqlClient.SqlCommand sqlCommand = connectLocal.CreateSqlCommand(query))
                {
                    foreach (FertilizerDataSet fertilizerDataSet in fertilizerDataSets)
                    {
                        // Data sets without a HarvestYearId are skipped and never appear in the
                        // result. If every data set lacks one, the method returns an empty list.
                        if (fertilizerDataSet.HarvestYearId != null)
                        {
                            // Clear previous executed query parameters.
                            sqlCommand.Parameters.Clear();

                            sqlCommand.Parameters.Add(SqlQueryService.CreateGuidParameter("@SupplyId", fertilizerDataSet.FertilizerId));
                            sqlCommand.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@HarvestYearId", fertilizerDataSet.HarvestYearId));
                            // The domain comes from CreateDomainIdParameter, not from the data set
                            // itself.
                            sqlCommand.Parameters.Add(SqlQueryService.CreateDomainIdParameter());

                            // The cast is valid because the query only selects the int literal 1
                            // or 0.
                            int count = (int)sqlCommand.ExecuteScalar();
                            if (count > 0)
                            {
                                // The data set's own Id is collected, not its FertilizerId.
                                idSyncs.Add(fertilizerDataSet.Id);
                            }
                        }
                    }
                }
            }
#pragma warning disable CA1031
            catch (Microsoft.Data.SqlClient.SqlException ex)
#pragma warning restore CA1031
            {
                SqlDataExceptionHandler<FertilizerDataSet> sqlDataExceptionHandler = new SqlDataExceptionHandler<FertilizerDataSet>();
                // The first data set is passed as the context entity for the reported violations.
                sqlDataExceptionHandler.Analyze(ex, fertilizerDataSets.FirstOrDefault(), businessResult);
                // Returning null lets callers tell a database failure from "none found". Any ids
                // collected before the error are discarded.
                return null;
            }
            finally
            {
                DalHelper.DisposeConnectLocal(connectLocal, connect);
            }

            return idSyncs;
        }
        #endregion GetExistingHarvestYearDataSet
    }
}
