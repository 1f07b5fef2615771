/*
 * Reads and writes claim rows in the PV.Claim table for the claim services, scoped to the current
 * domain. Each public method checks its arguments, creates a BusinessResult when none is given,
 * opens a DataAccessSession and runs parameterized SQL. Any SqlException is passed to
 * SqlDataExceptionHandler, which records it in the BusinessResult. The session's Complete is
 * called only when the result shows no blocking violations. Adding a claim first stores its
 * aspect. Deleting splits the ids in two: claims still referenced by PV.PlantedGrape are hidden,
 * and the others are removed along with their aspects, which GetAspectIds collects before the rows
 * go.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Transactions;
using Lanlavik.IC.Common.Linq;
using Lanlavik.IC.Core.Geometries;
using Lanlavik.Data;
using Lanlavik.Data.SqlClient;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.List.Claim;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Map.Representation;
using Lanlavik.PV.Common.Sync;
using Lanlavik.Progiciel.Data;
using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.PV.Core.Map.Representation;

namespace Lanlavik.PV.Core.List.Claim
{
    /// <summary>
    /// Classe de la couche DAL des Claims.
    /// </summary>
    public static class ClaimDalService
    {
        /// <summary>
        /// Gets the sync concept.
        /// </summary>
        public static SyncConcept SyncConcept
        {
            // DebuggerStepThrough makes the debugger step over this getter instead of into it.
            [DebuggerStepThrough]
            get
            {
                // Every write command in this class passes this value to
                // SyncSqlQueryService.UseContextInQuery before executing.
                return SyncConcept.Claim;
            }
        }

        /// <summary>
        /// Méthode permettant de créer des claims en base de données.
        /// </summary>
        /// <param name="claimFilter">Filtre de requête.</param>
        /// <param name="claims">List of claims.</param>
        /// <param name="businessResult">Result of business rules check.</param>
        public static void AddClaims(FilterBase claimFilter, ClaimCollection claims, BusinessResult businessResult)
        {
            // - Check input parameters.
            ParameterHelper.CheckNullParameter(claims, "claims");
            // claimFilter must be checked here because the next line dereferences it.
            ParameterHelper.CheckNullParameter(claimFilter, "claimFilter");
            // The argument is true only when FilterInfoLevels equals Synchronization exactly.
            // LoadClaims also uses a bitwise flag test, which is looser.
            SyncSqlQueryService.CheckSyncNullParameter(claimFilter.FilterInfoLevels == FilterInfoLevels.Synchronization);

            // - Execute query
            string query;

            // - If no result has been given.
            if (businessResult == null)
            {
                // - Create it.
                businessResult = new BusinessResult();
            }

            // No connection is passed here, unlike LoadClaims. The aspect inserts and claim
            // inserts of every loop pass share this one session.
            using (DataAccessSession<SqlDataExceptionHandler<Common.List.Claim.Claim>> session = new DataAccessSession<SqlDataExceptionHandler<Common.List.Claim.Claim>>(businessResult))
            {
                // The SQL text is set once. Each claim then gets its own command built from it.
                query = @"INSERT INTO PV.Claim (Id, DomainId, Name, IsVisible, AspectId)
                                        VALUES(@ClaimId, @DomainId, @Name, @IsVisible, @AspectId)";

                // Null entries in the collection are skipped without any violation being recorded.
                foreach (Common.List.Claim.Claim claim in claims)
                {
                    if (claim != null)
                    {
                        // The try block covers one claim. A SqlException ends the whole loop
                        // through the break below.
                        try
                        {
                            // A missing aspect, or an aspect whose Id is still Guid.Empty, is
                            // replaced by a new random polygon aspect. An aspect that already has
                            // an Id is kept as given.
                            if (claim.Aspect == null || claim.Aspect.Id == Guid.Empty)
                            {
                                // The claim object is changed in place, so the caller's claim
                                // carries the new aspect afterwards.
                                claim.Aspect = AspectRule.GetRandomAspect(Guid.NewGuid(), GeometryType.Polygon);
                            }

                            AspectDalService aspectDalService = new AspectDalService();

                            // The aspect is inserted on the same connection before the claim row
                            // that points to it. Violations merged here do not stop the loop; they
                            // only prevent Complete at the end.
                            businessResult.Merge(aspectDalService.AddAspects(claim.Aspect.Yield(), session.Connection));

                            using (DataAccessCommand queryCommand = session.CreateSqlCommand(query))
                            {
                                // The command was just created, so clearing its parameters only
                                // guarantees an empty list before the adds.
                                queryCommand.Parameters.Clear();
                                queryCommand.Parameters.Add(SqlQueryService.CreateGuidParameter("@ClaimId", claim.Id));
                                // The domain id comes from the helper, not from the claim, so
                                // every row is written into the current domain.
                                queryCommand.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                                queryCommand.Parameters.Add(SqlQueryService.CreateStringParameter("@Name", claim.Name, false));
                                // IsVisible is cast to int for the parameter. LoadClaims reads the
                                // column back as a short.
                                queryCommand.Parameters.Add(SqlQueryService.CreateIntParameter("@IsVisible", (int)claim.IsVisible));
                                queryCommand.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@AspectId", claim.Aspect.Id));

                                // The sync context is attached before execution so the insert is
                                // tied to the Claim concept.
                                SyncSqlQueryService.UseContextInQuery(SyncConcept, queryCommand);
                                queryCommand.ExecuteNonQuery();
                            }
                        }
                        catch (Microsoft.Data.SqlClient.SqlException e)
                        {
                            // The break leaves the remaining claims in the collection unattempted.
                            // The recorded error then keeps Complete from being called.
                            new SqlDataExceptionHandler<Common.List.Claim.Claim>().Analyze(e, businessResult);

                            break;
                        }
                    }
                }

                // HasViolations also sees violations that were already in a caller-supplied
                // businessResult, so those block Complete too.
                if (!businessResult.HasViolations())
                {
                    session.Complete();
                }
            }
        }

        /// <summary>
        /// Méthode permettant de charger une collection de claims.
        /// </summary>
        /// <param name="claimFilter">Filtre de requête.</param>
        /// <param name="connect">Connection with the database.</param>
        /// <param name="businessResult">Result of the business rules check.</param>
        /// <returns>Collections of claims.</returns>
        public static ClaimCollection LoadClaims(FilterBase claimFilter, ConnectBase connect, BusinessResult businessResult)
        {
            // - Check input parameters.
            ParameterHelper.CheckNullParameter(claimFilter, "claimFilter");
            // The argument is true only for the exact Synchronization level, matching the other
            // methods.
            SyncSqlQueryService.CheckSyncNullParameter(claimFilter.FilterInfoLevels == FilterInfoLevels.Synchronization);

            // Default filter settings are required for every level except pure Synchronization.
            if (claimFilter.FilterInfoLevels != FilterInfoLevels.Synchronization)
            {
                ParameterHelper.CheckNullParameter(claimFilter.DefaultFilterSettings, "DefaultFilterSettings");
            }

            // The collection is returned even after a SqlException, so it may hold only the rows
            // read before the error.
            ClaimCollection claimCollection = new ClaimCollection();

            // - Execute query.
            string query;

            // - Query.
            query = @"@SELECT 
                                        PV.Claim.Id,
                                        PV.Claim.Name,
                                        PV.Claim.IsVisible
                                        @FROM PV.Claim
                                        @WHERE PV.Claim.DomainId = @DomainId";

            // - Sync
            SyncAction action = SyncSqlQueryService.GetSyncAction();

            // This is a bitwise test, so any level that includes the Synchronization flag
            // qualifies. With a null or empty IdsToLoad no id restriction is added, and every
            // claim of the domain is loaded.
            if (((claimFilter.FilterInfoLevels & FilterInfoLevels.Synchronization) == FilterInfoLevels.Synchronization) && 
                (claimFilter.SyncFilter.IdsToLoad != null) && 
                claimFilter.SyncFilter.IdsToLoad.Any())
            {
                query += " AND PV.Claim.Id IN (SELECT Id FROM @Ids)";
            }
            
            // case where the state of claims to retrieve are only visible
            if ((claimFilter.DefaultFilterSettings != null) && claimFilter.DefaultFilterSettings.DisplayOnlyVisibleInList && (claimFilter.FilterInfoLevels != FilterInfoLevels.Synchronization))
            {
                // The visibility filter is skipped at the exact Synchronization level, so sync
                // loads include hidden claims.
                query += " AND PV.Claim.IsVisible = 1";
            }

            // The terminator is appended after all optional clauses, so new clauses must be added
            // before this line.
            query += " ; ";


            // - If no result has been given.
            if (businessResult == null)
            {
                // - Create it.
                businessResult = new BusinessResult();
            }

            // This session uses the caller's connect; the sync service passes null here.
            using (DataAccessSession<SqlDataExceptionHandler<Common.List.Claim.Claim>> session = new DataAccessSession<SqlDataExceptionHandler<Common.List.Claim.Claim>>(connect, businessResult))
            {
                // - Run Sql query for load claims.
                try
                {
                    using (DataAccessCommand queryCommand = session.CreateSqlCommand(query))
                    {
                        // - Add parameters.
                        queryCommand.Parameters.Clear();
                        queryCommand.Parameters.Add(SqlQueryService.CreateDomainIdParameter());

                        if (((claimFilter.FilterInfoLevels & FilterInfoLevels.Synchronization) == FilterInfoLevels.Synchronization) && 
                            (claimFilter.SyncFilter.IdsToLoad != null) && 
                            claimFilter.SyncFilter.IdsToLoad.Any())
                        {
                            // The ids are passed as a table parameter, so the list length does not
                            // change the SQL text.
                            queryCommand.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@Ids", claimFilter.SyncFilter.IdsToLoad));
                        }

                        // CompleteQuery receives the command after all parameters are added,
                        // together with the table name, key column and filter.
                        SqlQueryService.CompleteQuery(queryCommand, "PV.Claim", "Id", claimFilter);

                        using (DataAccessReaderResult queryResult = queryCommand.ExecuteReader())
                        {
                            while (queryResult.Read())
                            {
                                var claim = new Common.List.Claim.Claim();

                                // - Load id.
                                claim.Id = queryResult.GetGuidValue("Id");
                                                               
                                // The action is read once before the query runs. For a Delete
                                // action only Id is filled, and Name and IsVisible keep their
                                // defaults.
                                if (action != SyncAction.Delete)
                                {
                                    claim.Name = queryResult.GetStringValue("Name");
                                    // The column is read as a short and assigned to IsVisible.
                                    claim.IsVisible = queryResult.GetValue<short>("IsVisible");                                    
                                }

                                claimCollection.Add(claim);
                            }
                        }
                    }
                }
                catch (Microsoft.Data.SqlClient.SqlException e)
                {
                    // The error is recorded and reading stops. Claims already added stay in the
                    // returned collection.
                    new SqlDataExceptionHandler<Common.List.Claim.Claim>().Analyze(e, businessResult);
                }

                // Complete is skipped after an error or when the caller's result already held
                // violations.
                if (!businessResult.HasViolations())
                {
                    session.Complete();
                }
            }

            return claimCollection;
        }

        /// <summary>
        /// Méthode permettant de supprimer des revendications en base de données.
        /// </summary>
        /// <param name="claimFilter">Filtre de query.</param>
        /// <param name="claimIds">Identifiant des revendications à supprimer.</param>
        /// <param name="businessResult">Status of the transaction.</param>
        public static void DeleteClaims(FilterBase claimFilter, List<Guid> claimIds, BusinessResult businessResult)
        {
            // - Check parameter.
            ParameterHelper.CheckNullParameter(claimIds, "claimIds");
            // claimFilter must be checked here because the next line dereferences it.
            ParameterHelper.CheckNullParameter(claimFilter, "claimFilter");
            SyncSqlQueryService.CheckSyncNullParameter(claimFilter.FilterInfoLevels == FilterInfoLevels.Synchronization);

            string queryUsedClaim, queryDeleteClaim, queryUpdateClaims;

            // - If no result has been given.
            if (businessResult == null)
            {
                // - Create it.
                businessResult = new BusinessResult();
            }

            // An empty id list opens no session and leaves businessResult untouched.
            if (claimIds.Count > 0)
            {
                List<Guid> usedClaims;
                // A single session covers the usage check, the hiding update, the delete and the
                // aspect deletion.
                using (DataAccessSession<SqlDataExceptionHandler<Common.List.Claim.Claim>> session = new DataAccessSession<SqlDataExceptionHandler<Common.List.Claim.Claim>>(businessResult))
                {
                    try
                    {
                        // Any PV.PlantedGrape row in the same domain that points to a claim marks
                        // that claim as used.
                        queryUsedClaim = @"SELECT ClaimId
                                                        FROM PV.PlantedGrape
                                                        WHERE PV.PlantedGrape.ClaimId IN (SELECT Id FROM @claimIds)
                                                        AND PV.PlantedGrape.DomainId = @DomainId";

                        using (DataAccessCommand queryCommand = session.CreateSqlCommand(queryUsedClaim))
                        {
                            queryCommand.Parameters.Clear();
                            queryCommand.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                            queryCommand.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@claimIds", claimIds));

                            // Each listed id ends up in exactly one of two groups: used claims,
                            // which are hidden, or unused claims, which are deleted.
                            usedClaims = new List<Guid>();

                            using (DataAccessReaderResult queryResult = queryCommand.ExecuteReader())
                            {
                                while (queryResult.Read())
                                {
                                    // This Claim object only serves as the key for attaching a
                                    // violation to the referenced claim.
                                    var claim = new Common.List.Claim.Claim();

                                    // -Get Id.
                                    claim.Id = queryResult.GetGuidValue("ClaimId");

                                    // Add is called once for each referencing row, so a claim used
                                    // by several rows has Add called several times.
                                    businessResult.EntitiesRef[claim].Violations.Add(BusinessErrorKindsPV.EntityRef.UsingError, BusinessViolationLevel.Error);

                                    // This keeps usedClaims free of duplicates. For example, a
                                    // claim referenced by three PlantedGrape rows is listed once.
                                    if (!usedClaims.Contains(claim.Id))
                                    {
                                        usedClaims.Add(claim.Id);
                                    }
                                }
                            }
                        }

                        // - Update IsVisible to false.
                        if (usedClaims.Count > 0)
                        {
                            // Used claims are kept but set to invisible, so the existing
                            // PlantedGrape references stay valid.
                            queryUpdateClaims = @"UPDATE PV.Claim
                                                    SET PV.Claim.IsVisible = 0
                                                    WHERE PV.Claim.Id IN (SELECT Id FROM @usedClaims)
                                                    AND PV.Claim.DomainId = @DomainId;";

                            using (DataAccessCommand queryCommand = session.CreateSqlCommand(queryUpdateClaims))
                            {
                                queryCommand.Parameters.Clear();
                                queryCommand.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@usedClaims", usedClaims));
                                queryCommand.Parameters.Add(SqlQueryService.CreateDomainIdParameter());

                                SyncSqlQueryService.UseContextInQuery(SyncConcept, queryCommand);
                                queryCommand.ExecuteNonQuery();
                            }
                        }

                        // LINQ Except also removes duplicate ids. For example, ids {A, B, B, C}
                        // with used {B} give unused {A, C}.
                        List<Guid> unusedClaims = claimIds.Except(usedClaims).ToList();

                        // Suppression des revendications inutilisées
                        if (unusedClaims.Count > 0)
                        {
                            // Aspect ids must be read before the DELETE, because the claim rows
                            // that hold AspectId are gone afterwards.
                            HashSet<Guid> aspectIds = GetAspectIds(unusedClaims, session);

                            // Aspect deletion reports into its own result, which is merged into
                            // businessResult after the call.
                            Lanlavik.Data.BusinessResult businessResultAspect = new BusinessResult();

                            queryDeleteClaim = @"DELETE Claim
                                                        FROM PV.Claim
                                                        WHERE PV.Claim.Id IN (SELECT Id FROM @unusedClaims)
                                                        AND PV.Claim.DomainId = @DomainId";

                            using (DataAccessCommand queryCommand = session.CreateSqlCommand(queryDeleteClaim))
                            {
                                queryCommand.Parameters.Clear();
                                queryCommand.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@unusedClaims", unusedClaims));
                                queryCommand.Parameters.Add(SqlQueryService.CreateDomainIdParameter());

                                SyncSqlQueryService.UseContextInQuery(SyncConcept, queryCommand);
                                queryCommand.ExecuteNonQuery();
                            }

                            // The aspects are deleted through the same session connection, cast to
                            // Connect, after their claims are removed.
                            AspectDalService.DeleteAspects(aspectIds.ToList(), session.Connection as Connect, businessResultAspect);

                            businessResult.Merge(businessResultAspect);
                        }

                        // UsingError violations are expected for used claims and do not block
                        // Complete. For example, with A used and B unused, only A's UsingError is
                        // present, so Complete is called: A is hidden and B is deleted.
                        if (businessResult.AllViolationsExcept(BusinessErrorKindsPV.EntityRef.UsingError).Count == 0)
                        {
                            session.Complete();
                        }
                    }
                    catch (Microsoft.Data.SqlClient.SqlException e)
                    {
                        // A SqlException at any step skips the Complete call above, and the error
                        // is recorded in businessResult.
                        new SqlDataExceptionHandler<Common.List.Claim.Claim>().Analyze(e, businessResult);
                    }
                }
            }
        }

        /// <summary>
        /// Méthode permettant de récupérer les aspects associés à une revendication. 
        /// </summary>
        /// <param name="claimIds">claim </param>
        /// <param name="session">Session de connexion</param>
        /// <returns>Identifiants des aspects.</returns>
        private static HashSet<Guid> GetAspectIds(List<Guid> claimIds, DataAccessSession<SqlDataExceptionHandler<Common.List.Claim.Claim>> session)
        {
            // The HashSet merges aspect ids shared by several of the given claims.
            HashSet<Guid> aspectIds = new HashSet<Guid>();

            // The query is limited to the current domain, like the DELETE that follows it.
            string queryUsedAspects = @"   SELECT AspectId
                                FROM PV.Claim
                                WHERE PV.Claim.Id IN (SELECT Id FROM @claimIds)
                                AND PV.Claim.DomainId = @DomainId";

            using (DataAccessCommand queryCommand = session.CreateSqlCommand(queryUsedAspects))
            {
                queryCommand.Parameters.Clear();
                queryCommand.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                queryCommand.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@claimIds", claimIds));

                using (DataAccessReaderResult queryResult = queryCommand.ExecuteReader())
                {
                    while (queryResult.Read())
                    {
                        aspectIds.Add(queryResult.GetGuidValue("AspectId"));
                    }
                }
            }
            // This set is read by DeleteClaims, which runs it before deleting the claims.
            return aspectIds;
        }

        /// <summary>
        /// Méthode permettant de mettre à jour des claims en base de données.
        /// </summary>
        /// <param name="claimFilter">Filtre de requête.</param>
        /// <param name="claims">List of claims.</param>
        /// <param name="businessResult">Result of Business rules check.</param>
        public static void UpdateClaims(FilterBase claimFilter, ClaimCollection claims, BusinessResult businessResult)
        {
            // - Check input parameters.
            ParameterHelper.CheckNullParameter(claims, "claims");
            // claimFilter must be checked here because the next line dereferences it.
            ParameterHelper.CheckNullParameter(claimFilter, "claimFilter");
            SyncSqlQueryService.CheckSyncNullParameter(claimFilter.FilterInfoLevels == FilterInfoLevels.Synchronization);

            // - Execute query.
            string query;

            // - If no result has been given.
            if (businessResult == null)
            {
                // - Create it.
                businessResult = new BusinessResult();
            }

            // A single session covers the update of every claim in the collection.
            using (DataAccessSession<SqlDataExceptionHandler<Common.List.Claim.Claim>> session = new DataAccessSession<SqlDataExceptionHandler<Common.List.Claim.Claim>>(businessResult))
            {
                // Id is set to the same value that the WHERE clause matches, so it never changes.
                // The DomainId condition leaves rows of other domains untouched.
                query = @"UPDATE PV.Claim
                                            SET 
                                            Id = @ClaimId,
                                            Name = @Name,
                                            IsVisible = @IsVisible
                                            WHERE Id = @ClaimId " +
                                            "AND DomainId = @DomainId;";

                foreach (Common.List.Claim.Claim claim in claims)
                {
                    // Null entries are skipped without any violation.
                    if (claim != null)
                    {
                        try
                        {
                            using (DataAccessCommand queryCommand = session.CreateSqlCommand(query))
                            {
                                queryCommand.Parameters.Clear();
                                queryCommand.Parameters.Add(SqlQueryService.CreateGuidParameter("@ClaimId", claim.Id));
                                queryCommand.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                                queryCommand.Parameters.Add(SqlQueryService.CreateStringParameter("@Name", claim.Name, false));
                                // IsVisible is cast to int, as in AddClaims.
                                queryCommand.Parameters.Add(SqlQueryService.CreateIntParameter("@IsVisible", (int)claim.IsVisible));

                                // The sync context is attached before ExecuteUpdateQuery runs, as
                                // for the other writes.
                                SyncSqlQueryService.UseContextInQuery(SyncConcept, queryCommand);
                                // - Execute Sql query.
                                SqlQueryService.ExecuteUpdateQuery(queryCommand, businessResult);

                                // Returning here exits the using block without calling Complete.
                                // Later claims are not updated, and violations already in the
                                // caller's result also trigger this return.
                                if (businessResult.HasViolations())
                                {
                                    return;
                                }
                            }
                        }
                        catch (Microsoft.Data.SqlClient.SqlException e)
                        {
                            // This Analyze overload also receives the claim whose update failed.
                            new SqlDataExceptionHandler<Common.List.Claim.Claim>().Analyze(e, claim, businessResult);

                            // The break leaves the remaining claims without an update attempt.
                            break;
                        }
                    }
                }

                // This is reached only when the loop runs to its end or a SqlException breaks out
                // of it.
                if (!businessResult.HasViolations())
                {
                    session.Complete();
                }
            }
        }
    }
}
