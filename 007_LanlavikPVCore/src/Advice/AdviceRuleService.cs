using System;
using System.Collections.Generic;
using System.Linq;
using Lanlavik.Data;
using Lanlavik.Data.SqlClient;
using Lanlavik.Progiciel.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Advice;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Right;
using Lanlavik.PV.Common.Settings;
using Lanlavik.Rights;
using Microsoft.Data.SqlClient;

namespace Lanlavik.PV.Core.Advice
{
    /// <summary>
    /// Services associated to advices.
    /// </summary>
    public static class AdviceRuleService
    {
        /// <summary>
        /// Gets a new instance of Advice initialized for screen opening with default values.
        /// </summary>
        /// <param name="defaultFilterSettings">Default filter settings.</param>
        /// <param name="adviceInfoLevel">The high-level structure kinds to populate</param>
        /// <param name="adviceKind">Advice kind.</param>
        /// <param name="businessResult">Tells if the operation succeeded</param>
        /// <returns>New advice initialized.</returns>
        public static Common.Advice.Advice InitializeNewAdvice(DefaultFilterSettings defaultFilterSettings, AdviceInfoLevel adviceInfoLevel, AdviceKind adviceKind, BusinessResult businessResult)
        {
            // The advice copies its farm and harvest year from these settings, so both must be
            // present; FarmIds must also hold at least one entry or First() throws.
            ParameterHelper.CheckNullParameter(defaultFilterSettings, "defaultFilterSettings");
            ParameterHelper.CheckNullParameter(businessResult, "businessResult");

            // Saisie du conseil sans année de campagne pour les AdviceKind Other.
            Common.Advice.Advice advice = new Common.Advice.Advice();
            advice.Id = Guid.NewGuid();
            // Advices of kind Other are entered without a harvest year, so HarvestYearId stays
            // null for them.
            if (adviceKind != AdviceKind.Other)
            {
                advice.HarvestYearId = defaultFilterSettings.HarvestYearId;
            }
            // Only the first farm of the filter is used; any other selected farms are ignored.
            advice.FarmId = defaultFilterSettings.FarmIds.First();
            advice.ThirdId = PVContextService.GetCurrentThird(null, businessResult: businessResult);
            // A new advice starts open and flagged as updated, with no closing date.
            advice.IsClosed = 0;
            advice.IsUpdated = 1;
            advice.ClosingDate = null;
            advice.AdviceDate = DateTime.Today;
            advice.AdviceKind = adviceKind;

            // Seuls les conseils créés dans une Solution Conseiller sont éditables par les Conseillers.
            // Les autres sont de toute façon consultables par le Conseiller. S'il les modifie elles repassent à éditable.
            // La consultation/modification est pilotée par le champ IsPublished.
            if (FunctionManagerServerHelper.GetSolutionCustomerKind() == CustomerKind.CustomerAdvice)
            {
                // On veut savoir si c'est le Conseiller ou l'Exploitant qui crée le conseil.
                if (FunctionManagerServerHelper.GetUserKind(new FunctionManager(), null, businessResult) == UserKind.Consultant)
                {
                    // An advice created by a consultant in a consultant solution is published at
                    // once and stays editable by consultants.
                    advice.IsPublished = 1;
                }
                else
                {
                    // Conseil non consultable par le Conseiller tant qu'il ne l'a pas publié
                    advice.IsPublished = 0;
                }
            }
            else
            {
                // Dans les autres solution customer kind, la propriété sera changée quand le conseiller accédera au conseil.
                advice.IsPublished = 1;
            }

            // Fertilization
            if ((adviceInfoLevel & AdviceInfoLevel.Fertilization) == AdviceInfoLevel.Fertilization)
            {
                // The fertilization part is built only when its flag is set in the requested
                // level; otherwise FertiAdvice is left unset.
                advice.FertiAdvice = new Common.Fertilizing.FertiAdvice();
                advice.FertiAdvice.Pasture = new Common.Fertilizing.Pasture();
                // The pasture gets its own id now so it can be saved together with the new advice.
                advice.FertiAdvice.Pasture.Id = Guid.NewGuid();
            }

            // Asks the screen to show its initialization message, since this advice has not been
            // saved yet.
            advice.NeedShowInitializationMessage = true;
            return advice;
        }

        /// <summary>
        /// Determines if the fertilizing advice (the ferti plots') is closed.
        /// </summary>
        /// <param name="connect">Connect.</param>
        /// <param name="defaultFilter">Default filter settings.</param>
        /// <param name="businessResult">Tells if the operation succeeded.</param>
        /// <returns>True if the advice is closed.</returns>
        public static bool IsAdviceClosed(Connect connect, DefaultFilterSettings defaultFilter, BusinessResult businessResult)
        {
            return IsAdviceClosed(connect, defaultFilter, businessResult, AdviceKind.FertiPlot);
        }

        /// <summary>
        /// Determines if the advice of the kind is closed, on a connection of its own.
        /// </summary>
        /// <param name="defaultFilter">Default filter settings.</param>
        /// <param name="businessResult">Tells if the operation succeeded.</param>
        /// <param name="adviceKind">Advice kind.</param>
        /// <returns>True if the advice is closed.</returns>
        public static bool IsAdviceClosed(DefaultFilterSettings defaultFilter, BusinessResult businessResult, AdviceKind adviceKind)
        {
            return IsAdviceClosed(null, defaultFilter, businessResult, adviceKind);
        }

        /// <summary>
        /// Determines if the advice is closed.
        /// </summary>
        /// <param name="connect">Connect.</param>
        /// <param name="defaultFilterSettings">Default filter settings.</param>
        /// <param name="businessResult">Tells if the operation succeeded.</param>
        /// <param name="adviceKind">Advice kind.</param>
        /// <returns>True if the advice is closed.</returns>
        public static bool IsAdviceClosed(Connect connect, DefaultFilterSettings defaultFilterSettings, BusinessResult businessResult, AdviceKind adviceKind)
        {
            ParameterHelper.CheckNullParameter(defaultFilterSettings, "defaultFilterSettings");

            // A null result is replaced so errors can still be recorded, but the caller never sees
            // them.
            if (businessResult == null)
            {
                businessResult = new BusinessResult();
            }

            // Defaults to closed: when no advice matches the farm and year, the method returns
            // true.
            bool result = true;
            // Runs in its own transaction scope so that the read does not join an ambient
            // transaction.
            using (TransactionScopeHelper.GetNewTransactionScope(System.Transactions.TransactionScopeOption.RequiresNew))
            {
                Connect localConnect = null;
                try
                {
                    // Uses the given connection or opens a local one; the finally block disposes
                    // only the local one.
                    localConnect = DalHelper.GetConnectLocal(connect);
                    
                    string commandText = @"SELECT PV.Advice.IsClosed AS IsClosed
                                FROM PV.Advice
                                WHERE PV.Advice.DomainId = @DomainId
                                    AND PV.Advice.FarmId = @FarmId
                                    AND PV.Advice.HarvestYearId = @HarvestYearId";

                    // Unknown means any kind; the extra filter and its parameter are added only
                    // for a known kind, and both checks must stay in step.
                    if (adviceKind != AdviceKind.Unknown)
                    {
                        commandText += " AND PV.Advice.AdviceKindId = @AdviceKindId";
                    }

                    commandText += ";";

                    using (var cmd = localConnect.CreateSqlCommand(commandText))
                    {
                        cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                        // Only the first farm of the settings is checked, and FarmIds must not be
                        // empty.
                        cmd.Parameters.Add(SqlQueryService.CreateGuidParameter("@FarmId", defaultFilterSettings.FarmIds.First()));
                        cmd.Parameters.Add(SqlQueryService.CreateGuidParameter("@HarvestYearId", defaultFilterSettings.HarvestYearId));
                        if (adviceKind != AdviceKind.Unknown)
                        {
                            cmd.Parameters.Add(SqlQueryService.CreateIntParameter("@AdviceKindId", (int)adviceKind));
                        }

                        using (var reader = cmd.ExecuteReader())
                        {
                            if (reader.Read())
                            {
                                // Only the first row read decides; IsClosed is a small integer
                                // where 1 means closed.
                                result = (SqlQueryService.GetSmallIntFromDataReader(reader, "IsClosed") == 1);
                            }
                        }
                    }
                }
                catch (SqlException sqlException)
                {
                    new SqlDataExceptionHandlerAdvice().Analyze(sqlException, businessResult);
                    // On a SQL error the advice is reported as closed, which blocks edits instead
                    // of allowing them.
                    return true;
                }
                finally
                {
                    DalHelper.DisposeConnectLocal(localConnect, connect);
                }
            }

            return result;
        }

        /// <summary>
        /// Get the advice Id in function of Advice Key columns
        /// </summary>
        /// <param name="advice">Advice</param>
        /// <param name="businessResult">Business result</param>
        /// <returns>Advice Id </returns>
        public static Guid GetExistingAdvice(Common.Advice.Advice advice, BusinessResult businessResult)
        {
            ParameterHelper.CheckNullParameter(advice, "advice");

            if (businessResult == null)
            {
                businessResult = new BusinessResult();
            }

            // Guid.Empty is returned when no other advice has the same key.
            Guid result = Guid.Empty;
            using (TransactionScopeHelper.GetNewTransactionScope(System.Transactions.TransactionScopeOption.RequiresNew))
            {
                using (Connect connect = new Connect())
                {
                    connect.Open();

                    string commandText = @"   SELECT PV.Advice.Id
                                        FROM PV.Advice 
                                        WHERE PV.Advice.DomainId = @DomainId
                                        AND PV.Advice.FarmId = @FarmId
                                        AND PV.Advice.Id <> @AdviceId ";

                    // A missing harvest year must be matched with IS NULL, since "= NULL" never
                    // matches in SQL.
                    if (advice.HarvestYearId.HasValue)
                    {
                        commandText += " AND PV.Advice.HarvestYearId = @HarvestYearId;";
                    }
                    else
                    {
                        commandText += " AND PV.Advice.HarvestYearId IS NULL;";
                    }

                    try
                    {
                        using (var cmd = connect.CreateSqlCommand(commandText))
                        {
                            cmd.Parameters.Clear();
                            cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());

                            // The harvest year parameter is added only when the text refers to it,
                            // matching the branch above.
                            if (advice.HarvestYearId.HasValue)
                            {
                                cmd.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@HarvestYearId", advice.HarvestYearId));
                            }

                            cmd.Parameters.Add(SqlQueryService.CreateGuidParameter("@FarmId", advice.FarmId));
                            cmd.Parameters.Add(SqlQueryService.CreateGuidParameter("@AdviceId", advice.Id));

                            using (var reader = cmd.ExecuteReader())
                            {
                                if (reader.Read())
                                {
                                    result = SqlQueryService.GetGuidFromDataReader(reader, "Id");
                                }
                            }
                        }
                    }
                    catch (SqlException sqlException)
                    {
                        new SqlDataExceptionHandlerAdvice().Analyze(sqlException, advice, businessResult);
                        // On a SQL error the violation goes into businessResult and Guid.Empty is
                        // returned.
                        return result;
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Gets a collection of farms that have already advice
        /// </summary>
        /// <param name="harvestYearId">current harvest year id</param>
        /// <param name="session">data access session</param>
        /// <returns>BusinessResult that contains  hash set of the harvest year</returns>
        public static BusinessResult<HashSet<Guid>> GetFarmIdsWithAdvice(Guid harvestYearId, DataAccessSession<SqlDataExceptionHandlerAdvice> session)
        {
            BusinessResult<HashSet<Guid>> businessResult = new BusinessResult<HashSet<Guid>>();
            // Duplicate farm ids from several advices are collapsed by the HashSet.
            string cmdText = @"SELECT Advice.FarmId
                                    FROM  PV.Advice AS Advice
                                    WHERE Advice.DomainId = @DomainId
                                    AND Advice.HarvestYearId = @PreviousHarvestYearId;";

            using (DataAccessCommand command = session.CreateSqlCommand(cmdText))
            {
                command.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());
                // Despite its name, @PreviousHarvestYearId takes whatever year the caller passes.
                command.SetParam("@PreviousHarvestYearId", harvestYearId);

                using (DataAccessReaderResult reader = command.ExecuteReader())
                {
                    HashSet<Guid> farmIds = new HashSet<Guid>();
                    while (reader.Read())
                    {
                        farmIds.Add(reader.GetGuidValue("FarmId"));
                    }
                    // The set is attached only when no error was recorded; otherwise Value is left
                    // unset.
                    if (businessResult.IsSuccess)
                    {
                        businessResult.Value = farmIds;
                    }
                }
            }

            return businessResult;
        }

        /// <summary>
        /// Gets a dictionary of validated OADIds by farm
        /// </summary>
        /// <param name="farmIds">farms of the current campaign</param>
        /// <param name="harvestYearId">previous harvest year</param>
        /// <param name="session">data access session</param>
        /// <returns>BusinessResult that contains the dictionnary of valided OADId </returns>
        public static BusinessResult<Dictionary<Guid, List<Guid>>> GetValidatedOADIds(List<Guid> farmIds, Guid harvestYearId, DataAccessSession<SqlDataExceptionHandlerAdvice> session)
        {
            BusinessResult<Dictionary<Guid, List<Guid>>> businessResult = new BusinessResult<Dictionary<Guid, List<Guid>>>();
            // The farm ids are sent as a table parameter, so the whole list takes a single query.
            string cmdText = @"SELECT OADValidating.FarmId, OADValidating.OADFertilizingId
                             FROM PV.OADValidating AS OADValidating
                             WHERE OADValidating.DomainId = @DomainId
                             AND OADValidating.FarmId IN (SELECT Id FROM @FarmIds)
                             AND OADValidating.HarvestYearId = @HarvestYearId;";

            using (DataAccessCommand command = session.CreateSqlCommand(cmdText))
            {
                command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@FarmIds", farmIds));
                command.Parameters.Add(SqlQueryService.CreateGuidParameter("@HarvestYearId", harvestYearId));

                using (DataAccessReaderResult reader = command.ExecuteReader())
                {
                    Dictionary<Guid, List<Guid>> validatedOADIds = new Dictionary<Guid, List<Guid>>();
                    while (reader.Read())
                    {
                        Guid farmId = reader.GetGuidValue("FarmId");
                        // Groups the validated tool ids by farm, creating a list the first time a
                        // farm appears.
                        if (!validatedOADIds.ContainsKey(farmId))
                        {
                            validatedOADIds.Add(farmId, new List<Guid>());
                        }
                        validatedOADIds[farmId].Add(reader.GetGuidValue("OADFertilizingId"));
                    }
                    if (businessResult.IsSuccess)
                    {
                        businessResult.Value = validatedOADIds;
                    }
                }
            }
            return businessResult;
        }
    }
}
