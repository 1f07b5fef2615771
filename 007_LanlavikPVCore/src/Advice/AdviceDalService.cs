/*
 * Loads, inserts, updates and deletes fertilization advice rows and their grassland data with
 * hand-built SQL against the PV tables, and reports outcomes through BusinessResult objects. Each
 * loader pairs a query builder with a parameter builder, and the two must agree on which
 * @-parameters appear because each tests the same filter flags on its own. LoadAdvices serves sync
 * reads and simple lists. LoadAdvicesWithCalculatedProperties returns one row per farm the current
 * user can see, then adds OAD validation flags, previous-campaign state and farm benefits, in that
 * order. Write paths run inside TransactionScope blocks that complete only when no violation was
 * recorded.
 */
using Lanlavik.PV.Common.Fertilizing;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Transactions;
using Lanlavik.Data;
using Lanlavik.Data.SqlClient;
using Lanlavik.Progiciel.Data;
using Lanlavik.Progiciel.ServiceModel;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Advice;
using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.PV.Common.Contracts;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Rules;
using Lanlavik.PV.Common.Sync;
using Lanlavik.PV.Core.List.HarvestYear;
using Microsoft.Data.SqlClient;

namespace Lanlavik.PV.Core.Advice
{
    using Advice = Lanlavik.PV.Common.Advice.Advice;

    /// <summary>
    /// Has no fields, so state travels only through parameters, the BusinessResult objects passed
    /// along, the connections handed in and the sync context read from SyncSqlQueryService.
    /// </summary>
    public static class AdviceDalService
    {
        #region LoadAdvices
        /// <summary>
        /// Charge la liste des conseils
        /// </summary>
        /// <param name="adviceFilter">filtre pour les conseils</param>
        /// <returns>Conseils</returns>
        public static BusinessResult<AdviceCollection> LoadAdvices(AdviceFilter adviceFilter)
        {
            // The filter, its DefaultFilterSettings and its AdviceInfoLevel are rejected when null
            // before any connection opens, because DefaultFilterSettings is dereferenced later for
            // the campaign id.
            ParameterHelper.CheckNullParameter(adviceFilter, nameof(adviceFilter));
            ParameterHelper.CheckNullParameter(adviceFilter.DefaultFilterSettings, "adviceFilter.DefaultFilterSettings");
            ParameterHelper.CheckNullParameter(adviceFilter.AdviceInfoLevel, "adviceFilter.AdviceInfoLevel");
            SyncSqlQueryService.CheckSyncNullParameter(adviceFilter.FilterInfoLevels.HasFlag(FilterInfoLevels.Sync));

            // Value starts as an empty collection, so the early sync return below still hands back
            // a non-null, empty collection. It is set to null only when the threshold is exceeded,
            // the threshold lookup fails, or a SqlException is caught.
            BusinessResult<AdviceCollection> result = new BusinessResult<AdviceCollection>
            {
                Value = new AdviceCollection()
            };

            using (Connect connect = new Connect())
            {
                connect.Open();
                // The session is tied to result and is never completed here, since this method
                // only reads.
                using (DataAccessSession<SqlDataExceptionHandlerAdvice> session = new DataAccessSession<SqlDataExceptionHandlerAdvice>(connect, result))
                {
                    // Stays 0 while the query text is built. It is read from the threshold service
                    // only later, inside the command block, and only for sync reads or when
                    // RespectThreshold is set.
                    int thresholdValue = 0;

                    SyncAction syncAction = SyncSqlQueryService.GetSyncAction();
                    // For a sync read that is neither a delete nor limited to farm groups, the
                    // builder has already saved the last-entity marker against an empty collection
                    // and set hasSaveLastEntity. In that case nothing is queried and the empty
                    // collection is returned.
                    string query = GetLoadAdvicesQuery(adviceFilter, syncAction, thresholdValue, out bool hasSaveLastEntity);
                    if (hasSaveLastEntity)
                    {
                        return result;
                    }

                    try
                    {
                        // Stays Guid.Empty when the PreviousHarvestYear flag is off, or when the
                        // lookup fails or finds no earlier campaign. Loading continues in every
                        // one of these cases.
                        Guid previousHarvestYearId = Guid.Empty;

                        // Récupération de la campagne précédente
                        if (adviceFilter.AdviceInfoLevel.HasFlag(AdviceInfoLevel.PreviousHarvestYear))
                        {
                            // Looks up the campaign before the filter's HarvestYearId on the same
                            // open connection. Its violations are merged into result, and only a
                            // successful lookup that returns a value replaces Guid.Empty.
                            BusinessResult<Guid?> previousHarvestYearIdResult = Lanlavik.PV.Core.List.HarvestYear.HarvestYearDalService.GetPreviousHarvestYearId(adviceFilter.DefaultFilterSettings.HarvestYearId, connect);
                            result.Merge(previousHarvestYearIdResult);

                            if (result.IsSuccess)
                            {
                                if (previousHarvestYearIdResult.Value.HasValue)
                                {
                                    previousHarvestYearId = previousHarvestYearIdResult.Value.Value;
                                }
                            }
                        }

                        using (SqlCommand command = connect.CreateSqlCommand(query))
                        {
                            // The threshold is fetched for every read carrying the Sync flag and
                            // for other reads that ask to respect it. Otherwise thresholdValue
                            // reaches CompleteQuery as 0.
                            if (adviceFilter.FilterInfoLevels.HasFlag(FilterInfoLevels.Sync) || adviceFilter.RespectThreshold)
                            {
                                BusinessResult thresholdBusinessResult = new BusinessResult();

                                // Both sync and list reads use the HealthRecordSynchronisation
                                // concept here. A failed lookup nulls the value and returns before
                                // any row is read.
                                thresholdValue = PV.Common.Threshold.ThresholdService.GetThresholdValue(PV.Common.Threshold.ThresholdConcept.HealthRecordSynchronisation, connect, thresholdBusinessResult);
                                result.Merge(thresholdBusinessResult);

                                if (!result.IsSuccess)
                                {
                                    result.Value = null;
                                    return result;
                                }
                            }

                            // Parameters are derived from the same filter flags that shaped the
                            // query text. A variable that the query uses but no parameter declares
                            // makes the command fail, so both builders must change together.
                            command.Parameters.AddRange(GetParametersForLoadAdvicesQuery(adviceFilter, previousHarvestYearId).ToArray());
                            SqlQueryService.CompleteQuery(command, "PV.Advice", "Id", thresholdValue);

                            // Rows are read one by one, and the decision to keep or reject each
                            // row is made before the row is added.
                            using (SqlDataReader reader = command.ExecuteReader())
                            {
                                while (reader.Read())
                                {
                                    // Normalement cette méthode ne sert qu'au décompte des items pour le seuillage de la synchro
                                    // Mais elle est aussi utilisé par le bouton "Supprimer" du client web
                                    // C'est pour ça que la méthode n'est pas réutilisable :)
                                    if (adviceFilter.FilterInfoLevels != FilterInfoLevels.Sync && (!adviceFilter.RespectThreshold || result.Value.Count <= thresholdValue) || adviceFilter.FilterInfoLevels.HasFlag(FilterInfoLevels.Sync))
                                    {
                                        Advice advice = new Advice();

                                        // The key column is read for every sync action, so delete
                                        // reads produce advices that carry only their Id.
                                        advice.Id = SyncSqlQueryService.GetEntityId<Guid>(reader, "Id");

                                        // For SyncAction.Delete the other columns are not read,
                                        // and the advice's remaining properties keep their
                                        // defaults.
                                        if (syncAction != SyncAction.Delete)
                                        {
                                            advice.ThirdId = SqlQueryService.GetGuidFromDataReader(reader, "ThirdId");
                                            // The integer column is cast straight to AdviceKind
                                            // without any range check.
                                            advice.AdviceKind = (AdviceKind)SqlQueryService.GetInt32FromDataReader(reader, "AdviceKindId");
                                            advice.HarvestYearId = SqlQueryService.GetNullableGuidFromDataReader(reader, "HarvestYearId");
                                            advice.FarmId = SqlQueryService.GetGuidFromDataReader(reader, "FarmId");
                                            // Dates are read with DateTimeKind.Unspecified, so no
                                            // time-zone conversion is applied to AdviceDate or
                                            // ClosingDate.
                                            advice.AdviceDate = SqlQueryService.GetDateFromDataReader(reader, "AdviceDate", DateTimeKind.Unspecified);
                                            advice.ClosingDate = SqlQueryService.GetNullableDateFromDataReader(reader, "ClosingDate", DateTimeKind.Unspecified);
                                            advice.IsPublished = SqlQueryService.GetSmallIntFromDataReader(reader, "IsPublished");
                                            advice.IsClosed = SqlQueryService.GetSmallIntFromDataReader(reader, "IsClosed");
                                            advice.IsUpdated = SqlQueryService.GetSmallIntFromDataReader(reader, "IsUpdated");

                                            // Needs the grassland columns, which the query selects
                                            // only when the Pasture flag is set. ReadFertiAdvice
                                            // checks the same flag before touching them.
                                            advice.FertiAdvice = ReadFertiAdvice(reader, adviceFilter, advice.HarvestYearId);
                                        }
                                        result.Value.Add(advice);
                                    }
                                    else
                                    {
                                        // This branch is reached only without the Sync flag, so
                                        // the collection is dropped and a HasTooManyItems error
                                        // carrying the message key is recorded. The break then
                                        // stops reading further rows.
                                        if (adviceFilter.FilterInfoLevels != FilterInfoLevels.Sync)
                                        {
                                            result.Value = null;
                                            result.Violations.Add(BusinessErrorKindsPV.Rule.HasTooManyItems, BusinessViolationLevel.Error, "Core.Fertilizing.Message.HasTooManyAdvicesError");
                                        }
                                        break;
                                    }
                                }

                                // Only a level that is exactly Sync records the last entity id
                                // from the collected advices and the threshold. Combined levels
                                // that merely include Sync skip this step.
                                if (adviceFilter.FilterInfoLevels == FilterInfoLevels.Sync)
                                {
                                    SyncSqlQueryService.SaveLastEntityId(result.Value, (Advice item) => item.Id, thresholdValue);
                                }
                            }
                        }

                        // Runs after the reader has closed, on the same session, and sets the
                        // three OAD validation flags when filter.OADValidated is set. A value
                        // nulled by the threshold branch is passed in unchanged.
                        GetOADValidatedInfos(adviceFilter, result, session, result.Value);
                    }
                    catch (SqlException e)
                    {
                        // The advice-specific handler turns the SQL error into violations on
                        // result instead of letting it propagate, and any partly filled collection
                        // is discarded.
                        new SqlDataExceptionHandlerAdvice().Analyze(e, result);
                        result.Value = null;
                        return result;
                    }
                }
            }

            return result;
        }

        private static List<SqlParameter> GetParametersForLoadAdvicesQuery(AdviceFilter adviceFilter, Guid previousHarvestYearId)
        {
            List<SqlParameter> parameters = new List<SqlParameter>();

            // @DomainId goes into every call, because every query variant that actually executes
            // filters on it.
            parameters.Add(SqlQueryService.CreateDomainIdParameter());

            if (!adviceFilter.FilterInfoLevels.HasFlag(FilterInfoLevels.Sync))
            {
                if (adviceFilter.AdviceInfoLevel.HasFlag(AdviceInfoLevel.PreviousHarvestYear))
                {
                    // With the PreviousHarvestYear flag the query matches either campaign, so this
                    // value is sent even while it is still Guid.Empty.
                    parameters.Add(SqlQueryService.CreateGuidParameter("@PreviousHarvestYearId", previousHarvestYearId));
                }

                // @HarvestYearId is left out for OAD advices, whose query branch tests
                // HarvestYearId IS NULL instead. It is also left out when no campaign is selected.
                if (adviceFilter.DefaultFilterSettings.HarvestYearId != Guid.Empty && adviceFilter.AdviceKind != AdviceKind.OAD)
                {
                    parameters.Add(SqlQueryService.CreateGuidParameter("@HarvestYearId", adviceFilter.DefaultFilterSettings.HarvestYearId));
                }

                if (adviceFilter.DefaultFilterSettings.FarmIds.IsNotNullOrEmpty())
                {
                    parameters.Add(SqlQueryService.CreateGuidTableParameter("@FarmIds", adviceFilter.DefaultFilterSettings.FarmIds));
                }

                if (adviceFilter.AdviceCloseState != AdviceCloseStates.None)
                {
                    // AdviceCloseStates.Closed maps to 1 and any other non-None state maps to 0,
                    // matching the smallint IsClosed column.
                    parameters.Add(SqlQueryService.CreateSmallIntParameter("@IsClosed", (short)(adviceFilter.AdviceCloseState == AdviceCloseStates.Closed ? 1 : 0)));
                }

                if (adviceFilter.AdviceUpdateState != AdviceUpdateStates.None)
                {
                    // AdviceUpdateStates.Updated maps to 1 and any other non-None state maps to 0,
                    // compared against IsUpdated.
                    parameters.Add(SqlQueryService.CreateSmallIntParameter("@IsUpdated", (short)(adviceFilter.AdviceUpdateState == AdviceUpdateStates.Updated ? 1 : 0)));
                }

                if (adviceFilter.AdviceKind != AdviceKind.None)
                {
                    parameters.Add(SqlQueryService.CreateIntParameter("@AdviceKindId", (int)adviceFilter.AdviceKind));
                }
            }
            else if (adviceFilter.SyncFilter.FarmGroupIds.IsNotNullOrEmpty())
            {
                // Sync reads can only be narrowed by farm group, and the query joins PV.Farm to
                // apply that filter.
                parameters.Add(SqlQueryService.CreateGuidTableParameter("@FarmGroupIds", adviceFilter.SyncFilter.FarmGroupIds));
            }
            return parameters;
        }

        /// <summary>
        /// Returns null unless the Pasture flag is set and either the advice belongs to the
        /// filter's campaign or the read is for sync. A null harvestYearId never equals the
        /// filter's Guid, so advices without a campaign get grassland data only during sync.
        /// </summary>
        private static FertiAdvice? ReadFertiAdvice(SqlDataReader dataReader, AdviceFilter adviceFilter, Guid? harvestYearId)
        {
            FertiAdvice? fertiAdvice = null;

            if (adviceFilter.AdviceInfoLevel.HasFlag(AdviceInfoLevel.Pasture) &&
                (harvestYearId == adviceFilter.DefaultFilterSettings.HarvestYearId || adviceFilter.FilterInfoLevels.HasFlag(FilterInfoLevels.Sync)))
            {
                fertiAdvice = new FertiAdvice();
                fertiAdvice.Pasture = new Pasture();
                // GrasslandDataId is the alias the query gives PV.GrasslandData.Id so that it does
                // not clash with the advice's own Id column.
                fertiAdvice.Pasture.Id = SqlQueryService.GetGuidFromDataReader(dataReader, "GrasslandDataId");
                // Dividing by 0.1m multiplies by ten, so a stored yield of 7.5 becomes 75. The
                // other-feeds yield below is scaled the same way.
                fertiAdvice.Pasture.AverageYieldCorn = SqlQueryService.GetDecimalFromDataReaderOrDefault(dataReader, "AverageYieldCorn") / 0.1m;
                // Surfaces are divided by 10000, so a stored 25000 becomes 2.5. The grassland and
                // other-feeds surfaces below use the same factor.
                fertiAdvice.Pasture.FeedCornSurface = SqlQueryService.GetDecimalFromDataReaderOrDefault(dataReader, "FeedCornSurface") / 10000;
                fertiAdvice.Pasture.AverageYieldOtherFeeds = SqlQueryService.GetDecimalFromDataReaderOrDefault(dataReader, "AverageYieldOtherFeeds") / 0.1m;
                fertiAdvice.Pasture.OtherFeedsSurface = SqlQueryService.GetDecimalFromDataReaderOrDefault(dataReader, "OtherFeedsSurface") / 10000;
                fertiAdvice.Pasture.GrasslandSurface = SqlQueryService.GetDecimalFromDataReaderOrDefault(dataReader, "GrasslandSurface") / 10000;
                // UGB amounts, both grazing and total, are read without any scaling.
                fertiAdvice.Pasture.GrazingUGBAmount = SqlQueryService.GetDecimalFromDataReaderOrDefault(dataReader, "GrazingUGBAmount");
                // OtherFeed is divided by 1000, so a stored 12000 becomes 12.
                fertiAdvice.Pasture.OtherFeed = SqlQueryService.GetDecimalFromDataReaderOrDefault(dataReader, "OtherFeed") / 1000;
                fertiAdvice.Pasture.UGBAmount = SqlQueryService.GetDecimalFromDataReaderOrDefault(dataReader, "UGBAmount");
            }
            return fertiAdvice;
        }

        /// <summary>
        /// Builds the SELECT text from the filter and uses hasSaveLastEntity to report when a sync
        /// read needs no query at all. The caller must then skip execution entirely.
        /// </summary>
        private static string GetLoadAdvicesQuery(AdviceFilter adviceFilter, SyncAction syncAction, int thresholdValue, out bool hasSaveLastEntity)
        {
            hasSaveLastEntity = false;
            string query =
            @"SELECT PV.Advice.Id,
                    PV.Advice.AdviceKindId,
                    PV.Advice.DomainId,
                    PV.Advice.ThirdId,
                    PV.Advice.HarvestYearId,
                    PV.Advice.FarmId,
                    PV.Advice.AdviceDate,
                    PV.Advice.ClosingDate,
                    PV.Advice.IsPublished,
                    PV.Advice.IsClosed,
                    PV.Advice.IsUpdated ";

            // With the Pasture flag, the grassland columns are added and joined with an INNER JOIN
            // on advice id and domain. Advices that have no grassland row are therefore left out
            // of the result.
            if (adviceFilter.AdviceInfoLevel.HasFlag(AdviceInfoLevel.Pasture))
            {
                query += @", 
                    PV.GrasslandData.Id as GrasslandDataId,
                    PV.GrasslandData.GrasslandSurface,
                    PV.GrasslandData.UGBAmount,
                    PV.GrasslandData.FeedCornSurface,
                    PV.GrasslandData.AverageYieldCorn,
                    PV.GrasslandData.OtherFeedsSurface,
                    PV.GrasslandData.AverageYieldOtherFeeds,
                    PV.GrasslandData.OtherFeed,
                    PV.GrasslandData.GrazingUGBAmount
            FROM PV.Advice
            INNER JOIN PV.GrasslandData ON (PV.Advice.Id = PV.GrasslandData.AdviceId AND PV.Advice.DomainId = PV.GrasslandData.DomainId) ";
            }
            else
            {
                query += @"FROM PV.Advice ";
            }

            // Outside sync, each condition is appended only when its filter value is set, and each
            // is paired with a parameter added by GetParametersForLoadAdvicesQuery.
            if (!adviceFilter.FilterInfoLevels.HasFlag(FilterInfoLevels.Sync))
            {
                query +=
            @" WHERE PV.Advice.DomainId = @DomainId ";

                if (adviceFilter.AdviceInfoLevel.HasFlag(AdviceInfoLevel.PreviousHarvestYear))
                {
                    // Matches advices of the selected campaign or of the one before it. This
                    // branch takes precedence over the OAD and single-campaign tests below.
                    query += @" AND ((PV.Advice.HarvestYearId = @HarvestYearId) OR (PV.Advice.HarvestYearId = @PreviousHarvestYearId)) ";
                }
                else
                {
                    if (adviceFilter.AdviceKind == AdviceKind.OAD)
                    {
                        // OAD advices are stored without a campaign, so they are matched by a NULL
                        // HarvestYearId regardless of the campaign the filter holds.
                        query += @" AND (PV.Advice.HarvestYearId IS NULL) ";
                    }
                    else if (adviceFilter.DefaultFilterSettings.HarvestYearId != Guid.Empty)
                    {
                        query += @" AND (PV.Advice.HarvestYearId = @HarvestYearId) ";
                    }
                }

                if (adviceFilter.DefaultFilterSettings.FarmIds.IsNotNullOrEmpty())
                {
                    // @FarmIds is a table-valued parameter whose Id column lists the farms to
                    // keep.
                    query += @" AND (PV.Advice.FarmId IN(Select Id From @FarmIds))";
                }

                if (adviceFilter.AdviceCloseState != AdviceCloseStates.None)
                {
                    query += @" AND (PV.Advice.IsClosed = @IsClosed) ";
                }

                if (adviceFilter.AdviceKind != AdviceKind.None)
                {
                    query += @" AND (PV.Advice.AdviceKindId = @AdviceKindId) ";
                }

                if (adviceFilter.AdviceUpdateState != AdviceUpdateStates.None)
                {
                    query += @" AND (PV.Advice.IsUpdated = @IsUpdated) ";
                }
            }
            else
            {
                // Sync deletes and farm-group syncs both join Farm. Only farm-group syncs read
                // @FarmGroupIds, the only case where GetParametersForLoadAdvicesQuery adds it.
                if (syncAction == SyncAction.Delete || adviceFilter.SyncFilter.FarmGroupIds.IsNotNullOrEmpty())
                {
                    query += @" INNER JOIN PV.Farm ON (PV.Farm.FarmId = PV.Advice.FarmId AND PV.Farm.DomainId = PV.Advice.DomainId) 
                                               WHERE PV.Advice.DomainId = @DomainId ";
                    if (adviceFilter.SyncFilter.FarmGroupIds.IsNotNullOrEmpty())
                    {
                        query += @" AND (PV.Farm.FarmGroupId IN (Select Id From @FarmGroupIds))";
                    }
                }
                else
                {
                    // With no delete and no farm groups, the last-entity marker is saved here
                    // against an empty collection, using the threshold the caller passed. The
                    // returned query text is then never executed.
                    SyncSqlQueryService.SaveLastEntityId(new AdviceCollection(), (Advice item) => item.Id, thresholdValue);
                    hasSaveLastEntity = true;
                }
            }
            return query;

        }

        /// <summary>
        /// Deletes the OADValidating rows that link the given OAD id to the listed farms for one
        /// campaign in the current domain. The session is completed only if result is still
        /// successful after the delete.
        /// </summary>
        internal static BusinessResult InvalidateOAD(Guid commandOad, List<Guid> farmIds, Guid harvestYeardId, ConnectBase connect)
        {
            // On supprime les validations de l'OAD
            BusinessResult result = new BusinessResult();
            string updateQuery = @"DELETE FROM PV.OADValidating
                                          WHERE PV.OADValidating.HarvestYearId = @HarvestYearId AND PV.OADValidating.OADFertilizingId=@OadId AND PV.OADValidating.FarmId IN (Select Id From @FarmIds) AND PV.OADValidating.DomainId = @DomainId; ";

            using (DataAccessSession<SqlDataExceptionHandlerAdvice> session = new(connect, result))
            {
                using (DataAccessCommand command = session.CreateSqlCommand(updateQuery))
                {
                    command.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());
                    command.SetParam("@HarvestYearId", harvestYeardId);
                    command.SetParam("@OadId", commandOad);
                    // The farm list is sent as a table-valued parameter that the IN subquery reads
                    // by its Id column.
                    command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@FarmIds", farmIds));
                    // Hands the OADBilanDMR sync concept to the command through
                    // SyncSqlQueryService before it executes.
                    SyncSqlQueryService.UseContextInQuery(SyncConcept.OADBilanDMR, command);
                    command.ExecuteNonQuery();

                    if (result.IsSuccess)
                    {
                        session.Complete();
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Récupération des Conseils
        /// </summary>
        /// <param name="filter">filtre des conseils</param>
        /// <param name="connect">La connexion.</param>
        /// <returns>Conseils</returns>
        public static BusinessResult<AdviceCollection> LoadAdvicesWithCalculatedProperties(AdviceFilter filter, ConnectBase connect)
        {
            // Only the filter itself is null-checked, and its DefaultFilterSettings is
            // dereferenced on the next statement.
            ParameterHelper.CheckNullParameter(filter, nameof(filter));

            BusinessResult<AdviceCollection> businessResult = new();
            // Récupérer l'id de la campagne précédente
            BusinessResult<Guid?> previousHarvestYearIdResult = HarvestYearDalService.GetPreviousHarvestYearId(filter.DefaultFilterSettings.HarvestYearId, null);
            businessResult.Merge(previousHarvestYearIdResult);
            // Construire la query
            string query = GetLoadAdvicesWithCalculatedPropertiesQuery(filter);

            using (DataAccessSession<SqlDataExceptionHandlerAdvice> session = new(connect, businessResult))
            {
                // Built locally and assigned to businessResult.Value only after every enrichment
                // step has succeeded. It is set to null when the threshold is exceeded.
                AdviceCollection result = new();
                using (DataAccessCommand command = session.CreateSqlCommand(query))
                {
                    int thresholdValue = 0;

                    // Obtenir la limite des conseils que l'on peut charger en fonction du seuil
                    if (filter.RespectThreshold)
                    {
                        BusinessResult thresholdBusinessResult = new();
                        thresholdValue = PV.Common.Threshold.ThresholdService.GetThresholdValue(PV.Common.Threshold.ThresholdConcept.AdvicesFarmListDisplay, session.Connection, thresholdBusinessResult);
                        businessResult.Merge(thresholdBusinessResult);
                    }

                    // Affecter les paramettres
                    foreach (SqlParameter parameter in GetParametersForLoadAdvicesWithCalculatedPropertiesQuery(filter))
                    {
                        command.Parameters.Add(parameter);
                    }

                    // Ajouter les informations de pagination
                    SqlQueryService.CompleteQuery(command, nameof(Advice), nameof(Advice.Id), thresholdValue, filter);

                    using (DataAccessReaderResult reader = command.ExecuteReader())
                    {
                        // Parcourir les données pour récupérer les conseils
                        while (reader.Read())
                        {
                            // Uses the same check-before-add rule as LoadAdvices. With a threshold
                            // of 3, rows are added at counts 0 through 3, so a fifth row nulls the
                            // collection and records HasTooManyItems without a message key.
                            if (!filter.RespectThreshold || result.Count <= thresholdValue)
                            {
                                // Each row is one farm, whether or not it has an advice, because
                                // the query starts from PV.Farm and LEFT JOINs PV.Advice.
                                result.Add(ReadAdviceWithCalculatedProperties(reader, filter.DefaultFilterSettings.HarvestYearId));
                            }
                            else
                            {
                                result = null;
                                businessResult.Violations.Add(BusinessErrorKindsPV.Rule.HasTooManyItems, BusinessViolationLevel.Error);
                                break;
                            }
                        }
                    }
                }
                // Each later step starts only if everything merged so far succeeded. Returning
                // here leaves businessResult.Value unset and the session uncompleted.
                if (!businessResult.IsSuccess) { return businessResult; };

                // Récupérer les OAD validées(si nécessaire) 
                GetOADValidatedInfos(filter, businessResult, session, result);
                if (!businessResult.IsSuccess) { return businessResult; };

                // Récupérer les informations de la campange précedente (si nécessaire)
                if (previousHarvestYearIdResult.Value.HasValue)
                {
                    // GetPreviousAdviceInfos may remove advices from result according to
                    // filter.InitializedPreviousAdvice. The farm ids gathered for the benefits
                    // below therefore reflect that filtering.
                    businessResult.Merge(GetPreviousAdviceInfos(session, result, previousHarvestYearIdResult.Value.Value, filter));
                }
                if (!businessResult.IsSuccess) { return businessResult; };

                // Récupération des valorisations
                Dictionary<KeyValuePair<Guid, int>, PV.Common.Third.Farm.Benefit> farmBenefits = LoadFarmBenefits(
                                      new HashSet<Guid>(result.Select(item => item.FarmId)),
                                      filter.DefaultFilterSettings.HarvestYearId,
                                      session.Connection,
                                      businessResult);

                // LoadFarmBenefits received distinct farm ids through the HashSet and keys its
                // results by farm id and benefit kind id. Its errors land in businessResult, which
                // is checked here.
                if (!businessResult.IsSuccess) { return businessResult; };

                // Répartition des valorisations
                DispatchFarmBenefits(result, farmBenefits);

                // The session is completed as the last step, only after the enriched collection
                // has been assigned.
                if (businessResult.IsSuccess)
                {
                    businessResult.Value = result;
                    session.Complete();
                }
            }

            return businessResult;
        }

        /// <summary>
        /// Sets IsFarmstarValidated, IsAbelioValidated and IsAirinovValidated on advices with a
        /// non-empty Id. The flags come from the OAD ids recorded as validated for each advice's
        /// farm in the filter's campaign.
        /// </summary>
        private static void GetOADValidatedInfos(AdviceFilter filter, BusinessResult<AdviceCollection> businessResult, DataAccessSession<SqlDataExceptionHandlerAdvice> session, AdviceCollection? advices)
        {
            if (!filter.OADValidated || advices.IsNullOrEmpty()) return;

            // Farm rows without an advice carry an empty Id and are skipped, so their flags keep
            // their prior values. The Where is deferred, so Any, the farm-id Select and the loop
            // each re-run it.
            IEnumerable<Advice> filteredAdvices = advices.Where(item => !item.Id.IsNullOrEmpty());

            if (!filteredAdvices.Any()) return;

            // Returns a map from farm id to validated OAD ids. The farm id list can repeat a farm
            // when several advices share it.
            BusinessResult<Dictionary<Guid, List<Guid>>> result = AdviceRuleService.GetValidatedOADIds(filteredAdvices.Select(a => a.FarmId).ToList(), filter.DefaultFilterSettings.HarvestYearId, session);
            businessResult.Merge(result);
            if (!businessResult.IsSuccess) return;

            // A failed lookup returns before this point, and an empty map leaves every flag
            // untouched.
            if (result.Value.IsNullOrEmpty()) return;
            // Each OAD kind's string value is parsed into a Guid for comparison. A value that is
            // not a valid Guid makes the Guid constructor throw FormatException.
            Guid fsOad = new Guid(OADValidateFertilizingKind.FS.StringValueOf());
            Guid AbellioOad = new Guid(OADValidateFertilizingKind.Abellio.StringValueOf());
            Guid AirinovOad = new Guid(OADValidateFertilizingKind.Airinov.StringValueOf());
            foreach (Advice a in filteredAdvices)
            {
                // Advices whose farm is missing from the map are left untouched rather than set to
                // false.
                if (result.Value.ContainsKey(a.FarmId))
                {
                    a.IsFarmstarValidated = result.Value[a.FarmId].Contains(fsOad);
                    a.IsAbelioValidated = result.Value[a.FarmId].Contains(AbellioOad);
                    a.IsAirinovValidated = result.Value[a.FarmId].Contains(AirinovOad);
                }
            }

        }

        /// <summary>
        /// Marks each advice whose farm had an advice in the previous campaign. When the filter
        /// asks for Yes or No, it then removes the advices that do not match. The lookup result is
        /// returned so the caller can merge its violations.
        /// </summary>
        private static BusinessResult GetPreviousAdviceInfos(DataAccessSession<SqlDataExceptionHandlerAdvice> session, AdviceCollection advices, Guid previousHarvestYearId, AdviceFilter filter)
        {
            BusinessResult<HashSet<Guid>> advicesFarmIdsResult = AdviceRuleService.GetFarmIdsWithAdvice(previousHarvestYearId, session);
            // If the lookup fails or finds no farm, the flags are not assigned here, and the
            // removal below still runs on whatever values they hold.
            if (advicesFarmIdsResult.IsSuccess && !advicesFarmIdsResult.Value.IsNullOrEmpty())
            {
                foreach (Advice advice in advices)
                {
                    advice.IsPreviousAdviceInitialized = advicesFarmIdsResult.Value.Contains(advice.FarmId);
                }
            }

            if (filter.InitializedPreviousAdvice != Common.BooleanOrEmptyResponse.Empty)
            {
                bool isInitializedPreviousAdvice = filter.InitializedPreviousAdvice == Common.BooleanOrEmptyResponse.Yes;
                // For example, with InitializedPreviousAdvice set to No, an advice whose farm is
                // in the previous-campaign set is flagged true and then removed.
                advices.RemoveAll(item => item.IsPreviousAdviceInitialized != isInitializedPreviousAdvice);
            }
            return advicesFarmIdsResult;
        }

        private static List<SqlParameter> GetParametersForLoadAdvicesWithCalculatedPropertiesQuery(AdviceFilter filter)
        {
            // The seven fixed parameters serve the fixed parts of the query: the domain, the
            // reference domain for region codes, the current user for the rights subquery, the
            // campaign, the two kind ids in the final CASE, and the plot kinds counted.
            List<SqlParameter> parameters = new(11)
            {
                SqlQueryService.CreateDomainIdParameter(),
                SqlQueryService.CreateLanlavikDomainIdParameter("@LanlavikDomainId"),
                SqlQueryService.CreateGuidParameter("@CurrentUserId", new Guid(ServiceContext.Current.UserId)),
                SqlQueryService.CreateGuidParameter("@HarvestYearId", filter.DefaultFilterSettings.HarvestYearId),
                SqlQueryService.CreateIntParameter("@AdviceKindIdFertiPlot", (int)Common.Advice.AdviceKind.FertiPlot),
                SqlQueryService.CreateIntParameter("@AdviceKindIdNone", (int)Common.Advice.AdviceKind.None),
                SqlQueryService.CreateIntTableParameter("@PVPlotKindIds", new List<int>
                {
                        (int)Common.PVPlotKind.Parcel,
                        (int)Common.PVPlotKind.Pasture
                })
            };


            // Farm groups take priority over companies, exactly as in the query builder. When no
            // farm group is given, @CompanyIds is sent whatever it holds, and the query keeps only
            // farms of the listed companies.
            if (filter.DefaultFilterSettings.FarmGroupIds != null && filter.DefaultFilterSettings.FarmGroupIds.Any())
            {
                parameters.Add(SqlQueryService.CreateGuidTableParameter("@FarmGroupIds", filter.DefaultFilterSettings.FarmGroupIds));
            }
            else
            {
                parameters.Add(SqlQueryService.CreateGuidTableParameter("@CompanyIds", filter.DefaultFilterSettings.CompanyIds));
            }

            if (filter.AdviceKind != AdviceKind.None)
            {
                parameters.Add(SqlQueryService.CreateIntParameter("@AdviceKindId", (int)filter.AdviceKind));
            }

            if (filter.InitializedCurrentAdvice != Common.BooleanOrEmptyResponse.Empty)
            {
                bool value = filter.FinishedCurrentAdvice == Common.BooleanOrEmptyResponse.Yes;
                parameters.Add(SqlQueryService.CreateIntParameter("@IsInitializedCurrentAdvice", value ? 1 : 0));
            }

            if (filter.FinishedCurrentAdvice != Common.BooleanOrEmptyResponse.Empty)
            {
                bool value = filter.FinishedCurrentAdvice == Common.BooleanOrEmptyResponse.Yes;
                parameters.Add(SqlQueryService.CreateIntParameter("@IsFinished", value ? 1 : 0));
            }

            // @IsClosed is added here for an explicit Yes or No. The company-labor block below
            // adds it only when the close state is Empty, so at most one of the two adds it.
            if (filter.ClosedCurrentAdvice != Common.BooleanOrEmptyResponse.Empty)
            {
                bool value = filter.ClosedCurrentAdvice == Common.BooleanOrEmptyResponse.Yes;
                parameters.Add(SqlQueryService.CreateIntParameter("@IsClosed", value ? 1 : 0));
            }

            // The table parameter is named after the filter property, and the query reads it as
            // @RegionLevel2Codes through its Code column.
            if (filter.RegionLevel2Codes.Any())
            {
                parameters.Add(SqlQueryService.CreateStringTableParameter(nameof(AdviceFilter.RegionLevel2Codes), filter.RegionLevel2Codes));
            }

            // Company-labor filtering has three cases. Yes adds the labor list, Empty adds the
            // labor list plus @IsClosed set to 1, and No adds no list because the query then looks
            // for open advices with no ThirdId.
            if (filter.CompanyLaborIds.Any())
            {
                if (filter.ClosedCurrentAdvice != Common.BooleanOrEmptyResponse.No)
                {
                    parameters.Add(SqlQueryService.CreateGuidTableParameter("@CompanyLaborIds", filter.CompanyLaborIds));
                }
                if (filter.ClosedCurrentAdvice == Common.BooleanOrEmptyResponse.Empty)
                {
                    parameters.Add(SqlQueryService.CreateIntParameter("@IsClosed", 1));
                }
            }
            return parameters;
        }

        /// <summary>
        /// Yields one row per farm and current-campaign advice. Plot count and surface are
        /// aggregated from PV.Plot. IsFinished is 1 only when the farm has at least one FertiPlot
        /// for the campaign and all of them are checked: 4 of 4 checked gives 1, while 3 of 4, or
        /// none, gives 0.
        /// </summary>
        private static string GetLoadAdvicesWithCalculatedPropertiesQuery(AdviceFilter filter)
        {
            // The INNER JOIN on PV.RegionLevel2 in the reference domain drops farms whose third
            // has no matching region. The LEFT JOINs keep farms that have no advice or no plot;
            // those rows read NULL advice columns and a plot count of 0.
            string query =
            @"SELECT Farm.FarmId AS FarmId, FarmThird.Name AS FarmName, Farm.Code AS FarmCode, CompanyThird.Name AS CompanyName, Advice.AdviceDate AS AdviceDate,
        Advice.Id AS AdviceId, Advice.ThirdId AS ThirdId,
        Advice.ClosingDate AS AdviceClosingDate,
        AdviceThird.FirstName AS ThirdFirstName, AdviceThird.Name AS ThirdName,
        COUNT(Plot.Id) AS PlotNumber, SUM(Plot.Surface) AS TotalPlotSurface,
        ISNULL(Advice.IsClosed, 0) AS IsClosed,
        ISNULL(Advice.IsPublished, 0) AS IsPublished,
        ISNULL(Advice.IsUpdated, 0) AS IsUpdated,
        CASE WHEN (COUNT(FertiPlot.Id) > 0 AND (COUNT(FertiPlot.Id) = SUM(CASE WHEN FertiPlot.IsChecked = 1 THEN 1 ELSE 0 END))) THEN 1
                ELSE 0 END AS IsFinished
FROM PV.Farm AS Farm
INNER JOIN PV.FarmGroup AS FarmGroup ON (FarmGroup.DomainId = Farm.DomainId AND FarmGroup.Id = Farm.FarmGroupId)
INNER JOIN PV.Company AS Company ON (Company.DomainId = Farm.DomainId AND Company.CompanyId = FarmGroup.CompanyId)
INNER JOIN PV.Third AS FarmThird ON (FarmThird.DomainId = Farm.DomainId  AND FarmThird.Id = Farm.FarmId)
INNER JOIN PV.Third AS CompanyThird ON (CompanyThird.DomainId = Company.DomainId AND CompanyThird.Id = Company.CompanyId)
INNER JOIN PV.RegionLevel2 AS RL2 ON (RL2.LocationId = FarmThird.RegionLevel2LocationId AND RL2.DomainId = @LanlavikDomainId)
LEFT OUTER JOIN PV.Advice AS Advice ON (Advice.DomainId = Farm.DomainId
                                    AND Advice.FarmId = Farm.FarmId
                                    AND Advice.HarvestYearId = @HarvestYearId)
LEFT OUTER JOIN PV.Plot AS Plot ON (Plot.DomainId = Farm.DomainId
                                AND Plot.FarmId = Farm.FarmId
                                AND Plot.HarvestYearId = @HarvestYearId
                                AND Plot.PVPlotKindId IN (SELECT Id FROM @PVPlotKindIds))
LEFT OUTER JOIN PV.FertiPlot AS FertiPlot ON (FertiPlot.DomainId = Farm.DomainId
                                            AND FertiPlot.FarmId = Farm.FarmId
                                            AND FertiPlot.HarvestYearId = Advice.HarvestYearId
                                            AND FertiPlot.PlotId = Plot.Id)
LEFT OUTER JOIN PV.Third AS AdviceThird ON (AdviceThird.Id = Advice.ThirdId AND AdviceThird.DomainId = Advice.DomainId)
WHERE Farm.DomainId = @DomainId ";

            // The same farm-group-over-company choice is made by the parameter builder, which
            // sends exactly one of the two table parameters.
            if (filter.DefaultFilterSettings.FarmGroupIds != null && filter.DefaultFilterSettings.FarmGroupIds.Any())
            {
                query += " AND FarmGroup.Id IN (SELECT Id FROM @FarmGroupIds) ";
            }
            else
            {
                query += @"
AND Company.CompanyId IN (SELECT Id FROM @CompanyIds) ";
            }

            if (filter.AdviceKind != AdviceKind.None)
            {
                // Farms without an advice fail this equality because their kind is NULL, so any
                // kind filter also drops them.
                query += " AND Advice.AdviceKindId = @AdviceKindId";
            }

            // InitializedCurrentAdvice filters on whether the LEFT JOIN found a current-campaign
            // advice for the farm.
            if (filter.InitializedCurrentAdvice == Common.BooleanOrEmptyResponse.No)
            {
                query += @" AND Advice.Id IS NULL ";

            }
            else if (filter.InitializedCurrentAdvice == Common.BooleanOrEmptyResponse.Yes)
            {
                query += @" AND NOT Advice.Id IS NULL ";
            }

            // Filtre sur l'état du conseil à "Clos" (campagne active)
            // ou filtre la liste des exploitations  possédant des OL visible par l'utilisateur connecté  à l'affichage des exploitations sans OL (campagne active)
            if (filter.ClosedCurrentAdvice != Common.BooleanOrEmptyResponse.Empty || filter.CompanyLaborIds.Any())
            {
                // A company-labor filter also forces a close-state test, whose @IsClosed is 1 when
                // no close state was chosen. ISNULL makes farms without an advice count as open.
                query += " AND ISNULL(Advice.IsClosed, 0) = @IsClosed";
            }

            if (filter.RegionLevel2Codes.Any())
            {
                query += " AND RL2.Code IN (SELECT Code FROM @RegionLevel2Codes)";
            }

            if (filter.CompanyLaborIds.Any())
            {
                if (filter.ClosedCurrentAdvice == Common.BooleanOrEmptyResponse.No)
                {
                    // With close state No, the labor ids are not used: only open advices that
                    // exist and have no ThirdId match.
                    query += " AND Advice.ThirdId IS NULL AND Advice.Id IS NOT NULL ";
                }
                else
                {
                    // Otherwise the advice must be held by one of the listed company labors.
                    query += " AND Advice.ThirdId IN (SELECT Id FROM @CompanyLaborIds)";
                }
            }

            // Keeps only farm groups visible to the current user. If any of the user's thirds is a
            // company labor with HasAllFarmGroupRights, every farm group in the domain is visible.
            // Otherwise visibility comes from the farm groups of companies where such a labor
            // works, plus those linked through PV.Third_FarmGroup.
            query += @"
AND Farm.FarmGroupId IN (
                            SELECT PV.Farm.FarmGroupId
                            FROM PV.Farm
                            WHERE EXISTS (
                                            SELECT 1
                                            FROM PV.Third
                                            INNER JOIN PV.CompanyLabor ON (PV.CompanyLabor.CompanyLaborId = PV.Third.Id AND PV.CompanyLabor.DomainId = PV.Third.DomainId)
                                            INNER JOIN PV.Company ON (PV.Company.CompanyId = PV.CompanyLabor.CompanyId AND PV.Company.DomainId = PV.Third.DomainId)
                                            WHERE PV.Third.HasAllFarmGroupRights = 1
                                            AND PV.Third.UserId  = @CurrentUserId
                                            AND PV.Third.DomainId = @DomainId
                                        )
                            AND PV.Farm.DomainId = @DomainId
                            
                            UNION 

                            SELECT PV.FarmGroup.Id
                            FROM PV.FarmGroup
                            WHERE PV.FarmGroup.CompanyId IN (
                                                            SELECT PV.CompanyLabor.CompanyId
                                                            FROM PV.Third
                                                            INNER JOIN PV.CompanyLabor ON (PV.CompanyLabor.CompanyLaborId = PV.Third.Id AND PV.CompanyLabor.DomainId = PV.Third.DomainId)
                                                            WHERE PV.Third.HasAllFarmGroupRights = 1
                                                            AND PV.Third.UserId  = @CurrentUserId
                                                            AND PV.Third.DomainId = @DomainId
                                                        )
                            AND PV.FarmGroup.DomainId = @DomainId

                            UNION 

                            SELECT PV.Third_FarmGroup.FarmGroupId
                            FROM PV.Third_FarmGroup
                            INNER JOIN PV.Third ON (PV.Third.Id = PV.Third_FarmGroup.ThirdId AND PV.Third.DomainId = PV.Third_FarmGroup.DomainId)
                            WHERE PV.Third.UserId = @CurrentUserId
                            AND PV.Third_FarmGroup.DomainId = @DomainId
                        )";

            // Farms with an advice keep it only if it is a FertiPlot advice. Farms without one
            // compare the ISNULL result of 0 with AdviceKind.None's value. GROUP BY lists every
            // non-aggregate column selected.
            query +=
@"
AND ISNULL(Advice.AdviceKindId, 0) = CASE 
        WHEN Advice.Id IS NOT NULL THEN @AdviceKindIdFertiPlot
        ELSE @AdviceKindIdNone
        END
GROUP BY Advice.Id, Farm.FarmId, FarmThird.Name, Farm.Code, CompanyThird.Name, IsClosed, IsPublished, IsUpdated, Advice.AdviceDate, Advice.ThirdId, Advice.ClosingDate, AdviceThird.FirstName, AdviceThird.Name";

            if (filter.FinishedCurrentAdvice != Common.BooleanOrEmptyResponse.Empty)
            {
                // SQL Server does not accept select-list aliases in HAVING, so the IsFinished
                // expression is repeated to compare it with @IsFinished.
                query += @" 
HAVING ( CASE WHEN (COUNT(FertiPlot.Id) > 0 AND (COUNT(FertiPlot.Id) = SUM(CASE WHEN FertiPlot.IsChecked = 1 THEN 1 ELSE 0 END))) 
            THEN 1 ELSE 0 END ) = @IsFinished ";
            }

            // Rows come back sorted by company name, then by farm name.
            query +=
@"
ORDER BY CompanyThird.Name, FarmThird.Name;";
            return query;
        }
        /// <summary>
        /// Maps one farm row to an Advice. The kind is always FertiPlot and the campaign is always
        /// the filter's, even for farms without an advice. Those farms come back with
        /// IsCurrentAdviceInitialized false and no Id, ThirdId or AdviceDate.
        /// </summary>
        private static Advice ReadAdviceWithCalculatedProperties(DataAccessReaderResult reader, Guid harvestYearId)
        {
            Advice result = new Advice();

            // A NULL AdviceId means the LEFT JOIN found no advice for the farm in this campaign.
            Guid? adviceId = reader.GetNullableValue<Guid>("AdviceId");
            if (adviceId.HasValue)
            {
                result.Id = adviceId.Value;
                result.ThirdId = reader.GetGuidValue(nameof(Advice.ThirdId));
                result.IsCurrentAdviceInitialized = true;
                result.AdviceDate = reader.GetValue<DateTime>(nameof(Advice.AdviceDate));
            }
            else
            {
                result.IsCurrentAdviceInitialized = false;
            }

            result.AdviceKind = Common.Advice.AdviceKind.FertiPlot;
            result.HarvestYearId = harvestYearId;
            result.FarmId = reader.GetGuidValue(nameof(Advice.FarmId));
            result.FarmName = reader.GetStringValue(nameof(Advice.FarmName));
            result.FarmCode = reader.GetStringValue(nameof(Advice.FarmCode));
            result.CompanyName = reader.GetStringValue(nameof(Advice.CompanyName));
            result.PlotNumber = reader.GetValue<int>(nameof(Advice.PlotNumber));
            result.IsClosed = reader.GetValue<short>(nameof(Advice.IsClosed));
            result.IsPublished = reader.GetValue<short>(nameof(Advice.IsPublished));
            result.IsUpdated = reader.GetValue<short>(nameof(Advice.IsUpdated));
            result.IsCurrentAdviceFinished = reader.GetValue<Int32>("IsFinished") == 1;

            // SUM over no plot rows yields NULL, which becomes 0 here. Otherwise the total is
            // divided by 10000, so 35000 becomes 3.5.
            decimal? plotSurface = reader.GetNullableValue<decimal>("TotalPlotSurface");
            if (plotSurface.HasValue)
            {
                result.PlotSurface = plotSurface.Value / 10000;
            }
            else
            {
                result.PlotSurface = 0;
            }

            // The closing date and the closer's name are read only for closed advices. ClosedBy
            // joins the first name and the name with one space.
            if (result.IsClosed == 1)
            {
                result.ClosingDate = reader.GetNullableValue<DateTime>("AdviceClosingDate");
                result.ClosedBy = reader.GetStringValue("ThirdFirstName") + " " + reader.GetStringValue("ThirdName");
            }
            return result;
        }
        #endregion LoadAdvices

        #region AddAdvices
        /// <summary>
        /// Ajoute des conseils
        /// </summary>
        /// <param name="adviceFilter">filtre pour les conseils</param>
        /// <param name="advices">conseils à ajouter</param>
        /// <param name="businessResult">la BusinessResult</param>
        public static void AddAdvices(AdviceFilter adviceFilter, AdviceCollection advices, BusinessResult businessResult)
        {
            // Inserts every non-null advice in one transaction, plus its grassland row when the
            // Pasture flag is set and the advice has Pasture data. The first SQL error stops the
            // loop, and the transaction commits only if businessResult has no violations.
            ParameterHelper.CheckNullParameter(advices, nameof(advices));
            ParameterHelper.CheckNullParameter(adviceFilter, nameof(adviceFilter));
            ParameterHelper.CheckNullParameter(adviceFilter.AdviceInfoLevel, "adviceFilter.AdviceInfoLevel");
            SyncSqlQueryService.CheckSyncNullParameter(adviceFilter.FilterInfoLevels.HasFlag(FilterInfoLevels.Sync));

            // A null businessResult is replaced by a local one. The caller then cannot see the
            // violations, but the commit decision still depends on them.
            if (businessResult == null)
            {
                businessResult = new BusinessResult();
            }

            // The scope is requested with RequiresNew and completed only at the end when no
            // violation exists. Leaving it any other way, including through an exception, rolls
            // back the inserts.
            using (TransactionScope transactionScope = TransactionScopeHelper.GetNewTransactionScope(TransactionScopeOption.RequiresNew))
            {
                using (Connect connect = new Connect())
                {
                    connect.Open();

                    string query =
                    @"INSERT INTO PV.Advice 
                                                        (Id,
                                                         AdviceKindId,
                                                         DomainId,
                                                         ThirdId,
                                                         HarvestYearId,
                                                         FarmId,
                                                         AdviceDate,
                                                         ClosingDate,
                                                         IsPublished,
                                                         IsClosed,
                                                         IsUpdated
                                                        ) 
                                                    VALUES (
                                                            @Id,
                                                            @AdviceKindId,
                                                            @DomainId,
                                                            @ThirdId,
                                                            @HarvestYearId,
                                                            @FarmId,
                                                            @AdviceDate,
                                                            @ClosingDate,
                                                            @IsPublished,
                                                            @IsClosed,
                                                            @IsUpdated
                                                            );";

                    foreach (Advice advice in advices)
                    {
                        // Null entries in the collection are skipped silently.
                        if (advice != null)
                        {
                            try
                            {
                                // A new command is created for each advice from the same insert
                                // text, so parameters never carry over between advices.
                                using (SqlCommand command = connect.CreateSqlCommand(query))
                                {
                                    command.Parameters.Clear();
                                    command.Parameters.Add(SqlQueryService.CreateGuidParameter("@Id", advice.Id));
                                    command.Parameters.Add(SqlQueryService.CreateIntParameter("@AdviceKindId", (int)advice.AdviceKind));
                                    command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                                    // ThirdId, FarmId and AdviceDate are written as required
                                    // values, while HarvestYearId and ClosingDate use nullable
                                    // parameters, so OAD advices can be stored without a campaign.
                                    command.Parameters.Add(SqlQueryService.CreateGuidParameter("@ThirdId", advice.ThirdId));
                                    command.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@HarvestYearId", advice.HarvestYearId));
                                    command.Parameters.Add(SqlQueryService.CreateGuidParameter("@FarmId", advice.FarmId));
                                    command.Parameters.Add(SqlQueryService.CreateDateParameter("@AdviceDate", advice.AdviceDate));
                                    command.Parameters.Add(SqlQueryService.CreateNullableDateParameter("@ClosingDate", advice.ClosingDate));
                                    command.Parameters.Add(SqlQueryService.CreateIntParameter("@IsPublished", (int)advice.IsPublished));
                                    command.Parameters.Add(SqlQueryService.CreateIntParameter("@IsUpdated", (int)advice.IsUpdated));
                                    command.Parameters.Add(SqlQueryService.CreateIntParameter("@IsClosed", (int)advice.IsClosed));
                                    // GetSyncConcept uses the current sync context's concept or
                                    // maps the advice kind. Outside sync, a kind other than
                                    // FertiPlot or OAD throws NotSupportedException, which the
                                    // SqlException catch does not handle.
                                    SyncSqlQueryService.UseContextInQuery(GetSyncConcept(advice.AdviceKind), command);
                                    command.ExecuteNonQuery();
                                }

                                if ((adviceFilter.AdviceInfoLevel & AdviceInfoLevel.Pasture) == AdviceInfoLevel.Pasture)
                                {
                                    if (advice.FertiAdvice?.Pasture != null)
                                    {
                                        // AddGrasslandData records its own SQL errors in
                                        // businessResult without throwing. A failed grassland
                                        // insert therefore does not stop the loop, but it does
                                        // prevent the commit.
                                        AddGrasslandData(advice, connect, businessResult);
                                    }
                                }
                            }
                            catch (SqlException e)
                            {
                                // The handler receives the advice so the violation can refer to
                                // it, and break abandons the remaining advices.
                                new SqlDataExceptionHandlerAdvice().Analyze(e, advice, businessResult);
                                break;
                            }
                        }
                    }
                    if (!businessResult.HasViolations())
                    {
                        transactionScope.Complete();
                    }
                }
            }
        }

        /// <summary>
        /// A current sync context always wins. Otherwise FertiPlot maps to SyncConcept.Advice, OAD
        /// maps to SyncConcept.AdviceOAD, and any other kind throws.
        /// </summary>
        private static SyncConcept GetSyncConcept(AdviceKind adviceKind)
        {
            if (SyncSqlQueryService.CurrentSyncContext != null)
            {
                return SyncSqlQueryService.CurrentSyncContext.SyncConcept;
            }

            switch (adviceKind)
            {
                case AdviceKind.FertiPlot:
                    return SyncConcept.Advice;
                case AdviceKind.OAD:
                    return SyncConcept.AdviceOAD;

                default:
                    throw new NotSupportedException();
            }
        }

        /// <summary>
        /// Updates each advice's grassland row by its Pasture Id and inserts it when no row was
        /// updated, so new pasture data on an existing advice is also stored. Values are passed
        /// through AdviceRule conversions before they are written.
        /// </summary>
        private static void UpdateGrassland(AdviceCollection advices, Connect connect, BusinessResult businessResult)
        {
            string query = @"-- AdviceDalService UpdateGrassland
UPDATE PV.GrasslandData 
SET 
    GrasslandSurface = @GrasslandSurface,
    UGBAmount = @UGBAmount,
    FeedCornSurface = @FeedCornSurface,
    AverageYieldCorn = @AverageYieldCorn,
    OtherFeedsSurface = @OtherFeedsSurface,
    AverageYieldOtherFeeds = @AverageYieldOtherFeeds,
    OtherFeed = @OtherFeed,
    GrazingUGBAmount = @GrazingUGBAmount,
    AdviceId = @AdviceId
WHERE (DomainId = @DomainId AND Id = @Id);";

            // The session shares the caller's connection and businessResult, and it is completed
            // only if businessResult is still successful after every update and insert.
            using (DataAccessSession<SqlDataExceptionHandler<object>> session = new DataAccessSession<SqlDataExceptionHandler<object>>(connect, businessResult))
            {
                using (DataAccessCommand command = session.CreateSqlCommand(query))
                {
                    foreach (Advice advice in advices)
                    {
                        // Advices without FertiAdvice or Pasture data are skipped, and their
                        // grassland rows are left as they are.
                        if (advice != null && advice.FertiAdvice != null && advice.FertiAdvice.Pasture != null)
                        {
                            // One command is reused for all advices. ClearParams after each
                            // execution keeps one advice's values from reaching the next.
                            command.SetParam("@Id", advice.FertiAdvice.Pasture.Id);
                            command.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());
                            command.SetParam("@GrasslandSurface", AdviceRule.ConvertAreaToReferenceUnit(advice.FertiAdvice.Pasture.GrasslandSurface));
                            command.SetParam("@UGBAmount", advice.FertiAdvice.Pasture.UGBAmount);
                            command.SetParam("@FeedCornSurface", AdviceRule.ConvertAreaToReferenceUnit(advice.FertiAdvice.Pasture.FeedCornSurface));
                            command.SetParam("@AverageYieldCorn", AdviceRule.ConvertObjectiveYieldToReferenceUnit(advice.FertiAdvice.Pasture.AverageYieldCorn));
                            command.SetParam("@OtherFeedsSurface", AdviceRule.ConvertAreaToReferenceUnit(advice.FertiAdvice.Pasture.OtherFeedsSurface));
                            command.SetParam("@AverageYieldOtherFeeds", AdviceRule.ConvertObjectiveYieldToReferenceUnit(advice.FertiAdvice.Pasture.AverageYieldOtherFeeds));
                            command.SetParam("@OtherFeed", AdviceRule.ConvertWeightToReferenceUnit(advice.FertiAdvice.Pasture.OtherFeed));
                            command.SetParam("@GrazingUGBAmount", advice.FertiAdvice.Pasture.GrazingUGBAmount);
                            command.SetParam("@AdviceId", advice.Id);

                            // Zero affected rows means no grassland row with that Id exists in the
                            // domain, so the data is inserted instead on the same connection.
                            if (command.ExecuteNonQuery().CommandResult <= 0)
                            {
                                AddGrasslandData(advice, connect, businessResult);
                            }
                            command.ClearParams();
                        }
                    }

                    if (businessResult.IsSuccess)
                    {
                        session.Complete();
                    }
                }
            }
        }

        /// <summary>
        /// Met à jour des conseils
        /// </summary>
        /// <param name="adviceFilter">Filtre pour les conseils</param>
        /// <param name="advices">Conseils à mettre à jour</param>
        /// <param name="businessResult">La BusinessResult</param>
        public static void UpdateAdvices(AdviceFilter adviceFilter, AdviceCollection advices, BusinessResult businessResult)
        {
            // Updates the grassland data first when the Pasture flag is set, then each non-null
            // advice, all in one transaction that commits only if businessResult has no
            // violations.
            ParameterHelper.CheckNullParameter(advices, nameof(advices));
            ParameterHelper.CheckNullParameter(adviceFilter, nameof(adviceFilter));
            ParameterHelper.CheckNullParameter(adviceFilter.AdviceInfoLevel, "adviceFilter.AdviceInfoLevel");
            SyncSqlQueryService.CheckSyncNullParameter(adviceFilter.FilterInfoLevels.HasFlag(FilterInfoLevels.Sync));

            if (businessResult == null)
            {
                businessResult = new BusinessResult();
            }

            using (TransactionScope transactionScope = TransactionScopeHelper.GetNewTransactionScope(TransactionScopeOption.RequiresNew))
            {
                using (Connect connect = new Connect())
                {
                    connect.Open();

                    if ((adviceFilter.AdviceInfoLevel & AdviceInfoLevel.Pasture) == AdviceInfoLevel.Pasture)
                    {
                        // Grassland errors stop the method before any advice row is touched.
                        // Returning leaves the scope uncompleted, so the grassland changes made so
                        // far are rolled back.
                        UpdateGrassland(advices, connect, businessResult);

                        if (businessResult.HasViolations())
                        {
                            return;
                        }
                    }

                    // Neither FarmId nor HarvestYearId appears in the SET list. Both serve only to
                    // locate the row.
                    string query =
                    @"UPDATE PV.Advice 
                                            SET  
                                                AdviceKindId = @AdviceKindId,
                                                ThirdId = @ThirdId,
                                                AdviceDate = @AdviceDate,
                                                ClosingDate = @ClosingDate,
                                                IsPublished = @IsPublished,
                                                IsClosed = @IsClosed,
                                                IsUpdated = @IsUpdated
                                            WHERE (DomainId = @DomainId) AND 
                                                  (Id = @Id) AND
                                                  (FarmId = @FarmId)";

                    foreach (Advice advice in advices)
                    {
                        if (advice != null)
                        {
                            // Violations from an earlier advice, or from the grassland step, end
                            // the loop before the next update.
                            if (businessResult.HasViolations())
                            {
                                break;
                            }

                            try
                            {
                                string updateQuery = query;

                                // With a campaign, the update also requires HarvestYearId to
                                // match. Without one, only domain, Id and FarmId are matched.
                                if (advice.HarvestYearId.HasValue)
                                {
                                    updateQuery += " AND (HarvestYearId = @HarvestYearId);";
                                }
                                else
                                {
                                    updateQuery += ";";
                                }

                                using (SqlCommand command = connect.CreateSqlCommand(updateQuery))
                                {
                                    command.Parameters.Clear();
                                    command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                                    command.Parameters.Add(SqlQueryService.CreateIntParameter("@AdviceKindId", (int)advice.AdviceKind));
                                    command.Parameters.Add(SqlQueryService.CreateGuidParameter("@ThirdId", advice.ThirdId));
                                    command.Parameters.Add(SqlQueryService.CreateGuidParameter("@Id", advice.Id));
                                    command.Parameters.Add(SqlQueryService.CreateGuidParameter("@FarmId", advice.FarmId));
                                    command.Parameters.Add(SqlQueryService.CreateDateParameter("@AdviceDate", advice.AdviceDate));
                                    command.Parameters.Add(SqlQueryService.CreateNullableDateParameter("@ClosingDate", advice.ClosingDate));
                                    command.Parameters.Add(SqlQueryService.CreateIntParameter("@IsPublished", (int)advice.IsPublished));
                                    command.Parameters.Add(SqlQueryService.CreateIntParameter("@IsClosed", (int)advice.IsClosed));
                                    command.Parameters.Add(SqlQueryService.CreateIntParameter("@IsUpdated", (int)advice.IsUpdated));

                                    if (advice.HarvestYearId.HasValue)
                                    {
                                        command.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@HarvestYearId", advice.HarvestYearId));
                                    }
                                    SyncSqlQueryService.UseContextInQuery(GetSyncConcept(advice.AdviceKind), command);
                                    // An advice that matches no row is passed over silently,
                                    // because the affected-row count is not checked.
                                    command.ExecuteNonQuery();
                                }
                            }
                            catch (SqlException e)
                            {
                                new SqlDataExceptionHandlerAdvice().Analyze(e, advice, businessResult);
                                // The first SQL error is recorded against its advice, and the
                                // remaining advices are abandoned.
                                break;
                            }
                        }
                    }

                    if (!businessResult.HasViolations())
                    {
                        transactionScope.Complete();
                    }
                }
            }
        }

        /// <summary>
        /// Inserts the advice's Pasture data as a new PV.GrasslandData row linked by AdviceId. Only
        /// advice and connect are null-checked, so callers must make sure FertiAdvice and Pasture
        /// are set.
        /// </summary>
        private static void AddGrasslandData(Advice advice, Connect connect, BusinessResult businessResult)
        {
            ParameterHelper.CheckNullParameter(advice, nameof(advice));
            ParameterHelper.CheckNullParameter(connect, nameof(connect));

            // The scope option comes from the connection, and GetConnectLocal supplies the
            // connection used for the insert, which DisposeConnectLocal releases after a
            // successful execution.
            using (TransactionScope transactionScope = TransactionScopeHelper.GetNewTransactionScope(connect.GetTransactionScopeOption()))
            {
                Connect connectLocal = connect.GetConnectLocal();

                string query = @"-- AdviceDalService AddGrasslandData
INSERT INTO PV.GrasslandData (
    Id,
    DomainId,
    AdviceId,
    GrasslandSurface,
    UGBAmount,
    FeedCornSurface,
    AverageYieldCorn,
    OtherFeed,
    GrazingUGBAmount,
    AverageYieldOtherFeeds,
    OtherFeedsSurface
) 
VALUES (
    @Id,
    @DomainId,
    @AdviceId,
    @GrasslandSurface,
    @UGBAmount,
    @FeedCornSurface,
    @AverageYieldCorn,
    @OtherFeed,
    @GrazingUGBAmount,
    @AverageYieldOtherFeeds,
    @OtherFeedsSurface
);";

                try
                {
                    using (SqlCommand command = connectLocal.CreateSqlCommand(query))
                    {
                        command.Parameters.Clear();
                        command.Parameters.Add(SqlQueryService.CreateGuidParameter("@Id", advice.FertiAdvice.Pasture.Id));
                        command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                        command.Parameters.Add(SqlQueryService.CreateGuidParameter("@AdviceId", advice.Id));
                        command.Parameters.Add(SqlQueryService.CreateDecimalParameter("@GrasslandSurface", AdviceRule.ConvertAreaToReferenceUnit(advice.FertiAdvice.Pasture.GrasslandSurface)));
                        command.Parameters.Add(SqlQueryService.CreateDecimalParameter("@UGBAmount", advice.FertiAdvice.Pasture.UGBAmount));
                        command.Parameters.Add(SqlQueryService.CreateDecimalParameter("@FeedCornSurface", AdviceRule.ConvertAreaToReferenceUnit(advice.FertiAdvice.Pasture.FeedCornSurface)));
                        command.Parameters.Add(SqlQueryService.CreateDecimalParameter("@AverageYieldCorn", AdviceRule.ConvertObjectiveYieldToReferenceUnit(advice.FertiAdvice.Pasture.AverageYieldCorn)));
                        command.Parameters.Add(SqlQueryService.CreateDecimalParameter("@OtherFeed", AdviceRule.ConvertWeightToReferenceUnit(advice.FertiAdvice.Pasture.OtherFeed)));
                        command.Parameters.Add(SqlQueryService.CreateDecimalParameter("@GrazingUGBAmount", advice.FertiAdvice.Pasture.GrazingUGBAmount));
                        command.Parameters.Add(SqlQueryService.CreateDecimalParameter("@AverageYieldOtherFeeds", AdviceRule.ConvertObjectiveYieldToReferenceUnit(advice.FertiAdvice.Pasture.AverageYieldOtherFeeds)));
                        command.Parameters.Add(SqlQueryService.CreateDecimalParameter("@OtherFeedsSurface", AdviceRule.ConvertAreaToReferenceUnit(advice.FertiAdvice.Pasture.OtherFeedsSurface)));
                        command.ExecuteNonQuery();
                    }

                    DalHelper.DisposeConnectLocal(connectLocal, connect);
                    // Completes only when businessResult holds no violation at all, including any
                    // recorded earlier by the caller.
                    if (!businessResult.HasViolations())
                    {
                        transactionScope.Complete();
                    }
                }
                catch (SqlException e)
                {
                    // SQL errors become violations on businessResult and do not propagate, and the
                    // scope is left uncompleted.
                    new SqlDataExceptionHandlerAdvice().Analyze(e, advice, businessResult);
                }
            }
        }
        #endregion AddAdvices
        #region DeleteAdvices
        /// <summary>
        /// Supprime une liste de conseils par leurs ids
        /// </summary>
        /// <param name="adviceFilter">filtre pour les conseils</param>
        /// <param name="adviceIds">Id de conseils à supprimer</param>
        /// <param name="harvestYearIds">Ids des campagnes en cours d'utilisation</param>
        /// <param name="connect">La connexion.</param>
        /// <returns>BusinessResult</returns>
        public static BusinessResult DeleteAdvices(FilterBase adviceFilter, List<Guid> adviceIds, List<Guid> harvestYearIds = null, ConnectBase connect = null)
        {
            // Deletes advices chosen by id, by campaign or by both, together with their FertiPlots
            // and grassland data, and detaches them from actions. At least one of the two lists
            // must be given.
            ParameterHelper.CheckNullParameter(adviceFilter, nameof(adviceFilter));
            SyncSqlQueryService.CheckSyncNullParameter(adviceFilter.FilterInfoLevels.HasFlag(FilterInfoLevels.Sync));

            // Throws ArgumentException when both lists are null. A single null list drops that
            // criterion, and when both are given an advice must match both.
            if (adviceIds == null && harvestYearIds == null)
            {
                string[] placeholders = new string[1] { "adviceIds, harvestYearIds" };
                throw new ArgumentException(string.Format(CultureInfo.CurrentCulture, "Parameters : {0} are null.", placeholders));
            }

            BusinessResult result = new BusinessResult();

            // On commence par récupérer les FertiPlot correspondants
            List<Guid> fertiPlotIds = Lanlavik.PV.Core.Fertilizing.FertiDalService.GetFertiPlotIds(adviceIds, harvestYearIds, (Connect)connect, result);
            // FertiPlot ids are gathered before the transaction scope opens, and any failure
            // returns before anything is deleted.
            if (!result.IsSuccess)
            {
                return result;
            }

            using (TransactionScope transactionScope = TransactionScopeHelper.GetNewTransactionScope(connect.GetTransactionScopeOption()))
            {
                // All deletes run on this local connection inside one scope, in this order:
                // FertiPlots, grassland rows, Action references, then the advices themselves.
                Connect connectLocal = DalHelper.GetConnectLocal((Connect)connect);

                if (fertiPlotIds.IsNotNullOrEmpty())
                {
                    // The FertiPlot filter carries over only FilterInfoLevels, so a sync delete of
                    // advices also deletes FertiPlots as a sync delete.
                    Lanlavik.PV.Core.Fertilizing.FertiDalService.DeleteFertiPlots(fertiPlotIds, new Common.Fertilizing.FertiPlotFilter { FilterInfoLevels = adviceFilter.FilterInfoLevels }, connectLocal, result);
                }

                if (!result.IsSuccess)
                {
                    return result;
                }

                string adviceQuery =
                @" 
                                            SELECT Id
                                            FROM PV.Advice 
                                            WHERE PV.Advice.DomainId = @DomainId ";

                // Grassland rows are found through the joined advice when campaigns are given, and
                // directly by AdviceId otherwise. With only adviceIds the text becomes DELETE
                // PV.GrasslandData FROM PV.GrasslandData WHERE PV.GrasslandData.AdviceId IN
                // (SELECT Id FROM @adviceIds);
                string grasslandQuery = @"DELETE PV.GrasslandData FROM PV.GrasslandData ";
                if (harvestYearIds != null)
                {
                    adviceQuery += " AND PV.Advice.HarvestYearId IN (SELECT Id FROM @harvestYearIds)";
                    grasslandQuery += @"INNER JOIN PV.Advice 
                                    ON PV.GrasslandData.AdviceId = PV.Advice.Id 
                                    WHERE (PV.Advice.HarvestYearId IN (SELECT Id FROM @harvestYearIds) 
                                    AND PV.Advice.DomainId = PV.GrasslandData.DomainId)";
                }

                if (adviceIds != null)
                {
                    if (harvestYearIds != null)
                    {
                        // With both lists, the AdviceId test is appended to the WHERE clause built
                        // for the campaign join.
                        grasslandQuery += " AND PV.GrasslandData.AdviceId IN (SELECT Id FROM @adviceIds);";
                    }
                    else
                    {
                        grasslandQuery += " WHERE PV.GrasslandData.AdviceId IN (SELECT Id FROM @adviceIds);";
                    }
                    adviceQuery += " AND PV.Advice.Id IN (SELECT Id FROM @adviceIds)";
                }
                adviceQuery += ";";

                string updateActionQuery =
                @"  UPDATE PV.Action
                                            SET AdviceId = NULL
                                            FROM PV.Action
                                            INNER JOIN @AdviceTable AI ON AI.Id = PV.Action.AdviceId
                                            WHERE PV.Action.DomainId = @DomainId;";

                string deleteAdviceQuery =
                @"  DELETE PV.Advice
                                            FROM PV.Advice
                                            INNER JOIN @AdviceTable AI ON AI.Id = PV.Advice.Id
                                            WHERE PV.Advice.DomainId = @DomainId;";
                using (SqlCommand command = connectLocal.CreateSqlCommand(grasslandQuery))
                {
                    // Each command builds its own table parameters from the same lists.
                    command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());

                    if (adviceIds != null)
                    {
                        command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@adviceIds", adviceIds));
                    }

                    if (harvestYearIds != null)
                    {
                        command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@harvestYearIds", harvestYearIds));
                    }

                    command.ExecuteNonQuery();
                }

                if (!result.IsSuccess)
                {
                    return result;
                }

                // The matching advice ids are read back from the database, so the Action update
                // and the delete act on exactly the rows selected by domain, campaign and id.
                List<Guid> adviceIdsFomDB = new List<Guid>();

                using (SqlCommand command = connectLocal.CreateSqlCommand(adviceQuery))
                {
                    command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());

                    if (adviceIds != null)
                    {
                        command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@adviceIds", adviceIds));
                    }

                    if (harvestYearIds != null)
                    {
                        command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@harvestYearIds", harvestYearIds));
                    }

                    using (SqlDataReader reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            adviceIdsFomDB.Add(reader.GetGuid(0));
                        }
                    }
                }

                // Actions are detached by setting AdviceId to NULL before the advices are deleted,
                // so the actions themselves survive.
                using (SqlCommand command = connectLocal.CreateSqlCommand(updateActionQuery))
                {
                    command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                    command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@AdviceTable", adviceIdsFomDB));
                    command.ExecuteNonQuery();
                }

                using (SqlCommand command = connectLocal.CreateSqlCommand(deleteAdviceQuery))
                {
                    command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                    command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@AdviceTable", adviceIdsFomDB));
                    // The delete uses the FertiPlot kind's sync concept, or the current sync
                    // context's concept when there is one.
                    SyncSqlQueryService.UseContextInQuery(GetSyncConcept(AdviceKind.FertiPlot), command);
                    command.ExecuteNonQuery();
                }
                // Any violation, including one from the FertiPlot deletion, leaves the scope
                // uncompleted so that every delete rolls back.
                if (!result.HasViolations())
                {
                    transactionScope.Complete();
                }
            }
            return result;
        }
        #endregion DeleteAdvices

        #region MarkAdvicesToUpdate
        /// <summary>
        /// Marque les conseils à mettre à jour
        /// </summary>
        /// <returns>BusinessResult</returns>
        public static BusinessResult MarkAdvicesToUpdate()
        {
            // Resets IsUpdated to 0 on every advice that is not closed, while closed advices keep
            // their flag. The query has no DomainId condition, so it covers all open advices in
            // the table.
            BusinessResult result = new BusinessResult();
            using (DataAccessSession<SqlDataExceptionHandlerAdvice> session = new DataAccessSession<SqlDataExceptionHandlerAdvice>(result))
            {
                string updateQuery =
                @"  UPDATE PV.Advice
                            SET IsUpdated = 0
                            WHERE PV.Advice.IsClosed = 0;";

                using (DataAccessCommand command = session.CreateSqlCommand(updateQuery))
                {
                    command.ExecuteNonQuery();

                    if (result.IsSuccess)
                    {
                        session.Complete();
                    }
                }
                return result;
            }
        }
        #endregion MarkAdvicesToUpdate

        #region Farm Benefits
        /// <summary>
        /// Returns one Benefit per requested farm and per row of PV_System.BenefitKind, keyed by
        /// farm id and benefit kind id. Kinds with no record for the campaign map to an empty
        /// Benefit.
        /// </summary>
        internal static Dictionary<KeyValuePair<Guid, int>, PV.Common.Third.Farm.Benefit> LoadFarmBenefits(HashSet<Guid> farmIds, Guid harvestYearId, ConnectBase connect, BusinessResult br)
        {
            Dictionary<KeyValuePair<Guid, int>, PV.Common.Third.Farm.Benefit> farmBenefits = new();

            using (DataAccessSession<SqlDataExceptionHandlerAdvice> session = new(connect, br))
            {
                // The CROSS JOIN pairs every farm with every benefit kind, and the LEFT JOIN adds
                // that campaign's record when one exists. Trimming turns a missing first name and
                // a missing name into an empty string instead of a single space.
                string query = @"
SELECT
F.FarmId as FarmId,
BK.Id AS BenefitKindId,
LTRIM(RTRIM(CONCAT(ISNULL(StartC.FirstName, ''), ' ', ISNULL(StartC.Name, '')))) AS StartCompanyLaborName,
FHYBK.StartDate,
LTRIM(RTRIM(CONCAT(ISNULL(EndC.FirstName, ''), ' ', ISNULL(EndC.Name, '')))) AS EndCompanyLaborName,
FHYBK.EndDate,
ISNULL(FHYBK.Duration, 0) AS Duration,
FHYBK.Comment
FROM PV.Farm F
CROSS JOIN PV_System.BenefitKind BK
LEFT OUTER JOIN PV.Farm_HarvestYear_BenefitKind FHYBK ON (FHYBK.DomainId = F.DomainId AND FHYBK.FarmId = F.FarmId AND FHYBK.BenefitKindId = BK.Id AND FHYBK.HarvestYearId = @HarvestYearId)
LEFT OUTER JOIN PV.Third StartC ON (StartC.Id = FHYBK.StartCompanyLaborId AND StartC.DomainId = FHYBK.DomainId)
LEFT OUTER JOIN PV.Third EndC ON (EndC.Id = FHYBK.EndCompanyLaborId AND EndC.DomainId = FHYBK.DomainId)
WHERE F.DomainId = @DomainId 
AND F.FarmId IN (SELECT Id FROM @FarmIds)
ORDER BY FarmId, BenefitKindId
";
                using (var cmd = session.CreateSqlCommand(query))
                {
                    // @DomainId is created as an int parameter from the current domain id.
                    cmd.Parameters.Add(SqlQueryService.CreateIntParameter("@DomainId", SqlQueryService.GetCurrentDomainId()));
                    cmd.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@FarmIds", farmIds));
                    cmd.Parameters.Add(SqlQueryService.CreateGuidParameter("@HarvestYearId", harvestYearId));

                    using (DataAccessReaderResult rdr = cmd.ExecuteReader())
                    {
                        while (rdr.Read())
                        {
                            Guid farmId = rdr.GetGuidValue("FarmId");
                            int benefitKindId = rdr.GetValue<int>("BenefitKindId");
                            DateTime? startDate = rdr.GetNullableValue<DateTime>("StartDate");
                            DateTime? endDate = rdr.GetNullableValue<DateTime>("EndDate");

                            KeyValuePair<Guid, int> farmBenefitKindId = new KeyValuePair<Guid, int>(farmId, benefitKindId);

                            // Without a StartDate the Benefit stays empty. With one, IsFinished is
                            // true exactly when an EndDate exists, and Duration is the stored
                            // value, or 0 when it is NULL.
                            PV.Common.Third.Farm.Benefit? benefit = new PV.Common.Third.Farm.Benefit();
                            if (startDate.HasValue)
                            {
                                benefit.HarvestYearId = harvestYearId;
                                benefit.FarmId = farmId;
                                benefit.BenefitKindId = benefitKindId;
                                benefit.StartDate = startDate;
                                benefit.StartCompanyLaborName = rdr.GetStringValue("StartCompanyLaborName");
                                benefit.EndDate = endDate;
                                benefit.EndCompanyLaborName = rdr.GetStringValue("EndCompanyLaborName");
                                benefit.IsFinished = endDate.HasValue;
                                benefit.Duration = rdr.GetValue<int>("Duration");
                                benefit.Comment = rdr.GetStringValue("Comment");
                            }
                            // Dictionary.Add throws ArgumentException if the same farm and kind
                            // pair comes back twice.
                            farmBenefits.Add(farmBenefitKindId, benefit);
                        }
                    }
                }

                if (br.IsSuccess)
                {
                    session.Complete();
                }
            }

            return farmBenefits;
        }

        /// <summary>
        /// Copies up to eleven benefits onto each advice by looking up its farm with the
        /// CommonEntityTypePV value of each slot. A lookup hits only when a BenefitKind id equals
        /// that value, and slots without a matching key keep their current value. Advices that
        /// share a farm receive the same Benefit instances.
        /// </summary>
        private static void DispatchFarmBenefits(AdviceCollection advices, Dictionary<KeyValuePair<Guid, int>, PV.Common.Third.Farm.Benefit> farmBenefits)
        {
            PV.Common.Third.Farm.Benefit benefit;
            foreach (var advice in advices)
            {
                if (farmBenefits.TryGetValue(new KeyValuePair<Guid, int>(advice.FarmId, (int)PV.Common.CommonEntityTypePV.Parcel), out benefit))
                {
                    advice.ParcelsBenefit = benefit;
                }
                if (farmBenefits.TryGetValue(new KeyValuePair<Guid, int>(advice.FarmId, (int)PV.Common.CommonEntityTypePV.ManuPlan), out benefit))
                {
                    advice.ManurePlanBenefit = benefit;
                }
                if (farmBenefits.TryGetValue(new KeyValuePair<Guid, int>(advice.FarmId, (int)PV.Common.CommonEntityTypePV.Fertiliser), out benefit))
                {
                    advice.FertilizerDiaryBenefit = benefit;
                }
                if (farmBenefits.TryGetValue(new KeyValuePair<Guid, int>(advice.FarmId, (int)PV.Common.CommonEntityTypePV.Phyto), out benefit))
                {
                    advice.PhytoDiaryBenefit = benefit;
                }
                if (farmBenefits.TryGetValue(new KeyValuePair<Guid, int>(advice.FarmId, (int)PV.Common.CommonEntityTypePV.TraceabiliteMemo), out benefit))
                {
                    advice.TraceabilityBenefit = benefit;
                }
                if (farmBenefits.TryGetValue(new KeyValuePair<Guid, int>(advice.FarmId, (int)PV.Common.CommonEntityTypePV.PAC), out benefit))
                {
                    advice.PACDeclarationBenefit = benefit;
                }
                if (farmBenefits.TryGetValue(new KeyValuePair<Guid, int>(advice.FarmId, (int)PV.Common.CommonEntityTypePV.MO), out benefit))
                {
                    advice.SpreadingPlanMOBenefit = benefit;
                }
                if (farmBenefits.TryGetValue(new KeyValuePair<Guid, int>(advice.FarmId, (int)PV.Common.CommonEntityTypePV.ZNT), out benefit))
                {
                    advice.SpreadingPlanZNTBenefit = benefit;
                }
                if (farmBenefits.TryGetValue(new KeyValuePair<Guid, int>(advice.FarmId, (int)PV.Common.CommonEntityTypePV.EquilibreEconomiqueIndividuel), out benefit))
                {
                    advice.EconomicMonitoringBenefit = benefit;
                }
                if (farmBenefits.TryGetValue(new KeyValuePair<Guid, int>(advice.FarmId, (int)PV.Common.CommonEntityTypePV.OAD), out benefit))
                {
                    advice.OADFertiBenefit = benefit;
                }
                if (farmBenefits.TryGetValue(new KeyValuePair<Guid, int>(advice.FarmId, (int)PV.Common.CommonEntityTypePV.DDF), out benefit))
                {
                    advice.FluxDeclarationBenefit = benefit;
                }
            }
        }
        #endregion Farm Benefits
    }
}
