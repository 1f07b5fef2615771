/*
 * Reads and writes rows of the PV.AnimalCategory table for a domain, using parameterised SQL.
 * Inserts and updates run one row at a time inside their own RequiresNew transaction scope. Each
 * stops at the first SqlException and commits only when the shared BusinessResult is still
 * successful. Loading builds its SQL with GetLoadAnimalCategoriesQuery and binds the matching
 * parameters with LoadAnimalCategoriesSetParameters, so the two must change together;
 * ReadAnimalCategory then maps each row. Deleting hides categories that are still in use and
 * removes the rest, and two helpers check names against the table on a connection the caller
 * supplies.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Transactions;

using Lanlavik.PV.Common;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Sync;

using Lanlavik.Data;
using Lanlavik.Data.Internal;
using Lanlavik.Data.SqlClient;

using Lanlavik.Progiciel.Data;

using Lanlavik.PV.Common.List.AnimalCategory;
using Lanlavik.PV.Core.Fertilizing.AverageLivestock;
using Lanlavik.PV.Common.BusinessFilter;
using Microsoft.Data.SqlClient;
using LanlavikConcept = Lanlavik.PV.Common.Concept;
using Lanlavik.PV.Common.Threshold;
using Lanlavik.PV.Core.Import;

namespace Lanlavik.PV.Core.List.AnimalCategory
{
    using AnimalCategory = Lanlavik.PV.Common.List.AnimalCategory.AnimalCategory;

    /// <summary>
    /// Holds no instance state. Add, Update and Delete each create their own Connect inside a new
    /// transaction scope. LoadAnimalCategories passes null as its session's connection. GetNames
    /// and GetAnimalCategorySameNames run on the ConnectBase they receive.
    /// </summary>
    public class AnimalCategoryDalService
    {
        #region SyncConcept

        public static SyncConcept SyncConcept
        {
            // Passed to SyncSqlQueryService.UseContextInQuery with the insert and update commands
            // and with the delete command of DeleteAnimalCategories.
            get { return SyncConcept.AnimalCategory; }
        }

        #endregion

        /// <summary>
        /// Ajoute des catégories d'animaux qui ont été importées.
        /// </summary>
        /// <param name="animalCategories">Une collection de catégories d'animaux.</param>
        /// <param name="businessResult">Le résultat du métier.</param>
        public static void AddAnimalCategories(AnimalCategoryCollection animalCategories, BusinessResult businessResult)
        {
            // La transaction est indépendante de l'importation du fichier complet
            // on peut continuer à traiter tous les animaux même si une importation échoue
            using (TransactionScope ts = TransactionScopeHelper.GetNewTransactionScope(TransactionScopeOption.RequiresNew))
            {
                // One connection is opened and reused for every insert in the loop. All inserts
                // therefore belong to the same RequiresNew scope and are committed or rolled back
                // together.
                using (Connect connect = new Connect())
                {
                    connect.Open();

                    // Code is not taken from the caller. It is copied from the row whose Id equals
                    // NationalId in the Lanlavik domain. When NationalId is null or has no match
                    // there, the subquery yields NULL.
                    string query = @"INSERT INTO PV.AnimalCategory ( PV.AnimalCategory.Id
                                                                                , PV.AnimalCategory.Name
                                                                                , PV.AnimalCategory.AnimalCategoryKindId
                                                                                , PV.AnimalCategory.LivestockKindId
                                                                                , PV.AnimalCategory.NationalId
                                                                                , PV.AnimalCategory.N
                                                                                , PV.AnimalCategory.NManageable
                                                                                , PV.AnimalCategory.P
                                                                                , PV.AnimalCategory.K
                                                                                , PV.AnimalCategory.LivestockUnit
                                                                                , PV.AnimalCategory.IsNManageableUsed
                                                                                , PV.AnimalCategory.IsLocked
                                                                                , PV.AnimalCategory.IsVisible
                                                                                , PV.AnimalCategory.DomainId
                                                                                , PV.AnimalCategory.Code
                                                                                , PV.AnimalCategory.MilkProduction
                                                                                , PV.AnimalCategory.TotalConcentrate) 
                                                VALUES (    @Id
                                                            , @Name
                                                            , @AnimalCategoryKindId
                                                            , @LivestockKindId
                                                            , @NationalId
                                                            , @N
                                                            , @NManageable
                                                            , @P
                                                            , @K
                                                            , @LivestockUnit
                                                            , @IsNManageableUsed
                                                            , @IsLocked
                                                            , @IsVisible
                                                            , @DomainId
                                                            , (SELECT Code FROM PV.AnimalCategory WHERE Id = @NationalId AND DomainId = @LanlavikDomainId)
                                                            , @MilkProduction
                                                            , @TotalConcentrate);";

                    // Null entries are skipped without any violation. Every other entry gets its
                    // own command built from the shared query text.
                    foreach (AnimalCategory animalCategory in animalCategories)
                    {
                        if (animalCategory == null)
                            continue;

                        try
                        {
                            using (SqlCommand sqlCommand = connect.CreateSqlCommand(query))
                            {
                                sqlCommand.Parameters.Clear();
                                // Every value in the VALUES list has a parameter here except Code,
                                // which the subquery computes from NationalId.
                                sqlCommand.Parameters.Add(SqlQueryService.CreateGuidParameter("@Id", animalCategory.Id));
                                sqlCommand.Parameters.Add(SqlQueryService.CreateStringParameter("@Name", animalCategory.Name));
                                sqlCommand.Parameters.Add(SqlQueryService.CreateIntParameter("@AnimalCategoryKindId", animalCategory.AnimalCategoryKindId));
                                sqlCommand.Parameters.Add(SqlQueryService.CreateIntParameter("@LivestockKindId", animalCategory.LivestockKindId));
                                sqlCommand.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@NationalId", animalCategory.NationalId));
                                sqlCommand.Parameters.Add(SqlQueryService.CreateNullableDecimalParameter("@N", animalCategory.N));
                                sqlCommand.Parameters.Add(SqlQueryService.CreateNullableDecimalParameter("@NManageable", animalCategory.NManageable));
                                sqlCommand.Parameters.Add(SqlQueryService.CreateNullableDecimalParameter("@P", animalCategory.P));
                                sqlCommand.Parameters.Add(SqlQueryService.CreateNullableDecimalParameter("@K", animalCategory.K));
                                sqlCommand.Parameters.Add(SqlQueryService.CreateNullableDecimalParameter("@LivestockUnit", animalCategory.LivestockUnit));
                                sqlCommand.Parameters.Add(SqlQueryService.CreateSmallIntParameter("@IsNManageableUsed", animalCategory.IsNManageableUsed));
                                sqlCommand.Parameters.Add(SqlQueryService.CreateSmallIntParameter("@IsLocked", animalCategory.IsLocked));
                                sqlCommand.Parameters.Add(SqlQueryService.CreateSmallIntParameter("@IsVisible", animalCategory.IsVisible));
                                sqlCommand.Parameters.Add(SqlQueryService.CreateNullableIntParameter("@MilkProduction", animalCategory.MilkProduction));
                                sqlCommand.Parameters.Add(SqlQueryService.CreateNullableDecimalParameter("@TotalConcentrate", animalCategory.TotalConcentrate));
                                // Two domain parameters are needed. @DomainId scopes the new row
                                // to the current domain, and @LanlavikDomainId is used only by the
                                // Code subquery.
                                sqlCommand.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                                sqlCommand.Parameters.Add(SqlQueryService.CreateLanlavikDomainIdParameter("@LanlavikDomainId"));
                                // Called after all parameters are bound and just before the
                                // command runs.
                                SyncSqlQueryService.UseContextInQuery(SyncConcept, sqlCommand);

                                sqlCommand.ExecuteNonQuery();
                            }
                        }
                        catch (SqlException sec)
                        {
                            // The handler analyses the SqlException against this entity and the
                            // shared result. The break then ends the loop, so later entries are
                            // never attempted. Whether the earlier inserts commit depends on
                            // IsSuccess after this analysis.
                            new SqlDataExceptionHandlerAnimalCategory().Analyze(sec, animalCategory, businessResult);
                            break;
                        }
                    }

                    // businessResult comes from the caller, so a violation that was already on it
                    // before this call also keeps the scope from completing. Disposing the scope
                    // without Complete rolls back every insert made in the loop.
                    if (businessResult.IsSuccess)
                    {
                        ts.Complete();
                    }
                }
            }
        }

        /// <summary>
        /// Par définition, si des catégories d'animaux ne sont pas spécifiées alors on ramène tous ceux du domaine.
        /// </summary>
        /// <param name="animalCategoryFilter"> Le filtre de chargement appliqué lors du chargement des domaines. </param>
        /// <param name="ids"> La liste des identifiants de domaines. </param>
        /// <param name="businessResult"> Le résultat du métier </param>
        /// <returns> La collection de domaines. </returns>
        public AnimalCategoryCollection LoadAnimalCategories(AnimalCategoryFilter animalCategoryFilter, List<Guid> ids, BusinessResult businessResult)
        {
            // The ids list is required only when LoadingLevel lacks the All flag. With All, a null
            // ids argument is accepted.
            ParameterHelper.CheckNullParameter(animalCategoryFilter, "animalCategoryFilter");

            if (!animalCategoryFilter.LoadingLevel.HasFlag(LoadingLevel.All))
                ParameterHelper.CheckNullParameter(ids, "ids");

            // The argument is true whenever the Sync bit is set in FilterInfoLevels, whether alone
            // or together with other flags.
            Lanlavik.PV.Common.Sync.SyncSqlQueryService.CheckSyncNullParameter((animalCategoryFilter.FilterInfoLevels & FilterInfoLevels.Sync) == FilterInfoLevels.Sync);

            AnimalCategoryCollection animalCategories = new AnimalCategoryCollection();

            // Read once before the query runs and passed to ReadAnimalCategory for every row. With
            // Remove, each instance carries only its Id.
            SyncAction syncAction = SyncSqlQueryService.GetSyncAction();

            // Stays 0 unless the threshold is fetched below. Both CompleteQuery and the row-limit
            // test in the read loop receive this value.
            int thresholdValue = 0;

            using (DataAccessSession<SqlDataExceptionHandlerAnimalCategory> ds = new DataAccessSession<SqlDataExceptionHandlerAnimalCategory>(null, businessResult))
            {
                // On instancie la commande
                using (DataAccessCommand cmd = ds.CreateSqlCommand(GetLoadAnimalCategoriesQuery(animalCategoryFilter, ids)))
                {
                    if (animalCategoryFilter.FilterInfoLevels.HasFlag(FilterInfoLevels.Sync) || animalCategoryFilter.RespectThreshold)
                    {
                        BusinessResult tempBusinessResult = new BusinessResult();
                        // The threshold is fetched on the session's connection into a separate
                        // BusinessResult, which is merged afterwards. If the merged result fails,
                        // the empty collection is returned and the session is never completed.
                        thresholdValue = ThresholdService.GetThresholdValue(ThresholdConcept.AnimalCategory, ds.Connection, tempBusinessResult);
                        businessResult.Merge(tempBusinessResult);

                        if (!businessResult.IsSuccess)
                        {
                            return animalCategories;
                        }
                    }

                    // Binds the parameters whose names GetLoadAnimalCategoriesQuery put into the
                    // text, using the same filter tests, so every placeholder in the query has a
                    // value.
                    LoadAnimalCategoriesSetParameters(animalCategoryFilter, ids, cmd);

                    // Ajout des paramétres seuil et nombre limite de lignes à charger
                    SqlQueryService.CompleteQuery(cmd, "PV.AnimalCategory", AnimalCategoryColumns.Id, thresholdValue);

                    // On execute la requête et on récupère le résultat
                    using (DataAccessReaderResult reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            // On limite le nombre d'items retournés (et on passe en special thresholdExceeded)
                            // par définition, impossible de dépasser le seuil s'il s'agit d'un filtre Sync.
                            if (animalCategoryFilter.FilterInfoLevels != FilterInfoLevels.Sync && (!animalCategoryFilter.RespectThreshold || animalCategories.Count <= thresholdValue) || animalCategoryFilter.FilterInfoLevels.HasFlag(FilterInfoLevels.Sync))
                            {
                                // A row is added when the Sync flag is set, when RespectThreshold
                                // is false, or while Count is at most thresholdValue. With a
                                // threshold of 100, the list reaches 101 items before the next row
                                // fails the test.
                                animalCategories.Add(ReadAnimalCategory(syncAction, reader));
                            }
                            // On marque le seuil comme atteint
                            else if (animalCategoryFilter.FilterInfoLevels != FilterInfoLevels.Sync)
                            {
                                // Reached only when the Sync flag is absent, RespectThreshold is
                                // set and Count exceeds thresholdValue. The collected items are
                                // dropped and HasTooManyItems is recorded as an error.
                                animalCategories.Clear();
                                businessResult.Violations.Add(BusinessErrorKindsPV.Rule.HasTooManyItems, BusinessViolationLevel.Error);
                            }
                        }

                        if (animalCategoryFilter.FilterInfoLevels == FilterInfoLevels.Sync)
                        {
                            // Only for a filter that is exactly Sync. After the reader is
                            // exhausted, the loaded items, their Id selector and the threshold go
                            // to SaveLastEntityId.
                            SyncSqlQueryService.SaveLastEntityId(animalCategories, item => item.Id, thresholdValue);
                        }
                    }
                }

                // Gestion de la transaction
                if (businessResult.IsSuccess)
                {
                    // Completed only while businessResult is successful, so the HasTooManyItems
                    // error from the read loop also leaves the session uncompleted.
                    ds.Complete();
                }
            }

            return animalCategories;
        }

        /// <summary>
        /// Paramètre les requêtes.
        /// </summary>
        private static void LoadAnimalCategoriesSetParameters(AnimalCategoryFilter animalCategoryFilter, List<Guid> ids, Lanlavik.Data.SqlClient.DataAccessCommand cmd)
        {
            // Outside a pure Sync filter, the id parameters follow LoadingLevel and the domain
            // parameter depends on DataKinds. A pure Sync filter always binds the current domain.
            if (animalCategoryFilter.FilterInfoLevels != FilterInfoLevels.Sync)
            {
                if (animalCategoryFilter.LoadingLevel == LoadingLevel.IdsList)
                {
                    // Bound even when ids is empty. In that case the query text has no @Ids clause
                    // and the whole domain is loaded.
                    cmd.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@Ids", ids));
                }

                if (animalCategoryFilter.LoadingLevel == LoadingLevel.Id)
                {
                    // Only the first id in the list is bound; any further ids are ignored.
                    cmd.Parameters.Add(SqlQueryService.CreateGuidParameter("@Id", ids.FirstOrDefault()));
                }

                // Contexte
                if (animalCategoryFilter.DataKinds == DataKinds.Lanlavik)
                {
                    // With DataKinds.Lanlavik, the name @DomainId is bound to the Lanlavik domain
                    // id. The query's domain filter then returns that domain's rows instead of the
                    // current domain's.
                    cmd.Parameters.Add(SqlQueryService.CreateLanlavikDomainIdParameter("@DomainId"));
                }
                else
                {
                    cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                }
            }
            else
            {
                cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
            }

            // This mirrors the IdsToLoad test in the query builder. @Ids is bound from
            // SyncFilter.IdsToLoad, not from the ids argument.
            if (animalCategoryFilter.FilterInfoLevels.HasFlag(FilterInfoLevels.Sync) && animalCategoryFilter.SyncFilter.IdsToLoad != null && animalCategoryFilter.SyncFilter.IdsToLoad.Any())
            {
                // The list is copied with ToList because CreateGuidTableParameter takes a List of
                // Guid.
                cmd.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@Ids", animalCategoryFilter.SyncFilter.IdsToLoad.ToList()));
            }
        }

        /// <summary>
        /// Convertit une ligne (IDataReader) en AnimalCategory <see cref="AnimalCategory"/> .
        /// </summary>
        /// <param name="syncAction"></param>
        /// <param name="reader"></param>
        /// <returns></returns>
        private static AnimalCategory ReadAnimalCategory(SyncAction syncAction, DataAccessReaderResult reader)
        {
            AnimalCategory instance = new AnimalCategory();

            instance.Id = SyncSqlQueryService.GetEntityId<Guid>(reader, AnimalCategoryColumns.Id);

            // For a Remove sync action only the Id is read, so every other property keeps its
            // default value.
            if (syncAction != SyncAction.Remove)
            {
                instance.Name = SqlQueryService.GetStringFromDataReader(reader, AnimalCategoryColumns.Name);
                // The two kind ids are read as non-nullable int. NationalId and the nutrient and
                // production values may be null.
                instance.AnimalCategoryKindId = reader.GetValue<int>(AnimalCategoryColumns.AnimalCategoryKindId);
                instance.LivestockKindId = reader.GetValue<int>(AnimalCategoryColumns.LivestockKindId);
                instance.NationalId = SqlQueryService.GetNullableGuidFromDataReader(reader, AnimalCategoryColumns.NationalId);

                instance.N = SqlQueryService.GetNullableDecimalFromDataReader(reader, AnimalCategoryColumns.N);
                instance.NManageable = SqlQueryService.GetNullableDecimalFromDataReader(reader, AnimalCategoryColumns.NManageable);
                instance.P = SqlQueryService.GetNullableDecimalFromDataReader(reader, AnimalCategoryColumns.P);
                instance.K = SqlQueryService.GetNullableDecimalFromDataReader(reader, AnimalCategoryColumns.K);
                instance.LivestockUnit = SqlQueryService.GetNullableDecimalFromDataReader(reader, AnimalCategoryColumns.LivestockUnit);

                // The three flags come back as small integers, matching the
                // CreateSmallIntParameter bindings used when they are written.
                instance.IsNManageableUsed = SqlQueryService.GetSmallIntFromDataReader(reader, AnimalCategoryColumns.IsNManageableUsed);
                instance.IsLocked = SqlQueryService.GetSmallIntFromDataReader(reader, AnimalCategoryColumns.IsLocked);
                instance.IsVisible = SqlQueryService.GetSmallIntFromDataReader(reader, AnimalCategoryColumns.IsVisible);

                instance.MilkProduction = SqlQueryService.GetNullableIntFromDataReader(reader, AnimalCategoryColumns.MilkProduction);
                instance.TotalConcentrate = SqlQueryService.GetNullableDecimalFromDataReader(reader, AnimalCategoryColumns.TotalConcentrate);
            }

            return instance;
        }

        /// <summary>
        /// Retourne la query permettant de charger les animaux en fonction des filtres envoyés.
        /// </summary>
        /// <param name="filter"> Le filtre de chargement </param>
        /// <returns> Retourne le string de la requête. </returns>
        public static string GetLoadAnimalCategoriesQuery(AnimalCategoryFilter filter, IEnumerable<Guid> idsToLoad)
        {
            // The selected columns must include every AnimalCategoryColumns value that
            // ReadAnimalCategory reads. The text uses @SELECT, @FROM and @WHERE markers rather
            // than plain keywords, and LoadAnimalCategories passes the command through
            // SqlQueryService.CompleteQuery before running it.
            string query = @"   @SELECT PV.AnimalCategory.Id
                                                    , PV.AnimalCategory.Name
                                                    , PV.AnimalCategory.AnimalCategoryKindId
                                                    , PV.AnimalCategory.LivestockKindId
                                                    , PV.AnimalCategory.NationalId
                                                    , PV.AnimalCategory.N
                                                    , PV.AnimalCategory.NManageable
                                                    , PV.AnimalCategory.P
                                                    , PV.AnimalCategory.K
                                                    , PV.AnimalCategory.LivestockUnit
                                                    , PV.AnimalCategory.IsNManageableUsed
                                                    , PV.AnimalCategory.IsLocked
                                                    , PV.AnimalCategory.IsVisible
                                                    , PV.AnimalCategory.MilkProduction
                                                    , PV.AnimalCategory.TotalConcentrate
                                                @FROM PV.AnimalCategory ";

            // Filtre sur le domaine
            query += " @WHERE PV.AnimalCategory.DomainId = @DomainId";

            // On charge les ids supprimés
            if (filter.FilterInfoLevels.HasFlag(FilterInfoLevels.Sync) && filter.SyncFilter.IdsToLoad != null && filter.SyncFilter.IdsToLoad.Any())
            {
                // Applies whenever the Sync bit is set and SyncFilter.IdsToLoad has items.
                // LoadAnimalCategoriesSetParameters binds @Ids from the same list under the same
                // test.
                query += " AND PV.AnimalCategory.Id IN (SELECT Id FROM @Ids)";
            }

            // For a filter that is exactly Sync, only the domain and IdsToLoad conditions apply.
            // LoadingLevel and DisplayOnlyVisibleInList are then ignored.
            if (filter.FilterInfoLevels != FilterInfoLevels.Sync)
            {
                // Filtre sur le niveau de chargement
                if (filter.LoadingLevel == LoadingLevel.IdsList && idsToLoad != null && idsToLoad.Any())
                {
                    // With an IdsList level and a null or empty id list, no clause is added and
                    // every row of the domain is returned.
                    query += " AND PV.AnimalCategory.Id IN (SELECT Id FROM @Ids)";
                }
                if (filter.LoadingLevel == LoadingLevel.Id)
                {
                    query += " AND PV.AnimalCategory.Id = @Id";
                }

                // Filtre sur le paramètre afficher uniquement les catégories qui ne sont pas invisibles
                if (filter.DisplayOnlyVisibleInList)
                {
                    query += " AND PV.AnimalCategory.IsVisible = 1";
                }
            }

            // Example: a non-Sync filter with LoadingLevel.Id and DisplayOnlyVisibleInList
            // produces the column list, then "@WHERE PV.AnimalCategory.DomainId = @DomainId AND
            // PV.AnimalCategory.Id = @Id AND PV.AnimalCategory.IsVisible = 1;".
            return query += ";";
        }

        /// <summary>
        /// Met à jour des catégories d'animaux.
        /// </summary>
        /// <param name="animalCategories">Une collection de catégories d'animaux.</param>
        /// <param name="businessResult">Le résultat du métier.</param>
        public static void UpdateAnimalCategories(AnimalCategoryCollection animalCategories, BusinessResult businessResult)
        {
            // La transaction est indépendante de l'importation du fichier complet
            using (TransactionScope ts = TransactionScopeHelper.GetNewTransactionScope(TransactionScopeOption.RequiresNew))
            {
                // A single connection serves every category update and the average-livestock
                // updates that follow, all inside the same RequiresNew scope.
                using (Connect connect = new Connect())
                {
                    connect.Open();

                    // MilkProduction and TotalConcentrate are not part of this SET list, so they
                    // keep their stored values. Code is recomputed from the Lanlavik row named by
                    // NationalId on every update.
                    string query = @"UPDATE PV.AnimalCategory 
                                                    SET PV.AnimalCategory.Name = @Name
                                                        , PV.AnimalCategory.AnimalCategoryKindId = @AnimalCategoryKindId
                                                        , PV.AnimalCategory.LivestockKindId = @LivestockKindId
                                                        , PV.AnimalCategory.NationalId = @NationalId
                                                        , PV.AnimalCategory.N = @N
                                                        , PV.AnimalCategory.NManageable = @NManageable
                                                        , PV.AnimalCategory.P = @P
                                                        , PV.AnimalCategory.K = @K
                                                        , PV.AnimalCategory.LivestockUnit = @LivestockUnit
                                                        , PV.AnimalCategory.IsNManageableUsed = @IsNManageableUsed
                                                        , PV.AnimalCategory.IsLocked = @IsLocked
                                                        , PV.AnimalCategory.IsVisible = @IsVisible
                                                        , PV.AnimalCategory.Code = (SELECT PV.AnimalCategory.Code 
                                                                                    FROM PV.AnimalCategory 
                                                                                    WHERE PV.AnimalCategory.Id = @NationalId 
                                                                                    AND DomainId = @LanlavikDomainId)
                                                    WHERE PV.AnimalCategory.DomainId = @DomainId
                                                    AND PV.AnimalCategory.Id = @Id;";


                    // Each non-null entry is updated by Id, limited to the current domain. Null
                    // entries are skipped without a violation.
                    foreach (AnimalCategory animalCategory in animalCategories)
                    {
                        if (animalCategory == null)
                            continue;

                        try
                        {
                            // On instancie la commande
                            using (SqlCommand sqlCommand = connect.CreateSqlCommand(query))
                            {
                                sqlCommand.Parameters.Clear();

                                sqlCommand.Parameters.Add(SqlQueryService.CreateGuidParameter("@Id", animalCategory.Id));
                                sqlCommand.Parameters.Add(SqlQueryService.CreateStringParameter("@Name", animalCategory.Name));
                                sqlCommand.Parameters.Add(SqlQueryService.CreateIntParameter("@AnimalCategoryKindId", animalCategory.AnimalCategoryKindId));
                                sqlCommand.Parameters.Add(SqlQueryService.CreateIntParameter("@LivestockKindId", animalCategory.LivestockKindId));
                                sqlCommand.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@NationalId", animalCategory.NationalId));
                                sqlCommand.Parameters.Add(SqlQueryService.CreateNullableDecimalParameter("@N", animalCategory.N));
                                sqlCommand.Parameters.Add(SqlQueryService.CreateNullableDecimalParameter("@NManageable", animalCategory.NManageable));
                                sqlCommand.Parameters.Add(SqlQueryService.CreateNullableDecimalParameter("@P", animalCategory.P));
                                sqlCommand.Parameters.Add(SqlQueryService.CreateNullableDecimalParameter("@K", animalCategory.K));
                                sqlCommand.Parameters.Add(SqlQueryService.CreateNullableDecimalParameter("@LivestockUnit", animalCategory.LivestockUnit));
                                sqlCommand.Parameters.Add(SqlQueryService.CreateSmallIntParameter("@IsNManageableUsed", animalCategory.IsNManageableUsed));
                                sqlCommand.Parameters.Add(SqlQueryService.CreateSmallIntParameter("@IsLocked", animalCategory.IsLocked));
                                sqlCommand.Parameters.Add(SqlQueryService.CreateSmallIntParameter("@IsVisible", animalCategory.IsVisible));
                                // @DomainId limits the WHERE clause to the current domain.
                                // @LanlavikDomainId only selects the Lanlavik row that supplies
                                // Code.
                                sqlCommand.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                                sqlCommand.Parameters.Add(SqlQueryService.CreateLanlavikDomainIdParameter("@LanlavikDomainId"));
                                SyncSqlQueryService.UseContextInQuery(SyncConcept, sqlCommand);

                                int result = sqlCommand.ExecuteNonQuery();

                                // Zero affected rows means no row with this Id exists in the
                                // current domain. The entity gets a NotExistError and the loop
                                // moves on to the next entry.
                                if (result == 0)
                                {
                                    businessResult.EntitiesRef[animalCategory].Violations.Add(BusinessErrorKindsPV.EntityRef.NotExistError, BusinessViolationLevel.Error, "Common.Message.ErrorEntityNotExist");
                                }
                                else
                                {
                                    // Mise à jour des cheptels moyens liés à la catégorie d'animaux
                                    BusinessResult tempBusinessResult = AverageLivestockDalService.UpdateAverageLikeStocksWithAnimalCat(animalCategory, connect);
                                    // The AverageLivestockDalService update just above ran on the
                                    // same connection and scope, so it commits or rolls back with
                                    // the category rows. Merging its result brings its violations
                                    // into the IsSuccess test below.
                                    businessResult.Merge(tempBusinessResult);
                                }
                            }
                        }
                        catch (SqlException sec)
                        {
                            // As with inserts, the first SqlException is analysed against this
                            // entity and stops the loop, so later entries stay unprocessed.
                            new SqlDataExceptionHandlerAnimalCategory().Analyze(sec, animalCategory, businessResult);
                            break;
                        }
                    }

                    // The category updates and the average-livestock changes commit together.
                    // Otherwise, disposing the scope rolls them all back.
                    if (businessResult.IsSuccess)
                    {
                        ts.Complete();
                    }
                }
            }
        }

        /// <summary>
        /// Supprime la liste des animaux envoyés sinon, supprimer ou non la liste en fonction du filtre envoyé.
        /// </summary>
        /// <param name="animalCategoryFilter">Les différentes informations spécifiques à utiliser pour supprimer un animal.</param>
        /// <param name="animalCategoryIds">La liste des Ids des animaux à supprimer, vide si on veut utiliser le filtre. </param>
        /// <param name="businessResult">Le résultat du métier.</param>
        public void DeleteAnimalCategories(AnimalCategoryFilter animalCategoryFilter, List<Guid> animalCategoryIds, BusinessResult businessResult)
        {
            // Both the id list and the filter must be non-null. The filter is used here only for
            // its Sync bit and does not otherwise narrow the deletion.
            ParameterHelper.CheckNullParameter(animalCategoryIds, "animalCategorieIds");
            ParameterHelper.CheckNullParameter(animalCategoryFilter, "animalCategoryFilter");
            Lanlavik.PV.Common.Sync.SyncSqlQueryService.CheckSyncNullParameter((animalCategoryFilter.FilterInfoLevels & FilterInfoLevels.Sync) == FilterInfoLevels.Sync);

            // A null businessResult is replaced by a local instance, so in that case the caller
            // cannot see the outcome.
            if (businessResult == null)
                businessResult = new BusinessResult();

            // Requete pour supprimer des animaux
            string deleteAnimalCategoriesQuery = string.Empty;
            string setVisibilityFalseAnimalCategoriesQuery = string.Empty;


            /*************AnimalCategory suppression et check d'utilisation ****************/
            if (animalCategoryIds.Any())
            {
                // Nothing happens for an empty id list. Otherwise CheckAnimalCategoryUsed sorts
                // each id into used ids, which are hidden, or unused ids, which are deleted.
                AnimalCategoryRuleService rule = new AnimalCategoryRuleService();
                List<Guid> alreadyUsedIds = new List<Guid>();
                List<Guid> nonUsedIds = new List<Guid>();
                // The checks, the hide, the delete and the association cleanup share one
                // RequiresNew scope. An early return or a caught SqlException leaves the scope
                // uncompleted, which rolls back every change.
                using (TransactionScope scope = TransactionScopeHelper.GetNewTransactionScope(TransactionScopeOption.RequiresNew))
                {
                    using (Connect connect = new Connect())
                    {
                        try
                        {
                            connect.Open();

                            // on commence par vérifier que les catégories d'animaux considérées ne sont pas utilisées
                            BusinessResult animalCategoryBusinessResult;
                            foreach (Guid id in animalCategoryIds)
                            {
                                // A fresh result for each id keeps one category's violations from
                                // affecting how the next one is classified.
                                animalCategoryBusinessResult = new BusinessResult();
                                rule.CheckAnimalCategoryUsed(new AnimalCategory() { Id = id }, connect, animalCategoryBusinessResult);

                                // Example: with ids A and B, where A is in use and B is not, A
                                // goes to alreadyUsedIds and gets a UsingError warning on
                                // businessResult, and B goes to nonUsedIds.
                                if (animalCategoryBusinessResult.HasViolations(BusinessErrorKindsPV.EntityRef.UsingError))
                                {
                                    // Les catégories d'animaux déjà utilisés ne doivent pas être supprimées 
                                    alreadyUsedIds.Add(id);
                                    // Ajout du message d'erreur
                                    businessResult.EntitiesRef[new AnimalCategory() { Id = id }].Violations.Add(BusinessErrorKindsPV.EntityRef.UsingError, BusinessViolationLevel.Warning);
                                }
                                else if (!animalCategoryBusinessResult.HasViolations())
                                {
                                    // Liste d'Ids à disparaitre des listes
                                    nonUsedIds.Add(id);
                                }
                                // Erreur inattendue ou non supportée
                                else
                                {
                                    // Any other violation ends the whole call before any UPDATE or
                                    // DELETE has run, because every id is checked before the
                                    // writes start.
                                    businessResult.Merge(animalCategoryBusinessResult);
                                    return;
                                }
                            }

                            // Mise à jour de la visibilité dans les listes des éléments en utilisation
                            if (!Lanlavik.GuidHelper.IsNullOrEmpty(alreadyUsedIds.FirstOrDefault()))
                            {
                                // Runs when GuidHelper.IsNullOrEmpty does not reject the first
                                // element of alreadyUsedIds. Used categories stay in the table
                                // with IsVisible set to 0, which hides them from loads that set
                                // DisplayOnlyVisibleInList.
                                setVisibilityFalseAnimalCategoriesQuery = @"  UPDATE PV.AnimalCategory 
                                                                            SET PV.AnimalCategory.IsVisible = 0
                                                                            WHERE PV.AnimalCategory.Id IN (SELECT Id FROM @AnimalCategoryIds) 
                                                                            AND PV.AnimalCategory.DomainId = @DomainId;";

                                using (SqlCommand sqlCommandSetVisibilityFalse = connect.CreateSqlCommand(setVisibilityFalseAnimalCategoriesQuery))
                                {
                                    sqlCommandSetVisibilityFalse.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                                    sqlCommandSetVisibilityFalse.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@AnimalCategoryIds", alreadyUsedIds));
                                    sqlCommandSetVisibilityFalse.ExecuteNonQuery();
                                }
                            }

                            // Suppression des éléments non utilisés
                            if (!Lanlavik.GuidHelper.IsNullOrEmpty(nonUsedIds.FirstOrDefault()))
                            {
                                // Only the unused ids are deleted, and only within the current
                                // domain. Unlike the visibility update, this command is passed to
                                // UseContextInQuery.
                                deleteAnimalCategoriesQuery = @"    DELETE PV.AnimalCategory 
                                                                    FROM PV.AnimalCategory
                                                                    WHERE PV.AnimalCategory.Id IN (SELECT Id FROM @AnimalCategoryIds) 
                                                                    AND DomainId = @DomainId;";

                                using (SqlCommand sqlCommandDeleteAnimals = connect.CreateSqlCommand(deleteAnimalCategoriesQuery))
                                {
                                    sqlCommandDeleteAnimals.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                                    sqlCommandDeleteAnimals.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@AnimalCategoryIds", nonUsedIds));
                                    SyncSqlQueryService.UseContextInQuery(SyncConcept, sqlCommandDeleteAnimals);
                                    sqlCommandDeleteAnimals.ExecuteNonQuery();
                                }
                            }

                            // on finit par supprimer les associations
                            BusinessResult importDeleteBusinessResult = new BusinessResult();
                            // Import associations are removed only for nonUsedIds, so hidden
                            // categories keep theirs. This call runs even when nonUsedIds is
                            // empty.
                            IEDalService.DeleteAssociations(DeleteMode.FromBusinessIds, nonUsedIds, LanlavikConcept.AnimalCategory, connect, importDeleteBusinessResult);
                            businessResult.Merge(importDeleteBusinessResult);

                            // si pas d'erreurs OU pas d'erreurs autres qu'utilisées par ailleurs
                            if (businessResult.AllViolationsExcept(BusinessErrorKindsPV.EntityRef.UsingError) == null || !businessResult.AllViolationsExcept(BusinessErrorKindsPV.EntityRef.UsingError).Any())
                            {
                                // The scope commits when businessResult holds no violation other
                                // than UsingError. The UsingError warnings for hidden categories
                                // therefore do not stop the unused ones from being deleted.
                                scope.Complete(); // si tout est ok, on valide les suppressions
                            }
                        }
                        catch (SqlException sec)
                        {
                            // The SqlException is recorded on businessResult without an entity.
                            // Returning before Complete rolls the scope back.
                            new SqlDataExceptionHandlerAnimalCategory().Analyze(sec, businessResult);
                            return;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Récupère la liste des noms des animaux.
        /// </summary>
        /// <param name="connect"></param>
        /// <returns></returns>
        public static BusinessResult<HashSet<string>> GetNames(ConnectBase connect)
        {
            // The names of the current domain are collected into a HashSet, so a name shared by
            // several rows appears only once.
            BusinessResult<HashSet<string>> result = new BusinessResult<HashSet<string>>();

            // The session runs on the caller's connection and receives result, whose IsSuccess
            // decides below whether the session is completed.
            using (DataAccessSession<SqlDataExceptionHandlerAnimalCategory> dataAccessSession = new DataAccessSession<SqlDataExceptionHandlerAnimalCategory>(connect, result))
            {
                string query = @"SELECT AC.Name FROM PV.AnimalCategory AC WHERE AC.DomainId = @DomainId";

                using (DataAccessCommand sqlCommand = dataAccessSession.CreateSqlCommand(query))
                {
                    sqlCommand.Parameters.Add(SqlQueryService.CreateDomainIdParameter());

                    using (DataAccessReaderResult reader = sqlCommand.ExecuteReader())
                    {
                        result.Value = new HashSet<string>();

                        while (reader.Read())
                        {
                            result.Value.Add(reader.GetStringValue("Name"));
                        }
                    }
                }

                // The session is completed only when result is still successful.
                if (result.IsSuccess)
                {
                    dataAccessSession.Complete();
                }
            }

            return result;
        }

        /// <summary>
        /// Vérifie qu'il n'existe pas déjà des catégories d'animaux qui ont le même nom.
        /// </summary>
        /// <param name="animalCategories">La liste des catégories d'animaux à tester.</param>
        /// <param name="connect">La connexion modélisant l'ouverture d'une connexion à la BD.</param>
        /// <returns>Un businessResult qui ne contient pas d'erreur mais dont la liste content les catégorie d'animaux du même nom.</returns>
        public static BusinessResult<List<AnimalCategory>> GetAnimalCategorySameNames(IEnumerable<AnimalCategory> animalCategories, ConnectBase connect)
        {
            // Value starts as an empty list, so callers get an empty list rather than null when
            // the input is empty or nothing clashes.
            BusinessResult<List<AnimalCategory>> result = new BusinessResult<List<AnimalCategory>>() { Value = new List<AnimalCategory>() };

            // The batch returns 0 when another row of the domain, with a different Id, already has
            // this name, and 1 otherwise. Excluding the row's own Id lets an existing category
            // keep its own name when it is checked again.
            string query = @"   IF EXISTS ( SELECT 1
                                            FROM PV.AnimalCategory AC
                                            WHERE AC.Name = @Name
                                            AND AC.Id <> @Id 
                                            AND AC.DomainId = @DomainId)
                                    SELECT 0
                                ELSE
                                    SELECT 1; ";

            using (DataAccessSession<SqlDataExceptionHandlerAnimalCategory> dataAccessSession = new DataAccessSession<SqlDataExceptionHandlerAnimalCategory>(connect, result))
            {
                foreach (AnimalCategory animalCategory in animalCategories)
                {
                    // One query runs per category, and each compares only against stored rows. Two
                    // unsaved entries with the same name are not compared with each other.
                    using (DataAccessCommand sqlCommand = dataAccessSession.CreateSqlCommand(query))
                    {
                        // The domain id is bound with SetParam from GetCurrentDomainId instead of
                        // through CreateDomainIdParameter.
                        sqlCommand.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());
                        sqlCommand.SetParam("@Id", animalCategory.Id);
                        sqlCommand.SetParam("@Name", animalCategory.Name);

                        using (DataAccessScalarResult reader = sqlCommand.ExecuteScalar())
                        {
                            // Example: a new category named like a stored one returns 0 and is
                            // added to the list. A category whose name is unique in the domain
                            // returns 1 and is left out.
                            if (reader.CommandResultAsInt.Value == 0)
                            {
                                result.Value.Add(animalCategory);
                            }
                        }
                    }
                }

                // The session is completed only while result is successful; otherwise the
                // collected list is still returned.
                if (result.IsSuccess)
                {
                    dataAccessSession.Complete();
                }
            }

            return result;
        }
    }
}
