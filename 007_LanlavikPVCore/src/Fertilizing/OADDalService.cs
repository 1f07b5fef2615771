/*
 * Reads and writes FARMSTAR code assignments in the PV.FarmStarCode table, with every statement
 * limited to the current domain id. GetCode hands out one unused code for a third party and
 * harvest year and marks it used in the same new transaction. The load, add, update and delete
 * methods serve synchronization: writes tag their commands with the synchronize context, and loads
 * go through the shared query completion with a threshold value. Apart from GetCode, each method
 * opens its own session and commits it only when its result holds no violations, or for the
 * harvest-year delete only when it is a success.
 */
using System.Data;
using System.Transactions;
using Lanlavik;
using Lanlavik.Data;
using Lanlavik.Data.SqlClient;
using Lanlavik.Progiciel.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Fertilizing;
using Lanlavik.PV.Common.Sync;
using Lanlavik.PV.Common.Threshold;
using Lanlavik.PV.Core.List.HarvestYear;

namespace Lanlavik.PV.Core.Fertilizing
{
    /// <summary>
    /// Service d'accès aux données des OAD
    /// </summary>
    public static class OADDalService
    {
        /// <summary>
        /// Permet de retourner le premier code des affectations FARMSTAR non utilisé
        /// </summary>
        /// <param name="harvestYearId">Id de l'exercice</param>
        /// <param name="thirdId">Id du tiers</param>
        /// <param name="connect">Paramètre de connexion</param>
        /// <returns>Le premier code des affectations FARMSTAR non utilisé</returns>
        public static string GetCode(Guid harvestYearId, Guid thirdId, ConnectBase connect)
        {
            // Receives the session's errors but is never returned, so the caller only ever sees a
            // code or an empty string.
            BusinessResult result = new BusinessResult();
            string code = string.Empty;
            using DataAccessSession<SqlDataExceptionHandler<string>> session = new DataAccessSession<SqlDataExceptionHandler<string>>(connect, TransactionScopeOption.RequiresNew, result);
            // TOP 1 has no ORDER BY, so the statement gives any one unused row that matches, not a
            // particular one.
            string query = @"SELECT TOP 1 PV.FarmStarCode.Code                                                        
                                         FROM   PV.FarmStarCode 
                                        WHERE PV.FarmStarCode.ThirdId = @ThirdId 
                                        AND PV.FarmStarCode.HarvestYearId = @HarvestYearId
                                        AND PV.FarmStarCode.IsUsed = 0 AND PV.FarmStarCode.DomainId = @DomainId ;";

            using (DataAccessCommand command = session.CreateSqlCommand(query))
            {
                command.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());
                command.SetParam("@ThirdId", thirdId);
                command.SetParam("@HarvestYearId", harvestYearId);
                using DataAccessReaderResult reader = command.ExecuteReader();

                if (reader.Read())
                {
                    code = reader.GetStringValue("Code");
                }
                else
                {
                    // With no unused code left, the method returns before Complete, so nothing is
                    // committed.
                    return string.Empty;
                }
            }

            // The column value itself may be empty; in that case no update runs, but the session
            // is still completed.
            if (!string.IsNullOrEmpty(code))
            {
                // The update repeats the third party, harvest year and domain filters so that only
                // this assignment is flagged, not the same code under another third party or year.
                query = @"UPDATE PV.FarmStarCode 
                                        SET IsUsed = 1
                                        WHERE PV.FarmStarCode.Code = @Code  AND PV.FarmStarCode.ThirdId = @ThirdId 
                                        AND PV.FarmStarCode.HarvestYearId = @HarvestYearId
                                        AND PV.FarmStarCode.DomainId = @DomainId ;";

                using DataAccessCommand command = session.CreateSqlCommand(query);
                command.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());
                command.SetParam("@ThirdId", thirdId);
                command.SetParam("@HarvestYearId", harvestYearId);
                command.SetParam("@Code", code);
                command.ExecuteNonQuery();
            }

            // Commits the read and the flag together, so a code is returned only after it has been
            // marked used.
            session.Complete();

            return code;
        }

        /// <summary>
        /// Charge les affectations FARMSTAR en fonction du filtre
        /// </summary>
        /// <param name="filter">Filtre</param>
        /// <param name="connect">Paramètres de connexion</param>
        /// <returns>Les affectations FARMSTAR chargées</returns>
        public static BusinessResult<FarmstarCodeCollection> LoadFarmstarCodes(FarmstarCodeFilter filter, ConnectBase connect)
        {

            SyncSqlQueryService.CheckSyncNullParameter(filter.FilterInfoLevels == FilterInfoLevels.Synchronization);
            BusinessResult<FarmstarCodeCollection> result = new BusinessResult<FarmstarCodeCollection>();
            FarmstarCodeCollection farmstarCodeCollection = null;
            String query;
            int thresholdValue = 0;
            // Read once before the loop; under DataChangesUndone_PreSynchronization only the Id of
            // each row is filled in below.
            SyncAction syncAction = SyncSqlQueryService.GetSyncAction();

            BusinessResult businessResult = new BusinessResult();
            // The cast requires connect to be a Connect; any other ConnectBase throws
            // InvalidCastException. The threshold is passed on to CompleteQuery and
            // SaveLastEntityId.
            thresholdValue = ThresholdService.GetThresholdValue(ThresholdConcept.AlgoOn1000000, (Connect)connect, businessResult);
            result.Merge(businessResult);
            // A major violation from the threshold lookup returns null rather than a result that
            // carries the violations, so callers must handle a null return.
            if (result.HasViolations(BusinessViolationLevel.Major))
            {
                return null;
            }

            using DataAccessSession<SqlDataExceptionHandler<FarmstarCode>> session = new DataAccessSession<SqlDataExceptionHandler<FarmstarCode>>(connect, result);

            // The query is kept with its @-prefixed keywords as written and goes through
            // SqlQueryService.CompleteQuery, with the table name, key column, threshold and
            // filter, before it executes.
            query = @"    @SELECT PV.FarmStarCode.Id, 
                                                        PV.FarmStarCode.HarvestYearId, 
                                                        PV.FarmStarCode.ThirdId, 
                                                        PV.FarmStarCode.Code, 
                                                        PV.FarmStarCode.IsUsed 
                                                @FROM   PV.FarmStarCode
                                                @WHERE  PV.FarmStarCode.DomainId = @DomainId ; ";

            using (DataAccessCommand command = session.CreateSqlCommand(query))
            {
                command.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());
                SqlQueryService.CompleteQuery(command, "PV.FarmStarCode", "Id", thresholdValue, filter);

                using DataAccessReaderResult reader = command.ExecuteReader();

                // Rows are read only when no error has been recorded; otherwise the collection
                // stays null and so does result.Value.
                if (result.IsSuccess)
                {
                    farmstarCodeCollection = new FarmstarCodeCollection();

                    while (reader.Read())
                    {
                        FarmstarCode item = new FarmstarCode();

                        // Id is read through the sync helper rather than straight from the reader.
                        item.Id = SyncSqlQueryService.GetEntityId<Guid>(reader, "Id");

                        if (syncAction != SyncAction.DataChangesUndone_PreSynchronization)
                        {
                            item.HarvestYearId = reader.GetValue<Guid>("HarvestYearId");
                            // The ThirdId column is mapped to CompanyLaborId.
                            item.CompanyLaborId = reader.GetValue<Guid>("ThirdId");
                            item.Code = reader.GetStringValue("Code");
                            // IsUsed is read as a short, and any nonzero value counts as used.
                            item.IsUsed = reader.GetValue<short>("IsUsed") != 0;
                        }
                        farmstarCodeCollection.Add(item);
                    }

                    if (filter.FilterInfoLevels == FilterInfoLevels.Synchronization)
                    {
                        // For synchronization loads, the Id of the last item in this batch is
                        // saved together with the threshold value.
                        SyncSqlQueryService.SaveLastEntityId(farmstarCodeCollection, item => item.Id, thresholdValue);
                    }
                }
            }

            // Any violation at all, not only a major one, leaves the session uncommitted.
            if (!result.HasViolations())
            {
                session.Complete();
            }

            result.Value = farmstarCodeCollection;
            return result;
        }

        /// <summary>
        /// Ajoute des affectations FARMSTAR
        /// </summary>
        /// <param name="farmstarCodes">Affectations FARMSTAR</param>
        /// <param name="connect">Paramètres de connexion</param>
        /// <returns>BussinessResult</returns>
        public static BusinessResult AddFarmstarCodes(FarmstarCodeCollection farmstarCodes, ConnectBase connect)
        {
            BusinessResult result = new BusinessResult();
            string query;
            using DataAccessSession<SqlDataExceptionHandler<FarmstarCode>> session = new DataAccessSession<SqlDataExceptionHandler<FarmstarCode>>(connect, result);

            // Each item gets its own INSERT in the one session, so either all rows commit or, if
            // any violation is recorded, none do.
            foreach (FarmstarCode item in farmstarCodes)
            {
                query = @" INSERT INTO PV.FarmStarCode(Id, ThirdId, DomainId, Code, IsUsed, HarvestYearId)
                                        			    VALUES(@Id, @ThirdId, @DomainId, @Code, @IsUsed, @HarvestYearId);";
                using DataAccessCommand command = session.CreateSqlCommand(query);
                // An empty Id is replaced by a new Guid for the row; the new value is not written
                // back to the item.
                command.SetParam("@Id", (item.Id == Guid.Empty) ? Guid.NewGuid() : item.Id);
                command.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());
                command.SetParam("@ThirdId", item.CompanyLaborId);
                command.SetParam("@Code", item.Code);
                command.SetParam("@IsUsed", item.IsUsed);
                command.SetParam("@HarvestYearId", item.HarvestYearId);
                // Marks the insert as a synchronize write.
                SyncSqlQueryService.UseContextInQuery(SyncConcept.Synchronize, command);
                command.ExecuteNonQuery();
            }
            if (!result.HasViolations())
            {
                session.Complete();
            }
            return result;
        }

        /// <summary>
        /// Met à jour des affectations FARMSTAR
        /// </summary>
        /// <param name="farmstarCodes">Affectations FARMSTAR</param>
        /// <param name="connect">Paramètres de connexion</param>
        /// <returns>BussinessResult</returns>
        public static BusinessResult UpdateFarmstarCodes(FarmstarCodeCollection farmstarCodes, ConnectBase connect)
        {
            BusinessResult result = new BusinessResult();
            string query;
            using DataAccessSession<SqlDataExceptionHandler<FarmstarCode>> session = new DataAccessSession<SqlDataExceptionHandler<FarmstarCode>>(connect, result);

            foreach (FarmstarCode item in farmstarCodes)
            {
                // Only IsUsed changes, and rows are matched by code, third party, harvest year and
                // domain rather than by Id, so an item whose keys match no row updates nothing.
                query = @" UPDATE
                                                        PV.FarmStarCode
                                                SET
                                                    PV.FarmStarCode.IsUsed = @IsUsed
                                                WHERE
                                                        PV.FarmStarCode.Code = @Code
                                                    AND PV.FarmStarCode.ThirdId = @ThirdId
                                                    AND PV.FarmStarCode.HarvestYearId = @HarvestYearId
                                                    AND PV.FarmStarCode.DomainId = @DomainId; ";

                using DataAccessCommand command = session.CreateSqlCommand(query);
                command.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());
                command.SetParam("@ThirdId", item.CompanyLaborId);
                command.SetParam("@Code", item.Code);
                command.SetParam("@IsUsed", item.IsUsed);
                command.SetParam("@HarvestYearId", item.HarvestYearId);
                SyncSqlQueryService.UseContextInQuery(SyncConcept.Synchronize, command);
                command.ExecuteNonQuery();
            }
            if (!result.HasViolations())
            {
                session.Complete();
            }
            return result;
        }

        /// <summary>
        /// Supprime des affectations FARMSTAR
        /// </summary>
        /// <param name="farmstarCodeIds">Identifiants des affectations FARMSTAR</param>
        /// <param name="connect">Paramètres de connexion</param>
        /// <returns>BussinessResult</returns>
        public static BusinessResult DeleteFarmstarCodes(List<Guid> farmstarCodeIds, ConnectBase connect)
        {
            BusinessResult result = new BusinessResult();
            using DataAccessSession<SqlDataExceptionHandler<FarmstarCode>> session = new DataAccessSession<SqlDataExceptionHandler<FarmstarCode>>(connect, result);

            // The ids travel as one table-valued parameter, so a single DELETE covers the whole
            // list, and rows in other domains are left untouched.
            string query = @" DELETE
                                                        PV.FarmStarCode
                                                WHERE
                                                        PV.FarmStarCode.Id IN (SELECT Id FROM @FarmStarCodeIds) 
                                                    AND PV.FarmStarCode.DomainId = @DomainId ";

            using (DataAccessCommand command = session.CreateSqlCommand(query))
            {
                command.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());
                command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@FarmStarCodeIds", farmstarCodeIds));
                SyncSqlQueryService.UseContextInQuery(SyncConcept.Synchronize, command);
                command.ExecuteNonQuery();
            }

            if (!result.HasViolations())
            {
                session.Complete();
            }

            return result;
        }

        /// <summary>
        /// Supprimer les affectations de code du ou des exercices
        /// </summary>
        /// <param name="harvestYearIds">Exercice à supprimer</param>
        /// <param name="connect">Paramètres de connexion</param>
        /// <returns>Résultat de l'action de suppression</returns>
        public static BusinessResult DeleteFarmstarCodesFromHarvestYears(List<Guid> harvestYearIds, ConnectBase connect)
        {
            // A null list is rejected before any session is opened.
            ParameterHelper.CheckNullParameter(harvestYearIds, nameof(harvestYearIds));
            string query;
            BusinessResult result = new BusinessResult();
            using DataAccessSession<SqlDataExceptionHandlerHarvestYear> session = new DataAccessSession<SqlDataExceptionHandlerHarvestYear>(connect, result);

            query = @"  DELETE FROM PV.FarmstarCode
                            WHERE PV.FarmstarCode.HarvestYearId IN (SELECT Id FROM @HarvestYearIds)
                              AND PV.FarmstarCode.DomainId = @DomainId;";

            using (DataAccessCommand command = session.CreateSqlCommand(query))
            {
                command.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());
                command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@HarvestYearIds", harvestYearIds));
                // No synchronize context is set here, unlike the other write methods.
                command.ExecuteNonQuery();
            }

            // Commits on IsSuccess, while the other methods test HasViolations.
            if (result.IsSuccess)
            {
                session.Complete();
            }

            return result;
        }
    }
}
