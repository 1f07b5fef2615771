/*
 * Reads and writes rows of PV.Farm_HarvestYear_BenefitKind, each keyed by domain, farm, harvest
 * year and benefit kind. LoadFarmBenefits groups one farm's rows by harvest year, LoadSync returns
 * flat rows for synchronization, and GetExistingIds and GetUnexistingFarmBenefitKeys return keys
 * only. Writes first fill the #FHB temporary table through GetTempTable and then run MergeQuery
 * against it, so the table must exist before the merge runs. Deletes work by full key, by farm or
 * by harvest year. Each public or internal method runs its statements inside a DataAccessSession
 * and completes it only when its BusinessResult reports no error.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lanlavik.Data;
using Lanlavik.Data.SqlClient;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Sync;
using Lanlavik.PV.Common.Third.Farm;
using Lanlavik.PV.Common.Threshold;
using Lanlavik.ServiceModel;
using Lanlavik.Progiciel.ServiceModel;
using Microsoft.Data.SqlClient;

namespace Lanlavik.PV.Core.Third.Farm
{
    /// <summary>
    /// Portion du calque de service d'accès aux données dédiée à l'entité FarmBenefit
    /// </summary>
    public static class FarmBenefitDalService
    {
        #region Load

        /// <summary>
        /// Returns one FarmBenefit per harvest year of the current domain, each holding the given
        /// farm's benefits for that year. A year with no benefits still appears, with an empty
        /// Benefits collection, because the query starts from PV.HarvestYear and left-joins the
        /// benefit rows.
        /// </summary>
        internal static BusinessResult<List<FarmBenefit>> LoadFarmBenefits(FarmBenefitFilter filter, ConnectBase connect, BusinessResult br)
        {
            // CUST-3464 
            BusinessResult<List<FarmBenefit>> ret = new BusinessResult<List<FarmBenefit>>() { Value = new List<FarmBenefit>() };

            // CUST-13819 la session est nécessaire pour que les Using ConnectBase soit effectivement fonctionnels
            using (DataAccessSession<SqlDataExceptionHandlerFarm> session = new DataAccessSession<SqlDataExceptionHandlerFarm>(connect, br))
            {
                // The IW.ResourceString join supplies no selected column; it only lets the final
                // ORDER BY sort benefits of the same start date by their localized name for the
                // current country and language.
                const string LoadQuery = @"SELECT
    PV.HarvestYear.Id AS HarvestYearId,
    PV.Farm_HarvestYear_BenefitKind.FarmId as FarmId,
    PV.Farm_HarvestYear_BenefitKind.BenefitKindId AS BenefitKindId,
    PV.Farm_HarvestYear_BenefitKind.StartCompanyLaborId,
    PV.Farm_HarvestYear_BenefitKind.StartDate,
    PV.Farm_HarvestYear_BenefitKind.EndCompanyLaborId,
    PV.Farm_HarvestYear_BenefitKind.EndDate,
    ISNULL(PV.Farm_HarvestYear_BenefitKind.Duration, 0) AS Duration,
    PV.Farm_HarvestYear_BenefitKind.Comment FROM PV.HarvestYear
LEFT OUTER JOIN PV.Farm_HarvestYear_BenefitKind ON (PV.Farm_HarvestYear_BenefitKind.HarvestYearId = PV.HarvestYear.Id 
                                                    AND PV.Farm_HarvestYear_BenefitKind.DomainId = PV.HarvestYear.DomainId 
                                                    AND PV.Farm_HarvestYear_BenefitKind.FarmId = @FarmId) 
LEFT OUTER JOIN PV_System.BenefitKind ON (PV_System.BenefitKind.Id = PV.Farm_HarvestYear_BenefitKind.BenefitKindId)
LEFT OUTER JOIN IW.ResourceString ON (IW.ResourceString.ResourceId = PV_System.BenefitKind.NameResourceId
                                        AND IW.ResourceString.CountryId = @CountryCode
                                        AND IW.ResourceString.LanguageId = @TwoLetterISOLanguageName) 
WHERE PV.HarvestYear.DomainId = @DomainId 
ORDER BY PV.HarvestYear.YearId, PV.Farm_HarvestYear_BenefitKind.StartDate, IW.ResourceString.Text;";

                using (DataAccessCommand cmd = session.CreateSqlCommand(LoadQuery))
                {
                    cmd.Parameters.Clear();
                    cmd.Parameters.Add(SqlQueryService.CreateIntParameter("@DomainId", SqlQueryService.GetCurrentDomainId()));
                    // Only the first id of the filter is used; an empty Ids collection passes the
                    // default Guid, which then goes into the join condition.
                    cmd.Parameters.Add(SqlQueryService.CreateGuidParameter("@FarmId", filter.Ids.FirstOrDefault()));
                    cmd.Parameters.Add(SqlQueryService.CreateStringParameter("@CountryCode", ServiceContext.Current.Country, false));
                    cmd.Parameters.Add(SqlQueryService.CreateStringParameter("@TwoLetterISOLanguageName", ServiceContext.Current.Language.TwoLetterISOLanguageName, false));

                    using (DataAccessReaderResult reader = cmd.ExecuteReader())
                    {
                        // Grouping only merges consecutive rows, so it relies on the ORDER BY
                        // placing all rows of a harvest year together. For example, rows (Y1, kind
                        // 3), (Y1, kind 5), (Y2, no kind) give two FarmBenefit objects: Y1 with
                        // two benefits and Y2 with none.
                        Guid currentHarvestYearId = Guid.Empty;
                        FarmBenefit currentFarmBenefit = null;
                        while (reader.Read())
                        {
                            Guid harvestYearId = reader.GetGuidValue("HarvestYearId");

                            // A change of harvest year closes the object being built and starts a
                            // new one; on the first row currentFarmBenefit is still null, so
                            // nothing is added yet.
                            if (!GuidHelper.IsEqual(harvestYearId, currentHarvestYearId))
                            {
                                if (currentFarmBenefit != null)
                                {
                                    ret.Value.Add(currentFarmBenefit);
                                }
                                currentFarmBenefit = new FarmBenefit
                                {
                                    HarvestYearId = harvestYearId,
                                    Benefits = new BenefitCollection()
                                };
                                currentHarvestYearId = harvestYearId;
                            }

                            // A null kind means the left join found no benefit for this year; the
                            // year's FarmBenefit is kept, but no Benefit is added to it.
                            int? benefitKindId = reader.GetNullableValue<Int32>("BenefitKindId");

                            if (benefitKindId != null)
                            {
                                Benefit benefit = new Benefit
                                {
                                    HarvestYearId = harvestYearId,
                                    FarmId = reader.GetGuidValue("FarmId"),
                                    BenefitKindId = benefitKindId.Value,
                                    StartCompanyLaborId = reader.GetNullableValue<Guid>("StartCompanyLaborId"),
                                    StartDate = reader.GetValue<DateTime>("StartDate"),
                                    EndCompanyLaborId = reader.GetNullableValue<Guid>("EndCompanyLaborId"),
                                    EndDate = reader.GetNullableValue<DateTime>("EndDate"),
                                    Duration = reader.GetValue<int>("Duration"),
                                    Comment = reader.GetStringValue("Comment")
                                };

                                // A benefit counts as finished exactly when it has an end date.
                                benefit.IsFinished = benefit.EndDate.HasValue;
                                currentFarmBenefit?.Benefits.Add(benefit);
                            }
                        }

                        // The last group is never closed inside the loop, so it is added here once
                        // reading ends.
                        if (currentFarmBenefit != null)
                        {
                            ret.Value.Add(currentFarmBenefit);
                        }
                    }
                }

                if (br.IsSuccess)
                    //On complete la session uniquement si il n'y a pas eu d'erreurs
                    session.Complete();
            }

            return ret;
        }

        /// <summary>
        /// Returns flat Benefit rows for synchronization. SqlQueryService.CompleteQuery finishes
        /// the query text and its parameters from the filter and the threshold value, using the
        /// alias FHB and the Id column.
        /// </summary>
        internal static BusinessResult<List<Benefit>> LoadSync(FarmBenefitFilter filter, ConnectBase connect, BusinessResult br)
        {
            // CUST-3464 
            BusinessResult<List<Benefit>> ret = new BusinessResult<List<Benefit>>() { Value = new List<Benefit>() };

            // For a delete action only the key fields (farm, harvest year, kind) are filled on
            // each Benefit; the other columns are not read.
            SyncAction action = SyncSqlQueryService.GetSyncAction();
            int thresholdValue = 0;
            // The threshold is read only at the Threshold info level and stays 0 otherwise. It is
            // read into its own BusinessResult, whose messages are then merged into br.
            if (filter.FilterInfoLevels == FilterInfoLevels.Threshold)
            {
                var br2 = new BusinessResult();
                thresholdValue = ThresholdService.GetThresholdValue(ThresholdConcept.SyncOrder, connect, br2);
                br.Merge(br2);
            }

            // CUST-13819 la session est nécessaire pour que les Using ConnectBase soit effectivement fonctionnels
            using (DataAccessSession<SqlDataExceptionHandlerFarm> session = new DataAccessSession<SqlDataExceptionHandlerFarm>(connect, br))
            {
                const string LoadQuery = @"@SELECT 
FHB.HarvestYearId as HarvestYearId,
FHB.FarmId as FarmId,
FHB.BenefitKindId as BenefitKindId,
FHB.StartCompanyLaborId as StartCompanyLaborId,
FHB.StartDate as StartDate,
FHB.EndCompanyLaborId as EndCompanyLaborId,
FHB.EndDate as EndDate,
ISNULL(FHB.Duration, 0) as Duration,
FHB.Comment as Comment
@FROM PV.Farm_HarvestYear_BenefitKind as FHB;";

                using (DataAccessCommand cmd = session.CreateSqlCommand(LoadQuery))
                {
                    SqlQueryService.CompleteQuery(cmd, "PV.Farm_HarvestYear_BenefitKind", "FHB", "Id", thresholdValue, filter);

                    using (DataAccessReaderResult reader = cmd.ExecuteReader())
                    {
                        // Updated on every row read, including rows skipped for a null kind, so
                        // after the loop it holds the sync order of the last row returned.
                        int lastEntityId = 0;
                        while (reader.Read())
                        {
                            int? benefitKindId = reader.GetNullableValue<Int32>("BenefitKindId");

                            if (benefitKindId != null)
                            {
                                Benefit benefit = new Benefit
                                {
                                    FarmId = reader.GetGuidValue("FarmId"),
                                    BenefitKindId = benefitKindId.Value,
                                    HarvestYearId = reader.GetGuidValue("HarvestYearId"),
                                };

                                if (action != SyncAction.Delete)
                                {
                                    benefit.StartCompanyLaborId = reader.GetNullableValue<Guid>("StartCompanyLaborId");
                                    benefit.StartDate = reader.GetValue<DateTime>("StartDate");
                                    benefit.EndCompanyLaborId = reader.GetNullableValue<Guid>("EndCompanyLaborId");
                                    benefit.EndDate = reader.GetNullableValue<DateTime>("EndDate");
                                    benefit.IsFinished = benefit.EndDate.HasValue;
                                    benefit.Duration = reader.GetValue<int>("Duration");
                                    benefit.Comment = reader.GetStringValue("Comment");
                                }

                                ret.Value.Add(benefit);
                            }

                            lastEntityId = SqlQueryService.GetLastSyncOrder(reader);
                        }

                        // Every returned item maps to the same lastEntityId through the lambda, so
                        // the saved position is that of the last row read.
                        if (filter.FilterInfoLevels == FilterInfoLevels.Threshold)
                            SyncSqlQueryService.SaveLastEntityId(ret.Value, item => lastEntityId, thresholdValue);
                    }
                }

                if (br.IsSuccess)
                    //On complete la session uniquement si il n'y a pas eu d'erreurs
                    session.Complete();
            }

            return ret;
        }

        #endregion Load

        #region Save

        /// <summary>
        /// Inserts or updates the given benefits in the current domain. Rows already in the table
        /// but absent from the list are left untouched. The first SqlException is analyzed into the
        /// result and stops the loop.
        /// </summary>
        public static BusinessResult AddOrUpdateSyncBenefits(List<Benefit> benefits, ConnectBase connect)
        {
            ParameterHelper.CheckNullParameter(benefits, "benefits");

            BusinessResult ret = new BusinessResult();

            // CUST-13819 la session est nécessaire pour que les Using ConnectBase soit effectivement fonctionnels

            using (DataAccessSession<SqlDataExceptionHandler<FarmBenefit>> session = new DataAccessSession<SqlDataExceptionHandler<FarmBenefit>>(connect, ret))
            {
                // The temporary table holds every benefit before the first MERGE runs, and
                // disposing it ends the block, so the merge has to run inside this using.
                using (GetTempTable(session, benefits))
                {
                    using (DataAccessCommand cmd = session.CreateSqlCommand(MergeQuery))
                    {
                        // The context query is added once before the loop, while the context
                        // parameter is added again for each benefit because the parameters are
                        // cleared on every pass.
                        SyncSqlQueryService.AddContextQuery(cmd);
                        foreach (Benefit benefit in benefits)
                        {
                            try
                            {
                                cmd.Parameters.Clear();
                                cmd.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());

                                cmd.SetParam("@FarmId", benefit.FarmId);
                                cmd.SetParam("@HarvestYearId", benefit.HarvestYearId);
                                cmd.SetParam("@BenefitKindId", benefit.BenefitKindId);
                                cmd.SetParam("@StartCompanyLaborId", benefit.StartCompanyLaborId);
                                cmd.SetParam("@StartDate", benefit.StartDate);
                                cmd.SetParam("@EndCompanyLaborId", benefit.EndCompanyLaborId);
                                cmd.SetParam("@EndDate", benefit.EndDate);
                                cmd.SetParam("@Duration", benefit.Duration);
                                cmd.SetParam("@Comment", benefit.Comment);

                                SyncSqlQueryService.AddContextParameter(SyncConcept.PVLight, cmd);

                                // The MERGE takes its rows from #FHB; the parameters set above do
                                // not appear in its text.
                                cmd.ExecuteNonQuery();
                            }
                            catch (SqlException ex)
                            {
                                new SqlDataExceptionHandler<FarmBenefit>().Analyze(ex, ret);
                                break;
                            }
                        }

                        //On complete la session uniquement si il n'y a pas eu d'erreurs
                        if (!ret.HasViolations())
                            session.Complete();
                    }
                }

                // Returned from inside the session block, so the session is disposed after this
                // line; Complete has been called only if no violation was recorded.
                return ret;
            }
        }

        /// <summary>
        /// Upserts #FHB into the target table on the four-part key of domain, farm, harvest year
        /// and kind, under HOLDLOCK. Missing keys are inserted. A matched row is updated only when
        /// the EXCEPT finds a difference, which treats two NULLs as equal: a NULL comment compared
        /// with NULL causes no update, while a value changed to NULL does. Target rows absent from
        /// #FHB are not touched.
        /// </summary>
        private static string MergeQuery
        {
            get
            {
                return @"
MERGE INTO PV.Farm_HarvestYear_BenefitKind WITH (HOLDLOCK) FHB
USING #FHB AS SOURCE
ON (SOURCE.DomainId = FHB.DomainId AND SOURCE.FarmId = FHB.FarmId AND SOURCE.HarvestYearId = FHB.HarvestYearId AND SOURCE.BenefitKindId = FHB.BenefitKindId)
WHEN NOT MATCHED BY TARGET THEN
    INSERT (FarmId, HarvestYearId, BenefitKindId, DomainId, StartCompanyLaborId, EndCompanyLaborId, StartDate, EndDate, Duration, Comment)
    VALUES (SOURCE.FarmId, SOURCE.HarvestYearId, SOURCE.BenefitKindId, SOURCE.DomainId, SOURCE.StartCompanyLaborId, SOURCE.EndCompanyLaborId, SOURCE.StartDate, SOURCE.EndDate, SOURCE.Duration, SOURCE.Comment)
WHEN MATCHED AND EXISTS (
    -- On ne met à jour que si au moins une valeur à changer
    SELECT FHB.StartCompanyLaborId, FHB.EndCompanyLaborId, FHB.StartDate, FHB.EndDate, FHB.Duration, FHB.Comment
    EXCEPT 
    SELECT SOURCE.StartCompanyLaborId, SOURCE.EndCompanyLaborId, SOURCE.StartDate, SOURCE.EndDate, SOURCE.Duration, SOURCE.Comment
) THEN
    UPDATE SET StartCompanyLaborId = SOURCE.StartCompanyLaborId, EndCompanyLaborId = SOURCE.EndCompanyLaborId, StartDate = SOURCE.StartDate, EndDate = SOURCE.EndDate,
               Duration = SOURCE.Duration, Comment = SOURCE.Comment
;";
            }
        }

        /// <summary>
        /// Creates #FHB on the session's connection and inserts one row per benefit, stamped with
        /// the current domain id. The caller owns the returned TempTable and must dispose it after
        /// running the merge. StartDate and EndDate are stored as datetime2(2), so any precision
        /// finer than hundredths of a second is dropped.
        /// </summary>
        private static TempTable GetTempTable(DataAccessSession<SqlDataExceptionHandler<FarmBenefit>> session, List<Benefit> benefits)
        {
            var ret = new TempTable
            (
                session.Connection,
                "#FHB",
                @"
FarmId uniqueidentifier,
HarvestYearId uniqueidentifier,
BenefitKindId int,
DomainId int,
StartCompanyLaborId uniqueidentifier,
EndCompanyLaborId uniqueidentifier,
StartDate datetime2(2),
EndDate datetime2(2),
Duration int,
Comment nvarchar(2000)
"
            );

            const string queryRow = @"
INSERT INTO #FHB
(FarmId, HarvestYearId, BenefitKindId, DomainId, StartCompanyLaborId, EndCompanyLaborId, StartDate, EndDate, Duration, Comment)
VALUES (@FarmId, @HarvestYearId, @BenefitKindId, @DomainId, @StartCompanyLaborId, @EndCompanyLaborId, @StartDate, @EndDate, @Duration, @Comment);
";

            using (DataAccessCommand cmd = session.CreateSqlCommand(queryRow))
            {
                foreach (Benefit benefit in benefits)
                {
                    // The same command is reused for each row, so its parameters are cleared
                    // before they are set again.
                    cmd.Parameters.Clear();
                    cmd.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());

                    cmd.SetParam("@FarmId", benefit.FarmId);
                    cmd.SetParam("@HarvestYearId", benefit.HarvestYearId);
                    cmd.SetParam("@BenefitKindId", benefit.BenefitKindId);
                    cmd.SetParam("@StartCompanyLaborId", benefit.StartCompanyLaborId);
                    cmd.SetParam("@StartDate", benefit.StartDate);
                    cmd.SetParam("@EndCompanyLaborId", benefit.EndCompanyLaborId);
                    cmd.SetParam("@EndDate", benefit.EndDate);
                    cmd.SetParam("@Duration", benefit.Duration);
                    cmd.SetParam("@Comment", benefit.Comment);

                    cmd.ExecuteNonQuery();
                }
            }

            return ret;
        }

        #endregion Save

        #region Delete

        /// <summary>
        /// Deletes each key separately within the current domain. A key with no matching row
        /// deletes nothing and raises no error. A null list fails the parameter check instead of
        /// doing nothing.
        /// </summary>
        public static BusinessResult DeleteFarmBenefits(List<FarmBenefitKey> deletedEntityIds, ConnectBase connect)
        {
            // CUST-13819 convention en vigueur dans le client léger : l'utilisateur ne doit pas être en mesure d'appeler cette méthode en passant une liste null
            // si le code client est erroné (ex LUCAS-3310 ou un controller appelé avec une liste null) on appellera l'utilisateur final pour le prévenir de l'impossibilité de supprimer l'objet
            // plutôt que de ne rien faire silencieusement
            ParameterHelper.CheckNullParameter(deletedEntityIds, "deletedEntityIds");

            // CUST-4477 pas la peine de passer par là si on n'a rien à supprimer
            BusinessResult ret = new BusinessResult();
            // An empty list returns a successful result without opening a session.
            if (deletedEntityIds.Count == 0)
                return ret;

            const string DeleteQuery = @"
DELETE FROM PV.Farm_HarvestYear_BenefitKind
WHERE DomainId = @DomainId
AND FarmId = @FarmId
AND HarvestYearId = @HarvestYearId
AND BenefitKindId = @BenefitKindId
";
            // CUST-3464 Création de la session pour pouvoir accéder à l'extension Using de connect
            // CUST-13819 la session est nécessaire pour que les Using ConnectBase soit effectivement fonctionnels

            using (DataAccessSession<SqlDataExceptionHandler<FarmBenefit>> session = new DataAccessSession<SqlDataExceptionHandler<FarmBenefit>>(connect, ret))
            {
                using (DataAccessCommand cmd = session.CreateSqlCommand(DeleteQuery))
                {
                    //Transfert de la collection identifiants vers les paramètres du filtre
                    foreach (FarmBenefitKey item in deletedEntityIds)
                    {
                        // The command is reused, so the previous key's parameters are cleared
                        // before the next ones are set.
                        cmd.ClearParams();
                        cmd.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());
                        cmd.SetParam("@FarmId", item.FarmId);
                        cmd.SetParam("@HarvestYearId", item.HarvestYearId);
                        cmd.SetParam("@BenefitKindId", item.BenefitKindId);

                        cmd.ExecuteNonQuery();
                    }
                }

                if (ret.IsSuccess)
                    session.Complete();

                return ret;
            }
        }

        /// <summary>
        /// Deletes, in one statement, every benefit of the listed farms in the current domain,
        /// passing the ids as a table-valued parameter; duplicate ids have no extra effect. The
        /// connection defaults to null, and that value is handed to the session as is.
        /// </summary>
        internal static BusinessResult DeleteFarmBenefitsFromFarm(List<Guid> farmIds, ConnectBase connect = null)
        {
            ParameterHelper.CheckNullParameter(farmIds, "farmIds");

            BusinessResult ret = new BusinessResult();
            // Nothing to delete: returns success before opening a session.
            if (farmIds.Count == 0)
                return ret;

            const string DeleteQuery = @"
DELETE FROM PV.Farm_HarvestYear_BenefitKind
WHERE DomainId = @DomainId
AND FarmId IN (SELECT Id FROM @FarmIds)
";

            using (DataAccessSession<SqlDataExceptionHandler<FarmBenefit>> session = new DataAccessSession<SqlDataExceptionHandler<FarmBenefit>>(connect, ret))
            {
                using (DataAccessCommand cmd = session.CreateSqlCommand(DeleteQuery))
                {
                    cmd.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());
                    cmd.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@FarmIds", farmIds));

                    cmd.ExecuteNonQuery();
                }

                if (ret.IsSuccess)
                    session.Complete();

                return ret;
            }
        }

        /// <summary>
        /// Same as DeleteFarmBenefitsFromFarm, but selects the rows by harvest year across all
        /// farms of the current domain.
        /// </summary>
        internal static BusinessResult DeleteFarmBenefitsFromHarvestYear(List<Guid> harvestYearIds, ConnectBase connect)
        {
            ParameterHelper.CheckNullParameter(harvestYearIds, "harvestYearIds");

            BusinessResult ret = new BusinessResult();
            if (harvestYearIds.Count == 0)
                return ret;

            const string DeleteQuery = @"
DELETE FROM PV.Farm_HarvestYear_BenefitKind
WHERE DomainId = @DomainId
AND HarvestYearId IN (SELECT Id FROM @HarvestYearIds)
";

            using (DataAccessSession<SqlDataExceptionHandler<FarmBenefit>> session = new DataAccessSession<SqlDataExceptionHandler<FarmBenefit>>(connect, ret))
            {
                using (DataAccessCommand cmd = session.CreateSqlCommand(DeleteQuery))
                {
                    cmd.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());
                    cmd.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@HarvestYearIds", harvestYearIds));

                    cmd.ExecuteNonQuery();
                }

                if (ret.IsSuccess)
                    session.Complete();

                return ret;
            }
        }

        #endregion Delete

        // Cette méthode est utilisée côté DOI lors de l'envoi des avantages
        internal static BusinessResult SaveFarmBenefits(FarmCollection farms, ConnectBase connect)
        {
            // A single result is shared across every farm and year. Once it records a violation,
            // no later session is completed either.
            var ret = new BusinessResult();

            // Removes the farm's benefits for one year whose kind is not in the received list. An
            // empty list makes NOT IN true for every row, so all kinds of that farm and year are
            // deleted.
            const string DeleteQuery = @"
DELETE FROM PV.Farm_HarvestYear_BenefitKind
WHERE
    DomainId = @DomainId
    AND FarmId = @FarmId
    AND HarvestYearId = @HarvestYearId
    AND BenefitKindId NOT IN (SELECT Id FROM @BenefitKindIds)
;";

            // Each FarmBenefit (one farm, one harvest year) gets its own session. For example, if
            // F/Y holds kinds {1, 2, 3} and {2, 4} is received, the merge inserts 4 and updates 2
            // if it changed, and the delete removes 1 and 3.
            foreach (var farm in farms)
            {
                // A farm with a null or empty FarmBenefits collection is skipped entirely, so none
                // of its stored rows are deleted.
                if (!farm.FarmBenefits.IsNullOrEmpty())
                {
                    foreach (FarmBenefit currentFarmBenefits in farm.FarmBenefits)
                    {
                        // When Benefits is empty, no merge runs, but the delete below still runs
                        // with an empty list of kinds.
                        bool hasFarmBenefits = !currentFarmBenefits.Benefits.IsNullOrEmpty();
                        IEnumerable<int> farmBenefit = currentFarmBenefits.Benefits.Select(b => b.BenefitKindId);

                        using (DataAccessSession<SqlDataExceptionHandler<FarmBenefit>> session = new DataAccessSession<SqlDataExceptionHandler<FarmBenefit>>(connect, ret))
                        {
                            //Insertion ou mise à jour des avantages
                            if (hasFarmBenefits)
                            {
                                // #FHB is filled from this year's benefits, using each Benefit's
                                // own FarmId and HarvestYearId, and is dropped when the block
                                // ends.
                                using (GetTempTable(session, currentFarmBenefits.Benefits))
                                {
                                    foreach (var benef in currentFarmBenefits.Benefits)
                                    {
                                        try
                                        {
                                            using (DataAccessCommand cmd = session.CreateSqlCommand(MergeQuery))
                                            {
                                                cmd.Parameters.Clear();
                                                cmd.Parameters.Add(SqlQueryService.CreateGuidParameter("@FarmId", farm.Id));
                                                cmd.Parameters.Add(SqlQueryService.CreateGuidParameter("@HarvestYearId", benef.HarvestYearId));
                                                cmd.Parameters.Add(SqlQueryService.CreateIntParameter("@BenefitKindId", benef.BenefitKindId));

                                                cmd.ExecuteNonQuery();
                                            }
                                        }
                                        catch (SqlException ex)
                                        {
                                            new SqlDataExceptionHandler<FarmBenefit>().Analyze(ex, ret);
                                            // Leaves only the merge loop of this year; the delete
                                            // below still runs.
                                            break;
                                        }
                                    }
                                }
                            }

                            //Suppression des avantages absents de la liste reçue
                            try
                            {
                                using (DataAccessCommand cmd = session.CreateSqlCommand(DeleteQuery))
                                {
                                    cmd.Parameters.Clear();
                                    cmd.Parameters.Add(SqlQueryService.CreateGuidParameter("@FarmId", farm.Id));
                                    cmd.Parameters.Add(SqlQueryService.CreateIntParameter("@DomainId", SqlQueryService.GetCurrentDomainId()));
                                    cmd.Parameters.Add(SqlQueryService.CreateGuidParameter("@HarvestYearId", currentFarmBenefits.HarvestYearId));
                                    cmd.Parameters.Add(SqlQueryService.CreateIntTableParameter("@BenefitKindIds", farmBenefit));

                                    cmd.ExecuteNonQuery();
                                }
                            }
                            catch (SqlException ex)
                            {
                                new SqlDataExceptionHandler<FarmBenefit>().Analyze(ex, ret);
                                // This break leaves the loop over this farm's years; the remaining
                                // farms are still processed.
                                break;
                            }

                            //On complete la session uniquement si il n'y a pas eu d'erreurs
                            if (!ret.HasViolations())
                                session.Complete();
                        }
                    }
                }
            }

            return ret;
        }

        /// <summary>
        /// Returns the key of every stored benefit belonging to the listed farms in the current
        /// domain. The session is built from the result object only, without a connection argument.
        /// </summary>
        internal static BusinessResult<List<FarmBenefitKey>> GetUnexistingFarmBenefitKeys(List<Guid> unexistingIds, BusinessResult businessResult)
        {
            var ret = new BusinessResult<List<FarmBenefitKey>>
            {
                Value = new List<FarmBenefitKey>()
            };

            const string Query = @"
SELECT FarmId, HarvestYearId, BenefitKindId
FROM PV.Farm_HarvestYear_BenefitKind
WHERE FarmId IN (SELECT Id FROM @FarmIds)
AND DomainId = @DomainId
;";

            using (DataAccessSession<SqlDataExceptionHandler<FarmBenefit>> session = new DataAccessSession<SqlDataExceptionHandler<FarmBenefit>>(businessResult: ret))
            {
                using (DataAccessCommand cmd = session.CreateSqlCommand(Query))
                {
                    cmd.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());
                    cmd.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@FarmIds", unexistingIds));

                    using (DataAccessReaderResult reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            var itemInfo = new FarmBenefitKey
                            {
                                FarmId = reader.GetGuidValue("FarmId"),
                                HarvestYearId = reader.GetGuidValue("HarvestYearId"),
                                BenefitKindId = reader.GetValue<int>("BenefitKindId"),
                            };

                            ret.Value.Add(itemInfo);
                        }
                    }

                    // Completion is checked on the result created here, which also received any
                    // session errors.
                    if (!ret.HasViolations())
                        session.Complete();
                }

                return ret;
            }
        }

        /// <summary>
        /// Looks up each benefit by its full key in the current domain and returns the keys found.
        /// Benefits with no stored row add nothing, and a benefit listed twice adds its key twice.
        /// </summary>
        public static List<FarmBenefitKey> GetExistingIds(List<Benefit> benefits, ConnectBase connect, BusinessResult br)
        {
            var existingFarmBenefitKeys = new List<FarmBenefitKey>();
            const string LoadQuery = @"
SELECT 
    BenefitKindId, 
    FarmId,
    HarvestYearId
FROM PV.Farm_HarvestYear_BenefitKind FHB
WHERE FHB.DomainId = @DomainId 
AND FHB.BenefitKindId = @BenefitKindId 
AND FHB.FarmId = @FarmId
AND FHB.HarvestYearId = @HarvestYearId
";

            using (DataAccessSession<SqlDataExceptionHandler<FarmBenefit>> session = new DataAccessSession<SqlDataExceptionHandler<FarmBenefit>>(connect, br))
            {
                using (DataAccessCommand cmd = session.CreateSqlCommand(LoadQuery))
                {
                    foreach (Benefit benefit in benefits)
                    {
                        cmd.ClearParams();
                        cmd.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());
                        cmd.SetParam("@BenefitKindId", benefit.BenefitKindId);
                        cmd.SetParam("@FarmId", benefit.FarmId);
                        cmd.SetParam("@HarvestYearId", benefit.HarvestYearId);

                        // Each reader is disposed before the next benefit's query runs on the same
                        // command.
                        using (DataAccessReaderResult reader = cmd.ExecuteReader())
                        {
                            while (reader.Read())
                            {
                                var existingFarmBenefitKey = new FarmBenefitKey
                                {
                                    FarmId = reader.GetGuidValue("FarmId"),
                                    HarvestYearId = reader.GetGuidValue("HarvestYearId"),
                                    BenefitKindId = reader.GetValue<int>("BenefitKindId"),
                                };
                                existingFarmBenefitKeys.Add(existingFarmBenefitKey);
                            }
                        }
                    }

                    // The check uses the caller's br, which is also the session's result, so
                    // errors recorded before this call also prevent completion.
                    if (br.IsSuccess)
                        //On complete la session uniquement si il n'y a pas eu d'erreurs
                        session.Complete();
                }

                // The keys are returned even when the session was not completed; br carries any
                // error.
                return existingFarmBenefitKeys;
            }
        }
    }
}
