/*
 * Loads the risk phrases of the current domain into a RiskPhraseCollection wrapped in a
 * BusinessResult. It builds one SELECT whose join, conditions and parameters are added only when
 * the filter sets a supply id or a version. The query runs on a local connection taken from the
 * caller's connect, inside a transaction scope chosen from that connect. Each row becomes one
 * RiskPhrase. A SqlException is turned into violations on the result, which then comes back with
 * no Value.
 */
namespace Lanlavik.PV.Core.Supply
{
    using System;
    using System.Data.Common;
    using System.Diagnostics.CodeAnalysis;
    using System.Transactions;

    using global::Lanlavik.Data;
    using global::Lanlavik.Data.SqlClient;
    using global::Lanlavik.PV.Common;
    using global::Lanlavik.PV.Common.DalTools;
    using global::Lanlavik.PV.Common.Sync;
    using global::Lanlavik.PV.Common.Supply;
    using global::Lanlavik.Progiciel.Data;
    using Lanlavik.PV.Common.BusinessFilter;
    using Microsoft.Data.SqlClient;

    /// <summary>
    /// Exposes DAL methods for retrieving risk and security phrases
    /// </summary>    
    public class RiskPhraseDalService
    {
        /// <summary>
        /// Loads all phrases, according to the specified criteria
        /// </summary>
        /// <param name="riskPhraseFilter">Filter criteria </param>
        /// <param name="connect">Connect used to process queries to the database</param>
        /// <returns>Collection of riskPhrase </returns>
        [SuppressMessage("Microsoft.Reliability", "CA2000", Justification = "The data reader will be included in BusinessResult object which is returned to the consumer")]
        public BusinessResult<RiskPhraseCollection> LoadRiskPhrases(RiskPhraseFilter riskPhraseFilter, Connect connect)
        {
            // The filter is dereferenced on the next line, so its null check has to come first.
            ParameterHelper.CheckNullParameter(riskPhraseFilter, "riskPhraseFilter");
            SyncSqlQueryService.CheckSyncNullParameter(riskPhraseFilter.FilterInfoLevels == FilterInfoLevels.SyncAllData);

            var businessResult = new BusinessResult<RiskPhraseCollection>();
            string requestText;
            SqlCommand mySqlCommand;
            SqlDataReader dataReader;
            var riskPhrasecollection = new RiskPhraseCollection();
            RiskPhrase riskPhrase;

            Connect connectLocal = null;

            // The scope is disposed at the end of this using; if Complete was not called by then,
            // the work done in it is rolled back.
            using (TransactionScope scope = TransactionScopeHelper.GetNewTransactionScope(DalHelper.GetTransactionScopeOption(connect)))
            {
                try
                {
                    // connect reference points to connect object
                    connectLocal = DalHelper.GetConnectLocal(connect);

                    // The row mapping below reads a Name column that is not in this list, so it is
                    // expected from the resource fragment spliced in before FROM.
                    requestText = @"    SELECT PV_System.RiskPhrase.Id
                                                , PV_System.RiskPhrase.Code
                                                , PV_System.RiskPhrase.Version
                                                , PV_System.RiskPhrase.MixtureKind
                                                ," + SqlQueryService.GetResourceString() + @"    FROM PV_System.RiskPhrase";

                    // The same non-empty SupplyId test guards the join, its condition and the
                    // @SupplyId parameter, so the three stay in step. Example: with an empty
                    // SupplyId and Version 2, the text ends "FROM PV_System.RiskPhrase WHERE
                    // PV_System.RiskPhrase.DomainId = @LanlavikDomainId AND
                    // PV_System.RiskPhrase.Version = @Version;".
                    if (!GuidHelper.IsNullOrEmpty(riskPhraseFilter.SupplyId))
                    {
                        requestText += @"  INNER JOIN PV.Supply_RiskPhrase ON PV_System.RiskPhrase.Id = PV.Supply_RiskPhrase.RiskPhraseId";
                    }

                    // This WHERE is always present, so every optional condition after it can start
                    // with AND.
                    requestText += @"  WHERE PV_System.RiskPhrase.DomainId = @LanlavikDomainId";

                    if (!GuidHelper.IsNullOrEmpty(riskPhraseFilter.SupplyId))
                    {
                        requestText += @"  AND PV.Supply_RiskPhrase.SupplyId = @SupplyId";
                    }

                    // This condition names the link table only when it is joined, that is when a
                    // supply id is set; otherwise it uses the version of the phrase table.
                    if (riskPhraseFilter.Version != null)
                    {
                        requestText += GuidHelper.IsNullOrEmpty(riskPhraseFilter.SupplyId)
                            ? @"  AND PV_System.RiskPhrase.Version = @Version"
                            : @"  AND PV.Supply_RiskPhrase.Version = @Version";
                    }

                    requestText += ";";

                    using (mySqlCommand = connectLocal.CreateSqlCommand(requestText))
                    {
                        // The parameter list is cleared so only the parameters added below are
                        // sent.
                        mySqlCommand.Parameters.Clear();

                        // Added unconditionally to match the unconditional domain condition in the
                        // WHERE clause.
                        mySqlCommand.Parameters.Add(SqlQueryService.CreateLanlavikDomainIdParameter("@LanlavikDomainId"));

                        if (!GuidHelper.IsNullOrEmpty(riskPhraseFilter.SupplyId))
                        {
                            mySqlCommand.Parameters.Add(SqlQueryService.CreateGuidParameter("@SupplyId", riskPhraseFilter.SupplyId));
                        }

                        if (riskPhraseFilter.Version != null)
                        {
                            // Version is tested for null just above, so reading Value cannot throw
                            // here.
                            mySqlCommand.Parameters.Add(SqlQueryService.CreateIntParameter("@Version", riskPhraseFilter.Version.Value));
                        }

                        // The reader is disposed before scope.Complete runs.
                        using (dataReader = mySqlCommand.ExecuteReader())
                        {
                            while (dataReader.Read())
                            {
                                riskPhrase = new RiskPhrase();
                                riskPhrase.Id = SqlQueryService.GetIntFromDataReader(dataReader, "Id");
                                riskPhrase.Code = SqlQueryService.GetStringFromDataReader(dataReader, "Code");
                                riskPhrase.Phrase = SqlQueryService.GetStringFromDataReader(dataReader, "Name");
                                // Version is read as a nullable enum, so a NULL column gives null
                                // instead of failing.
                                riskPhrase.Version = DataReaderHelper.GetNullableValue<RiskAndSecurityPhraseVersions>(dataReader, "Version");
                                riskPhrase.MixtureKind = SqlQueryService.GetIntFromDataReader(dataReader, "MixtureKind");
                                riskPhrasecollection.Add(riskPhrase);
                            }
                        }

                    }

                    // The scope is completed only when the result holds no failure. Otherwise it
                    // rolls back on disposal.
                    if (businessResult.IsSuccess)
                    {
                        scope.Complete();
                    }
                }
                catch (SqlException e)
                {
                    // The handler records the SQL error on businessResult, which is returned so
                    // the caller sees those violations.
                    new SqlDataExceptionHandler<Lanlavik.PV.Common.Supply.RiskPhrase>().Analyze(e, businessResult);
                    // This early return skips both scope.Complete and the Value assignment, so the
                    // caller gets violations but no collection.
                    return businessResult;
                }
                finally
                {
                    // Runs on success, on the early return and on any other exception, so the
                    // local connection is handled on every path.
                    DalHelper.DisposeConnectLocal(connectLocal, connect);
                }
            }

            // Reached only without a SqlException. If no row matched, Value is an empty
            // collection, not null.
            businessResult.Value = riskPhrasecollection;
            return businessResult;
        }

    }
}
