/*
 * Reads the toxicity rows for the current domain into a ToxicityCollection wrapped in a
 * BusinessResult, optionally narrowed to a single supply. The SQL text is built piece by piece and
 * run inside a transaction scope, on a connection obtained through DalHelper from the caller's
 * connect. Each row becomes a Toxicity with an Id and a Name. SQL exceptions are recorded on the
 * result instead of being thrown.
 */
using Lanlavik.Data;
using Lanlavik.Progiciel.Data;
using Lanlavik.PV.Common;

using Microsoft.Data.SqlClient;
using System.Transactions;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Supply;
using Lanlavik.PV.Common.BusinessFilter;

using Lanlavik.PV.Common.Sync;

namespace Lanlavik.PV.Core.Supply
{
	/// <summary>
	/// ToxicityDalService
	/// </summary>
	public class ToxicityDalService
	{
        #region Public Methods

        /// <summary>
        /// Loads the Toxicities.
        /// </summary>
        /// <param name="toxicityFilter">Toxicity filter</param>
		/// <OrigineSPName>ToxicityList</OrigineSPName>
        /// <param name="connect">Connection</param>
        /// <returns>Toxicity list</returns>
		public BusinessResult<ToxicityCollection> LoadToxicities(ToxicityFilter toxicityFilter, Connect connect)
	    {
            ParameterHelper.CheckNullParameter(toxicityFilter, nameof(toxicityFilter));
            // The check is given whether the filter asks for InfoLevel2, which is the level the
            // sync services set.
            SyncSqlQueryService.CheckSyncNullParameter((toxicityFilter.FilterInfoLevels == FilterInfoLevels.InfoLevel2));

			BusinessResult<ToxicityCollection> businessResult = new BusinessResult<ToxicityCollection>();
			string queryString;
			SqlCommand sqlCommand;
			SqlDataReader dataReader;
			ToxicityCollection toxicityCollection = new ToxicityCollection();
			Toxicity toxicity;

			Connect connectLocal = null;
			using (TransactionScope scope = TransactionScopeHelper.GetNewTransactionScope(DalHelper.GetTransactionScopeOption(connect)))
			{
				try
				{
					connectLocal = DalHelper.GetConnectLocal(connect);

                    // The reader loop below reads a column named Name, so the fragment returned by
                    // GetResourceString must supply that column.
                    queryString = @"    SELECT PV_System.Toxicity.Id
                                                , " + SqlQueryService.GetResourceString() + @"    FROM PV_System.Toxicity";

                    // This test, the one that adds the AND clause and the one that adds @SupplyId
                    // must stay in agreement. With an empty SupplyId the query keeps only the
                    // domain filter. With a set SupplyId it gains the join, the extra condition
                    // and the parameter.
                    if (!GuidHelper.IsNullOrEmpty(toxicityFilter.SupplyId))
                    {
                        queryString += @"  INNER JOIN PV.Supply_Toxicity ON PV_System.Toxicity.Id = PV.Supply_Toxicity.ToxicityId";
                    }

                    queryString += @"   WHERE PV_System.Toxicity.DomainId = @LanlavikDomainId";

                    if (!GuidHelper.IsNullOrEmpty(toxicityFilter.SupplyId))
                    {
                        queryString += @"   AND PV.Supply_Toxicity.SupplyId = @SupplyId";
                    }

					queryString += ";";
					using (sqlCommand = connectLocal.CreateSqlCommand(queryString))
					{
						sqlCommand.Parameters.Clear();
						sqlCommand.Parameters.Add(SqlQueryService.CreateLanlavikDomainIdParameter("@LanlavikDomainId"));

                        if (!GuidHelper.IsNullOrEmpty(toxicityFilter.SupplyId))
                        {
                            sqlCommand.Parameters.Add(SqlQueryService.CreateGuidParameter("@SupplyId", toxicityFilter.SupplyId));
                        }

						using (dataReader = sqlCommand.ExecuteReader())
						{
							while (dataReader.Read())
							{
                                toxicity = new Toxicity();

		toxicity.Id = SqlQueryService.GetIntFromDataReader(dataReader, "Id");
		toxicity.Name = SqlQueryService.GetStringFromDataReader(dataReader, "Name");
								toxicityCollection.Add(toxicity);
							}
						}
					}

					// The scope commits only when the result reports success. Leaving the using
					// block without calling Complete rolls the transaction back.
					if (businessResult.IsSuccess)
					{
						scope.Complete();
					}
				}
				catch (SqlException sqlEx)
				{
                    // Only SqlException is handled here. Any other exception still passes through
                    // the finally block and propagates to the caller.
                    SqlDataExceptionHandler<Toxicity> handler = new SqlDataExceptionHandler<Toxicity>();
					handler.Analyze(sqlEx, businessResult);

					// On a SQL error this returns the result that holds the analysed errors,
					// without a value.
					return businessResult;
				}
				finally
				{
					// This runs on a normal exit and on the early return from the catch alike, so
					// the local connection is released in both cases.
					DalHelper.DisposeConnectLocal(connectLocal, connect);
				}
			}
			// This line is reached only when no SQL error occurred, so Value holds the collection,
			// which is empty if no row matched.
			businessResult.Value = toxicityCollection;

			return businessResult;
        }
		#endregion
    }
}
