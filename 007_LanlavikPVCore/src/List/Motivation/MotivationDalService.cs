/*
 * Inserts, updates, deletes and reads rows of PV.Motivation, each time scoped to the domain id
 * that SqlQueryService.CreateDomainIdParameter supplies. Each write method opens its own
 * TransactionScope and Connect, runs one command per motivation, or the three delete statements,
 * and completes the scope only when businessResult holds no violations. A SqlException raised
 * after the connection is open is handed to SqlDataExceptionHandlerMotivation, which turns it into
 * violations instead of letting it propagate. LoadMotivations builds its SQL with BuildLoadQuery
 * and its parameters with AddLoadParameters, so both must test the same filter conditions. It then
 * caps rows by a threshold and can finally filter the result by functional rights.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Transactions;

using Microsoft.Data.SqlClient;

using Lanlavik.Data;
using Lanlavik.Data.SqlClient;
using Lanlavik.Progiciel.Data;

using Lanlavik.PV.Common;
using Lanlavik.PV.Common.List.Motivation;
using Lanlavik.PV.Common.Right;
using Lanlavik.PV.Common.Sync;
using Lanlavik.PV.Common.Threshold;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.PV.Core.Right;

namespace Lanlavik.PV.Core.List.Motivation
{
    public class MotivationDalService
    {
        /// <summary>
        /// Write commands pass this to SyncSqlQueryService.UseContextInQuery, so every insert,
        /// update and motivation delete is tagged with the Motivation concept.
        /// </summary>
        public static SyncConcept SyncConcept
        {
            get
            {
                return SyncConcept.Motivation;
            }
        }

        /// <description>
        /// Add Motivations in the table PV.Motivation
        /// </description>
        /// <params name="motivationFilter">Filtre la création. Le FilterInfoLevels doit être distinct de FilterInfoLevels.Sync</params>
        /// <params name="motivations">La liste des Motivations à créer (in)</params>
        /// <params name="businessResult">Les erreurs (in/out)</params>
        public void AddMotivations(MotivationFilter motivationFilter, MotivationCollection motivations, BusinessResult businessResult)
        {
            ParameterHelper.CheckNullParameter(motivations, "motivations");
            ParameterHelper.CheckNullParameter(motivationFilter, "motivationFilter");
            // The check is handed only a boolean: true when the filter sits exactly at the Sync
            // level, which the doc comment above rules out for writes.
            SyncSqlQueryService.CheckSyncNullParameter(motivationFilter.FilterInfoLevels == FilterInfoLevels.Sync);

            // With a null argument, violations are still gathered in a local result so that the
            // commit test below works, but the caller never sees them.
            if (businessResult == null)
            {
                businessResult = new BusinessResult();
            }

            // The helper is asked for RequiresNew, so these inserts run in their own transaction
            // and commit or roll back apart from any ambient one.
            using (TransactionScope Scope = TransactionScopeHelper.GetNewTransactionScope(System.Transactions.TransactionScopeOption.RequiresNew))
            {
                using (Connect connect = new Connect())
                {
                    connect.Open();

                    string query = @" INSERT INTO PV.Motivation (Id, DomainId, ReferentialMotivationId, Name, IsVisible, Code, SiexCode, FunctionnalRightId) 
                            VALUES (@MotivationId, @DomainId, @ReferentialMotivationId, @Name, @IsVisible, @Code, @SiexCode, @FunctionnalRightId );";

                    // Null entries are skipped without any violation, so a collection holding only
                    // nulls commits an empty transaction.
                    foreach (Common.List.Motivation.Motivation motivation in motivations)
                    {
                        if (motivation != null)
                        {
                            try
                            {
                                // A fresh command is created for each motivation, so parameters
                                // from the previous row never carry over.
                                using (SqlCommand cmd = connect.CreateSqlCommand(query))
                                {
                                    // Add parameters
                                    cmd.Parameters.Clear();
                                    // DomainId is not taken from the motivation: every row is
                                    // inserted into the current domain.
                                    cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                                    cmd.Parameters.Add(SqlQueryService.CreateGuidParameter("@MotivationId", motivation.Id));
                                    cmd.Parameters.Add(SqlQueryService.CreateGuidParameter("@ReferentialMotivationId", motivation.ReferentialId));
                                    cmd.Parameters.Add(SqlQueryService.CreateStringParameter("@Name", motivation.Name, false));
                                    // IsVisible is stored through an int parameter, while
                                    // LoadMotivations reads it back as a small int.
                                    cmd.Parameters.Add(SqlQueryService.CreateIntParameter("@IsVisible", (int)motivation.IsVisible));
                                    cmd.Parameters.Add(SqlQueryService.CreateStringParameter("@Code", motivation.Code, false));
                                    cmd.Parameters.Add(SqlQueryService.CreateStringParameter("@SiexCode", motivation.SiexCode, false));
                                    cmd.Parameters.Add(SqlQueryService.CreateNullableIntParameter("@FunctionnalRightId", motivation.FunctionnalRightId));
                                    
                                    // The sync context is attached per command, after the business
                                    // parameters and just before execution.
                                    SyncSqlQueryService.UseContextInQuery(SyncConcept, cmd);
                                    
                                    cmd.ExecuteNonQuery();
                                }
                            }
                            catch (SqlException sqlException)
                            {
                                // The first failing row stops the loop. If the analysis recorded a
                                // violation, the scope is not completed, and disposing it rolls
                                // back every insert of this call, including those made before the
                                // failure.
                                SqlDataExceptionHandlerMotivation processingss = new SqlDataExceptionHandlerMotivation();
                                processingss.Analyze(sqlException, motivation, businessResult);

                                break;
                            }
                        }
                    }

                    // HasViolations looks at the whole result, so violations the caller passed in
                    // already also prevent the commit.
                    if (!businessResult.HasViolations())
                    {
                        Scope.Complete();
                    }
                }
            }
        }

        /// <description>
        /// Supprime une ou plusieurs Motivations dans la table PV.Motivation
        /// </description>
        /// <params name="MotivationFilter">Filtre la suppression. Le FilterInfoLevels doit être distinct de FilterInfoLevels.Sync</params>
        /// <params name="MotivationIds"> Liste des Ids des Motivations à suppimer </params>
        /// <params name="businessResult">Les erreurs (in/out)</params> 
        public void DeleteMotivations(MotivationFilter motivationFilter, List<Guid> motivationIds, BusinessResult businessResult)
        {
            ParameterHelper.CheckNullParameter(motivationIds, "MotivationIds");
            ParameterHelper.CheckNullParameter(motivationFilter, "MotivationFilter");
            SyncSqlQueryService.CheckSyncNullParameter(motivationFilter.FilterInfoLevels == FilterInfoLevels.Sync);
            
            if (businessResult == null)
            {
                businessResult = new BusinessResult();
            }

            // An empty id list does nothing at all: no transaction or connection is opened, and no
            // violation is added.
            if (motivationIds.Count > 0)
            {
                using (TransactionScope Scope = TransactionScopeHelper.GetNewTransactionScope(System.Transactions.TransactionScopeOption.RequiresNew))
                {
                    using (Connect connect = new Connect())
                    {
                        // One try covers all three statements, so an error in any of them skips
                        // Scope.Complete and rolls back the earlier updates as well.
                        try
                        {
                            connect.Open();

                            // Mettre à null les colonnes PV.Action.MotivationId portant une MotivationId à supprimer (Requête update)
                            string queryUpdateAction = @"UPDATE PV.Action 
                                                        SET PV.Action.MotivationId = NULL
                                                        FROM PV.Action
                                                        WHERE PV.Action.MotivationId IN (SELECT Id FROM @MotivationIds)
                                                            AND PV.Action.DomainId = @DomainId;";

                            // References in PV.Action, then in PV.Operation, are set to NULL
                            // before the delete, so that no row of the current domain keeps
                            // pointing at a removed motivation. Only rows whose DomainId matches
                            // are touched.
                            using (SqlCommand cmdUpdateAction = connect.CreateSqlCommand(queryUpdateAction))
                            {
                                cmdUpdateAction.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                                // The ids go in as a table-valued parameter read through its Id
                                // column. Each command gets its own parameter instance from the
                                // helper, because a SqlParameter can belong to only one command.
                                cmdUpdateAction.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@MotivationIds", motivationIds));
                                cmdUpdateAction.ExecuteNonQuery();
                            }

                            // Mettre à null les colonnes PV.Operation.MotivationId portant une MotivationId à supprimer (Requête update)
                            string queryUpdateOperation = @"UPDATE PV.Operation 
                                                        SET PV.Operation.MotivationId = NULL
                                                        FROM PV.Operation
                                                        WHERE PV.Operation.MotivationId IN (SELECT Id FROM @MotivationIds)
                                                            AND PV.Operation.DomainId = @DomainId;";

                            using (SqlCommand cmdUpdateOperation = connect.CreateSqlCommand(queryUpdateOperation))
                            {
                                cmdUpdateOperation.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                                cmdUpdateOperation.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@MotivationIds", motivationIds));
                                cmdUpdateOperation.ExecuteNonQuery();
                            }

                            // Supprimer les Motivations de PV.Motivation
                            string queryDelete = @"DELETE PV.Motivation 
													FROM PV.Motivation 
													WHERE PV.Motivation.Id IN (SELECT Id FROM @MotivationIds) 
													AND DomainId = @DomainId;";
                            // Only rows of the current domain are deleted; ids of another domain,
                            // including Lanlavik-domain rows, are left as they are.
                            using (SqlCommand cmdDelete = connect.CreateSqlCommand(queryDelete))
                            {
                                // The delete takes the same two parameters as the updates, built
                                // anew for this command.
                                cmdDelete.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                                cmdDelete.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@MotivationIds", motivationIds));

                                // Only the delete is tagged with the sync context; the two
                                // reference updates are not.
                                SyncSqlQueryService.UseContextInQuery(SyncConcept, cmdDelete);

                                cmdDelete.ExecuteNonQuery();
                            }

                            // This is reached only when all three statements succeed. Violations
                            // already present in businessResult still block the commit.
                            if (!businessResult.HasViolations())
                            {
                                Scope.Complete();
                            }
                        }
                        catch (SqlException se)
                        {
                            // Here Analyze gets no entity, so any violation it records cannot
                            // point at a particular motivation.
                            SqlDataExceptionHandlerMotivation processingss = new SqlDataExceptionHandlerMotivation();
                            processingss.Analyze(se, businessResult);
                        }
                    }
                }
            }
        }

        private static string BuildLoadQuery(MotivationFilter motivationFilter)
        {
            // The @-prefixed keywords are kept as written: the text is completed later by
            // SqlQueryService.CompleteQuery, which also receives the table name, key column and
            // threshold.
            string query = @"  @SELECT  PV.Motivation.Id, 
                                                    PV.Motivation.ReferentialMotivationId, 
                                                    PV.Motivation.Name,
                                                    PV.Motivation.IsVisible,
                                                    PV.Motivation.Code,
                                                    PV.Motivation.SiexCode,
                                                    PV.Motivation.FunctionnalRightId
                                           @FROM    PV.Motivation ";

            // Outside sync, DataKind chooses the domain: FromLanlavik reads the shared
            // @LanlavikDomainId rows, FromClient reads the current domain, and All reads both.
            if (motivationFilter.FilterInfoLevels != FilterInfoLevels.Sync)
            {
                if (motivationFilter.DataKind == DataKinds.FromLanlavik)
                {
                    query = query + " @WHERE DomainId = @LanlavikDomainId ";
                }
                else if (motivationFilter.DataKind == DataKinds.FromClient)
                {
                    query = query + " @WHERE DomainId = @DomainId ";
                }
                else if (motivationFilter.DataKind == DataKinds.All)
                {
                    query = query + " @WHERE (DomainId = @DomainId OR DomainId = @LanlavikDomainId) ";
                }

                // Custom narrows the result to the ids the caller passed, and those must arrive as
                // the @MotivationIds table parameter.
                if (motivationFilter.LoadingLevel == LoadingLevel.Custom)
                {
                    query = query + " AND PV.Motivation.Id IN (SELECT Id FROM @MotivationIds) ";
                }
                // At Minimal level, hidden motivations are dropped only when DefaultFilterSettings
                // asks to show only visible items. Without settings, every visibility is returned.
                if (motivationFilter.LoadingLevel == LoadingLevel.Minimal)
                {
                    if (motivationFilter.DefaultFilterSettings != null)
                    {
                        if (motivationFilter.DefaultFilterSettings.DisplayOnlyVisibleInList == true && motivationFilter.FilterInfoLevels != FilterInfoLevels.Sync)
                        {
                            query += " AND PV.Motivation.IsVisible = 1 ";
                        }
                    }
                }
            }
            else if (motivationFilter.SyncFilter != null && motivationFilter.SyncFilter.IdsToLoad != null && motivationFilter.SyncFilter.IdsToLoad.Count > 0)
            {
                // A sync load restricts by id only when IdsToLoad has entries. With an empty or
                // missing list, it reads rows of every domain.
                query = query + " @WHERE PV.Motivation.Id IN (SELECT Id FROM @MotivationIds) ";
            }

            // Only non-sync loads are sorted by Name.
            if (motivationFilter.FilterInfoLevels != FilterInfoLevels.Sync)
            {
                query = query + "@ORDER BY PV.Motivation.Name;";
            }
            // For example, FromClient with Custom gives "... @FROM PV.Motivation @WHERE DomainId =
            // @DomainId AND PV.Motivation.Id IN (SELECT Id FROM @MotivationIds) @ORDER BY
            // PV.Motivation.Name;".
            return query;
        }
        private static void AddLoadParameters(MotivationFilter motivationFilter, List<Guid> ids, SqlCommand loadMotivationsCommand)
        {
            // Ajout des paramètres à la requête de chargement.
            loadMotivationsCommand.Parameters.Clear();
            // Both domain parameters are always added, whichever of them the WHERE clause names,
            // or neither for a sync load.
            loadMotivationsCommand.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
            loadMotivationsCommand.Parameters.Add(SqlQueryService.CreateLanlavikDomainIdParameter("@LanlavikDomainId"));

            if (motivationFilter.FilterInfoLevels != FilterInfoLevels.Sync) // Lors d'un chargement non-sync
            {
                // In the non-sync Custom case the ids come from the caller's list; in a sync load
                // they come from SyncFilter.IdsToLoad instead.
                if (motivationFilter.LoadingLevel == LoadingLevel.Custom)
                {
                    loadMotivationsCommand.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@MotivationIds", ids));
                }
            }
            else // Lors d'un chargement de synchronisation
            {
                // Same condition as the sync branch of BuildLoadQuery, so the id table is added
                // exactly when that branch put the IN clause in the text.
                if (motivationFilter.SyncFilter != null && motivationFilter.SyncFilter.IdsToLoad != null && motivationFilter.SyncFilter.IdsToLoad.Count > 0)
                {
                    loadMotivationsCommand.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@MotivationIds", motivationFilter.SyncFilter.IdsToLoad));
                }

            }
        }

        /// <description>
        /// Chargement des Motivations dans la table PV.Motivation
        /// </description>
        /// <returns>Retourner la collection des Motivations</returns>
        /// <params name="motivationFilter">Filtre de chargement.</params>
        /// <params name="ids">La liste des Ids des Motivations à chargés</params>
        /// <params name="businessResult">Les éventuels erreurs.</params>
        public MotivationCollection LoadMotivations(MotivationFilter motivationFilter, List<Guid> ids, BusinessResult businessResult)
        {
            ParameterHelper.CheckNullParameter(motivationFilter, "motivationFilter");
            // Unlike the write methods, this test checks the Sync bit, so a level that combines
            // Sync with other flags also counts as sync here.
            SyncSqlQueryService.CheckSyncNullParameter((motivationFilter.FilterInfoLevels & FilterInfoLevels.Sync) == FilterInfoLevels.Sync);
            ParameterHelper.CheckNullParameter(motivationFilter.LoadingLevel, "motivationFilter.LoadingLevel");

            // The id list is needed only for a non-sync load above Minimal. It is actually read
            // only at Custom level.
            if (motivationFilter.FilterInfoLevels != FilterInfoLevels.Sync && motivationFilter.LoadingLevel != LoadingLevel.Minimal)
            {
                ParameterHelper.CheckNullParameter(ids, "ids");
            }

            MotivationCollection motivations = null;
            // The threshold stays 0 unless it is fetched below. It is still passed to
            // CompleteQuery and SaveLastEntityId.
            int threshold = 0;

            // The sync action is read once, before any row: with Remove, loaded motivations carry
            // only their Id.
            SyncAction syncAction = SyncSqlQueryService.GetSyncAction();

            // With a null argument, violations go to a local result, so the early returns below
            // still work but the caller cannot read the errors.
            if (businessResult == null)
            {
                businessResult = new BusinessResult();
            }

            using (Connect connect = new Connect())
            {
                 // Open is outside the try, so a failure to connect is not turned into a
                 // violation.
                 connect.Open();
                        
                // The query text is fixed before the threshold is known. The threshold only
                // reaches it through CompleteQuery.
                string query = BuildLoadQuery(motivationFilter);

                try
                {
                    using (SqlCommand loadMotivationsCommand = connect.CreateSqlCommand(query))
                    {
                        // Récupération du seuil correspondant si nécessaire
                        if ((motivationFilter.FilterInfoLevels & FilterInfoLevels.Sync) == FilterInfoLevels.Sync || motivationFilter.RespectThreshold)
                        {
                            // The threshold is fetched when the Sync bit is set or the filter asks
                            // to respect it. Its errors are merged into businessResult.
                            BusinessResult res = new BusinessResult();
                            threshold = ThresholdService.GetThresholdValue(ThresholdConcept.Motivation, connect, res);
                            businessResult.Merge(res);

                            // On any violation, including ones the caller passed in, an empty
                            // collection is returned, not null.
                            if (businessResult.HasViolations())
                            {
                                return motivations = new MotivationCollection();
                            }
                        }

                        // Ajout des paramètres à la requête de chargement.
                        AddLoadParameters(motivationFilter, ids, loadMotivationsCommand);

                        // Complétion de la requête avant exécution
                        SqlQueryService.CompleteQuery(loadMotivationsCommand, "PV.Motivation", "Id", threshold);

                        // The collection is created only after CompleteQuery, so an exception
                        // before this point makes the catch below return null.
                        motivations = new MotivationCollection();
                                
                        using (SqlDataReader dr = loadMotivationsCommand.ExecuteReader())
                        {
                            while (dr.Read())
                            {
                                // A row is kept at a sync level, when the threshold is not
                                // respected, or while fewer than threshold+1 rows are held. With
                                // threshold 100, rows 1 to 101 are kept; reading row 102 finds 101
                                // > 100.
                                if ((motivationFilter.FilterInfoLevels != FilterInfoLevels.Sync && ((motivationFilter != null && !motivationFilter.RespectThreshold) || motivations.Count <= threshold)) || (motivationFilter.FilterInfoLevels & FilterInfoLevels.Sync) == FilterInfoLevels.Sync)
                                {
                                    Common.List.Motivation.Motivation motivation = new Common.List.Motivation.Motivation();
                                    motivation.Id = SyncSqlQueryService.GetEntityId<Guid>(dr, "Id");

                                    // For a Remove sync only the key is needed, so the other
                                    // columns are left at their defaults.
                                    if (syncAction != SyncAction.Remove)
                                    {
                                        motivation.ReferentialId = SqlQueryService.GetGuidFromDataReader(dr, "ReferentialMotivationId");
                                        motivation.Name = SqlQueryService.GetStringFromDataReader(dr, "Name");
                                        motivation.IsVisible = SqlQueryService.GetSmallIntFromDataReader(dr, "IsVisible");
                                        motivation.Code = SqlQueryService.GetStringFromDataReader(dr, "Code");
                                        motivation.SiexCode = SqlQueryService.GetStringFromDataReader(dr, "SiexCode");
                                        motivation.FunctionnalRightId = SqlQueryService.GetNullableIntFromDataReader(dr, "FunctionnalRightId");
                                    }

                                    motivations.Add(motivation);
                                }
                                else if (motivationFilter.FilterInfoLevels != FilterInfoLevels.Sync)
                                {
                                    // Past the threshold, a non-sync load returns null together
                                    // with a HasTooManyItems violation, not a partial list.
                                    motivations = null;
                                    businessResult.Violations.Add(BusinessErrorKindsPV.Rule.HasTooManyItems, BusinessViolationLevel.ReturnToClient);

                                    break;
                                }
                            }

                            // Sauvegarde de la liste des ids restants
                            if (motivationFilter.FilterInfoLevels == FilterInfoLevels.Sync)
                            {
                                // Only at the exact Sync level is the last loaded id saved, with
                                // the threshold, for the next sync pass.
                                SyncSqlQueryService.SaveLastEntityId(motivations, item => item.Id, threshold);
                            }
                        }
                    }
                }
                catch (SqlException se)
                {
                    // The collection returned on error may be null or hold the rows read so far.
                    // Rights filtering is skipped in that case.
                    SqlDataExceptionHandlerMotivation processingss = new SqlDataExceptionHandlerMotivation();
                    processingss.Analyze(se, businessResult);
                    return motivations;
                }
            }

            // Motivations are kept or dropped by their FunctionnalRightId against the functions
            // GetFunctions returns. Errors from that call land in businessResult.
            if(motivationFilter.ApplyRights)
            {
                RightRuleService.FilterEntities(motivations, motivation => motivation.FunctionnalRightId, ComputeRightDalService.GetFunctions(null, businessResult));
            }

            return motivations;
        }

        /// <description>
        /// Modifie une Motivation dans la table PV.Motivation
        /// </description>
        /// <params name="motivationFilter">Filtre la modification. Le FilterInfoLevels doit être distinct de FilterInfoLevels.Sync</params>
        /// <params name="motivations">La liste des Motivations à modifier (in)</params>
        /// <params name="businessResult">Les erreurs (in/out)</params>
        public void UpdateMotivations(MotivationFilter motivationFilter, MotivationCollection motivations, BusinessResult businessResult)
        {
            // The update runs in its own RequiresNew transaction and commits only when no
            // violation is recorded, as AddMotivations does.
            ParameterHelper.CheckNullParameter(motivations, "motivations");
            ParameterHelper.CheckNullParameter(motivationFilter, "MotivationFilter");
            SyncSqlQueryService.CheckSyncNullParameter(motivationFilter.FilterInfoLevels == FilterInfoLevels.Sync);

            if (businessResult == null)
            {
                businessResult = new BusinessResult();
            }

            using (TransactionScope Scope = TransactionScopeHelper.GetNewTransactionScope(System.Transactions.TransactionScopeOption.RequiresNew))
            {
                using (Connect connect = new Connect())
                {
                    connect.Open();

                    // Only the row whose Id and DomainId both match is changed, so motivations of
                    // another domain are never updated through this path.
                    string query = " UPDATE  PV.Motivation \r\n                                                SET " +
                                                        "       Name = @Name, \r\n" +
                                                        "       ReferentialMotivationId = @ReferentialMotivationId, \r\n" +
                                                        "       IsVisible = @IsVisible, \r\n" +
                                                        "       Code = @Code, \r\n" +
                                                        "       SiexCode = @SiexCode, \r\n" +
                                                        "       FunctionnalRightId = @FunctionnalRightId" +
                                                "\r\n                                                WHERE   Id = @MotivationId " +
                                                "\r\n                                                AND     DomainId = @DomainId;";

                    // Null entries are skipped, and the first SqlException stops the loop.
                    foreach (Common.List.Motivation.Motivation motivation in motivations)
                    {
                        if (motivation != null)
                        {
                            try
                            {
                                using (SqlCommand cmd = connect.CreateSqlCommand(query))
                                {
                                    // Add parameters
                                    cmd.Parameters.Clear();
                                    // The domain comes from the helper, not from the motivation,
                                    // so an id from another domain matches no row.
                                    cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                                    cmd.Parameters.Add(SqlQueryService.CreateGuidParameter("@MotivationId", motivation.Id));
                                    cmd.Parameters.Add(SqlQueryService.CreateGuidParameter("@ReferentialMotivationId", motivation.ReferentialId));
                                    cmd.Parameters.Add(SqlQueryService.CreateStringParameter("@Name", motivation.Name, false));
                                    cmd.Parameters.Add(SqlQueryService.CreateIntParameter("@IsVisible", (int)motivation.IsVisible));
                                    cmd.Parameters.Add(SqlQueryService.CreateStringParameter("@Code", motivation.Code, false));
                                    cmd.Parameters.Add(SqlQueryService.CreateStringParameter("@SiexCode", motivation.SiexCode, false));
                                    cmd.Parameters.Add(SqlQueryService.CreateNullableIntParameter("@FunctionnalRightId", motivation.FunctionnalRightId));

                                    SyncSqlQueryService.UseContextInQuery(SyncConcept, cmd);

                                    // ExecuteUpdateQuery receives businessResult, so anything it
                                    // records also blocks the commit below.
                                    SqlQueryService.ExecuteUpdateQuery(cmd, businessResult);
                                }
                            }
                            catch (SqlException sqlException)
                            {
                                // The violation is attached to the motivation that failed. Rows
                                // updated before it are rolled back if the analysis recorded a
                                // violation.
                                SqlDataExceptionHandlerMotivation processingss = new SqlDataExceptionHandlerMotivation();
                                processingss.Analyze(sqlException, motivation, businessResult);

                                break;
                            }
                        }
                    }
                    // The test covers every violation in the result, including any present before
                    // the call.
                    if (!businessResult.HasViolations())
                    {
                        Scope.Complete();
                    }
                }
            }
        }
    }
}
