/*
 * Reads and writes supply rows for the current domain, together with the rows that hang off them:
 * risk phrases, safety phrases, toxicities, action quantities, effluent stock, supply entries,
 * stock and price data. SQL errors do not escape; they are turned into BusinessResult violations.
 * Each write opens a TransactionScope and calls Complete only when the accumulated result is
 * clean, so a recorded violation rolls that unit of work back. Three static properties read the
 * ambient synchronization context; during pro syncs they make inserts, updates and deletes also
 * reach locked supplies whose NationalSupplyId points at the supply being changed. UpdateSupplies
 * first rescales quantities for unit changes and invalidates stock, price and economic data, then
 * rewrites each supply and replaces its phrases and toxicities. Loading builds one SELECT with
 * optional joins and folds the multiplied rows back into one Supply per id.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using Microsoft.Data.SqlClient;
using System.Transactions;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Sync;
using Lanlavik.PV.Common.Supply;
using Lanlavik.PV.Common.Third.MergeFarmGroup;
using Lanlavik.PV.Core.Import;
using Lanlavik.PV.Core.List.SupplyBatchNumber;
using Lanlavik.PV.Core.Economic.Supply;
using Lanlavik.Data;
using Lanlavik.Progiciel.Data;
using Lanlavik.Data.SqlClient;
using Lanlavik.PV.Engine.Economic.Stock;
using Lanlavik.PV.Engine.Economic;
using Lanlavik.PV.Core.Tfi.Invalidater;

namespace Lanlavik.PV.Core.Supply
{
    /// <summary>
    /// Classe de service d'accès aux données pour les intrants.
    /// </summary>
    public class SupplyDalService
    {
        #region PROPERTIES

        /// <summary>
        /// Allow to manage the behavior in waiting the type of synchronization
        /// </summary>
        public SyncConcept SyncConcept { get; set; }

        /// <summary>
        /// Requête SQL qui est à prendre en compte dans le cas d'un update d'un supply qui a été importé de façon pro.
        /// Permet de mettre à jour les autres supply locked de cette fermes qui sont en lien avec le supply envoyé dans la requette.
        /// </summary>
        public static bool NeedUpdateLockedUserData
        {
            // The value is computed on every read from SyncSqlQueryService.CurrentSyncContext, so
            // it follows the ambient sync and should not be cached. It is true only for a
            // SynchronizationProFree or SynchronizationProTFI task. When it is true,
            // UpdateSupplies, AddRiskPhrases, AddSafetyPhrases, AddToxicities, the three phrase
            // and toxicity deletes, and UnlockUserDataSupplies each extend their SQL to cover
            // locked supplies whose NationalSupplyId equals the id being written.
            get
            {
                // The null and empty checks come first so the && stops before SynchronizationCode
                // is handed to EnumValueOf. A null context or an empty code therefore gives false
                // without parsing. The code is parsed again for each of the two comparisons.
                return (SyncSqlQueryService.CurrentSyncContext != null &&
                        !string.IsNullOrEmpty(SyncSqlQueryService.CurrentSyncContext.SynchronizationCode) &&
                        (EnumHelperPV.EnumValueOf<TaskPVKind>(SyncSqlQueryService.CurrentSyncContext.SynchronizationCode) == TaskPVKind.SynchronizationProFree ||
                         EnumHelperPV.EnumValueOf<TaskPVKind>(SyncSqlQueryService.CurrentSyncContext.SynchronizationCode) == TaskPVKind.SynchronizationProTFI));
            }
        }

        /// <summary>
        /// Requête SQL qui est à prendre en compte dans le cas d'une supression d'un supply qui avait été importé de façon pro.
        /// Permet de supprimer les autres supploies locked dans les fermes et qui sont en lien avec le supply envoyé dans la requette.
        /// </summary>
        public static bool NeedDeleteLockedUserData
        {
            // True only when the task is SynchronizationSuperUserAwayUser and the context's
            // DataKind is Professional. DeleteRiskPhrases, DeleteSafetyPhrases and
            // DeleteToxicities treat it like NeedUpdateLockedUserData and also clear the rows of
            // linked locked supplies. The insert helpers do not look at it, so under this flag
            // additions stay limited to the supply itself.
            get
            {
                return (SyncSqlQueryService.CurrentSyncContext != null &&
                        !string.IsNullOrEmpty(SyncSqlQueryService.CurrentSyncContext.SynchronizationCode) &&
                        (EnumHelperPV.EnumValueOf<TaskPVKind>(SyncSqlQueryService.CurrentSyncContext.SynchronizationCode) == TaskPVKind.SynchronizationSuperUserAwayUser &&
                         SyncSqlQueryService.CurrentSyncContext.DataKind == DataKinds.Professional));
            }
        }

        /// <summary>
        /// Vérifie si de la synchronisation référentiel est en cours
        /// </summary>
        public static bool InReferentialSynchronization
        {
            // Uses the same null and empty guards, then accepts any of the four listed task kinds.
            // No method of this class reads it; it is exposed for callers that need to know
            // whether one of these synchronizations is running.
            get
            {
                return (SyncSqlQueryService.CurrentSyncContext != null &&
                        !string.IsNullOrEmpty(SyncSqlQueryService.CurrentSyncContext.SynchronizationCode) &&
                        (EnumHelperPV.EnumValueOf<TaskPVKind>(SyncSqlQueryService.CurrentSyncContext.SynchronizationCode) == TaskPVKind.SynchronizationUserAway ||
                         EnumHelperPV.EnumValueOf<TaskPVKind>(SyncSqlQueryService.CurrentSyncContext.SynchronizationCode) == TaskPVKind.SynchronizationProFree ||
                         EnumHelperPV.EnumValueOf<TaskPVKind>(SyncSqlQueryService.CurrentSyncContext.SynchronizationCode) == TaskPVKind.SynchronizationProTFI ||
                         EnumHelperPV.EnumValueOf<TaskPVKind>(SyncSqlQueryService.CurrentSyncContext.SynchronizationCode) == TaskPVKind.SynchronizationReferentialUpdate));
            }
        }

        #endregion

        #region PUBLIC METHODS

        /// <summary>
        /// Constructeur par défaut pour la classe
        /// </summary>
        public SupplyDalService()
        {
        }


        /// <summary>
        /// Constructeur pour la classe avec SyncConcept optionnel
        /// </summary>
        /// <param name="syncConcept"></param>
        public SupplyDalService(SyncConcept syncConcept)
        {
            // SyncConcept is read only by UnlockUserDataSupplies, which passes it to
            // SyncSqlQueryService.UseContextInQuery. Every other method behaves the same whichever
            // constructor built the instance.
            SyncConcept = syncConcept;
        }

        /// <summary>
        /// Persiste un ensemble de Supply en base.
        /// </summary>
        /// <param name="supplies">L'ensemble de Supply à persister</param>
        /// <param name="connect">Connexion à la base de donnée locale</param>
        /// <returns></returns>
        public BusinessResult AddSupplies(SupplyCollection supplies, Connect connect)
        {

            // Both arguments are checked before any scope or connection is opened. An empty
            // collection passes the check; the loop then does nothing and an empty result is
            // returned.
            ParameterHelper.CheckNullParameter(supplies, "supplies");
            ParameterHelper.CheckNullParameter(connect, "connect");

            // br collects the outcome for the whole batch. brt receives the per-call results of
            // the phrase helpers before they are merged into br.
            BusinessResult br = new BusinessResult();
            BusinessResult brt;

            // One row per supply in PV.Supply. @DomainId is not one of the supply's own fields;
            // CreateDomainIdParameter supplies it, so every row lands in the current domain.
            const string supplyQueryText = @" INSERT INTO PV.Supply (Id, Name, ImageId, Code, DomainId, NationalSupplyId, UnitId, SupplyKindId, Comment, IsVisible, IsLocked, CodeII, IsMainProduct, PurchaseUnitConversion, PurchaseUnitId) 
                            VALUES (@SupplyId, @Name, @ImageId , @Code, @DomainId, @NationalSupplyId, @UnitId, @SupplyKindId, @Comment, @IsVisible, @IsLocked, @CodeII, @IsMainProduct, @PurchaseUnitConversion, @PurchaseUnitId);";

            // One row per toxicity flag selected on the supply. The statement is executed once for
            // each flag returned by GetAllSelectedItems.
            const string toxicityQueryText = @" INSERT INTO PV.Supply_Toxicity (SupplyId, ToxicityId, DomainId) VALUES (@SupplyId, @ToxicityId, @DomainId);";

            // On parcoure chaque supply
            foreach (Lanlavik.PV.Common.Supply.Supply supply in supplies)
            {
                // Null entries are skipped silently. They get no scope and add nothing to br.
                if (supply != null)
                {
                    // Each supply gets its own scope. A failure therefore rolls back only that
                    // supply's rows, together with anything done earlier in the same scope, and
                    // leaves supplies committed in earlier iterations as they are. The scope
                    // option comes from DalHelper.GetTransactionScopeOption(connect).
                    using (TransactionScope ts = TransactionScopeHelper.GetNewTransactionScope(DalHelper.GetTransactionScopeOption(connect)))
                    {

                        // connectLocal is obtained inside the scope and released in the finally
                        // block below through DisposeConnectLocal(connectLocal, connect). Both
                        // arguments are passed so the helper can compare the local connection with
                        // the caller's.
                        Connect connectLocal = DalHelper.GetConnectLocal(connect);

                        try
                        {
                            // add the SQL command properties
                            using (SqlCommand sqlCommandSupply = connectLocal.CreateSqlCommand(supplyQueryText))
                            {
                                // The Clear is made on a freshly created command, so it has
                                // nothing to remove. Parameters are then added in the order the
                                // INSERT lists its columns, which makes a missing column easy to
                                // spot.
                                sqlCommandSupply.Parameters.Clear();
                                sqlCommandSupply.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                                sqlCommandSupply.Parameters.Add(SqlQueryService.CreateGuidParameter("@SupplyId", supply.Id));
                                sqlCommandSupply.Parameters.Add(SqlQueryService.CreateStringParameter("@Name", supply.SupplyDescription.Name, false));
                                sqlCommandSupply.Parameters.Add(SqlQueryService.CreateGuidParameter("@ImageId", supply.SupplyDescription.ImageId));

                                sqlCommandSupply.Parameters.Add(SqlQueryService.CreateStringParameter("@Code", supply.SupplyDescription.Code, false));
                                // lorsque l'intrant ne provient pas du réferentiel on doit mettre null pour ne pas avoir d’ambiguité
                                if (GuidHelper.IsNullOrEmpty(supply.SupplyDescription.ReferentialSupplyId))
                                {
                                    // This writes back into the caller's Supply object. An empty
                                    // Guid becomes null, so the row stores NULL in
                                    // NationalSupplyId instead of an all-zero id, and the caller
                                    // sees the change after the call. The update path applies the
                                    // same rule before writing.
                                    supply.SupplyDescription.ReferentialSupplyId = null;
                                }
                                sqlCommandSupply.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@NationalSupplyId", supply.SupplyDescription.ReferentialSupplyId));
                                sqlCommandSupply.Parameters.Add(SqlQueryService.CreateGuidParameter("@UnitId", supply.SupplyDescription.UnitId));
                                sqlCommandSupply.Parameters.Add(SqlQueryService.CreateIntParameter("@SupplyKindId", supply.SupplyDescription.SupplyKindId));
                                sqlCommandSupply.Parameters.Add(SqlQueryService.CreateStringParameter("@Comment", supply.SupplyDescription.Comment, false));
                                // The flag properties are cast to int for the parameter. The
                                // reader maps these columns back with GetSmallIntFromDataReader.
                                sqlCommandSupply.Parameters.Add(SqlQueryService.CreateIntParameter("@IsVisible", (int)supply.SupplyDescription.IsVisible));
                                sqlCommandSupply.Parameters.Add(SqlQueryService.CreateIntParameter("@IsLocked", (int)supply.SupplyDescription.IsLocked));
                                sqlCommandSupply.Parameters.Add(SqlQueryService.CreateStringParameter("@CodeII", supply.SupplyDescription.CodeII, false));
                                sqlCommandSupply.Parameters.Add(SqlQueryService.CreateIntParameter("@IsMainProduct", (int)supply.SupplyDescription.IsMainProduct));
                                sqlCommandSupply.Parameters.Add(SqlQueryService.CreateNullableDecimalParameter("@PurchaseUnitConversion", supply.SupplyDescription.PurchaseUnitConversion));
                                sqlCommandSupply.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@PurchaseUnitId", supply.SupplyDescription.PurchaseUnitId));
                                // Call to the Stored Procedure to execute the command
                                sqlCommandSupply.ExecuteNonQuery();
                            }

                            // Phrases are added only when the description exists and a list has at
                            // least one item. They go through connectLocal, so the phrase helpers'
                            // own Required scopes join the one opened above.
                            if (supply.RiskAndSafetyPhrasesDescription != null)
                            {
                                //Ajout des risques et des sécurités
                                if (supply.RiskAndSafetyPhrasesDescription.RiskPhrases != null &&
                                    supply.RiskAndSafetyPhrasesDescription.RiskPhrases.Count > 0)
                                {
                                    // AddRiskPhrases receives only the ids. Ids of 0 or less are
                                    // skipped inside the helper, and its violations reach this
                                    // supply's scope through br.
                                    brt = AddRiskPhrases(supply.Id,
                                                         supply.RiskAndSafetyPhrasesDescription.RiskPhrases.Select(
                                                             item => item.Id).ToList(), connectLocal);
                                    br.Merge(brt);
                                }

                                if (supply.RiskAndSafetyPhrasesDescription.SafetyPhrases != null &&
                                    supply.RiskAndSafetyPhrasesDescription.SafetyPhrases.Count > 0)
                                {
                                    brt = AddSafetyPhrases(supply.Id,
                                                           supply.RiskAndSafetyPhrasesDescription.SafetyPhrases.Select(
                                                               item => item.Id).ToList(), connectLocal);
                                    br.Merge(brt);
                                }
                            }

                            // The toxicity rows are written inline rather than through
                            // AddToxicities. Under NeedUpdateLockedUserData they therefore get no
                            // extra statement for linked locked supplies.
                            if (supply.ToxicityDescription != null)
                            {
                                // Add toxicity information
                                foreach (Toxicities toxicity in EnumHelperPV.GetAllSelectedItems<Toxicities>(supply.ToxicityDescription.Toxicities))
                                {
                                    // A new command is created for each flag. Each gets @DomainId,
                                    // @SupplyId and the flag's int value as @ToxicityId.
                                    using (SqlCommand sqlCommandEnvironmentalFootprintProduct = connectLocal.CreateSqlCommand(toxicityQueryText))
                                    {
                                        sqlCommandEnvironmentalFootprintProduct.Parameters.Clear();
                                        sqlCommandEnvironmentalFootprintProduct.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                                        sqlCommandEnvironmentalFootprintProduct.Parameters.Add(SqlQueryService.CreateGuidParameter("@SupplyId", supply.Id));
                                        sqlCommandEnvironmentalFootprintProduct.Parameters.Add(SqlQueryService.CreateIntParameter("@ToxicityId", (int)toxicity));
                                        // Call to the Stored Procedure to execute the command
                                        sqlCommandEnvironmentalFootprintProduct.ExecuteNonQuery();
                                    }
                                }
                            }
                        }
                        catch (SqlException e)
                        {
                            // The handler turns the SQL error into violations on br and is given
                            // the supply so it can name it.
                            SqlDataExceptionHandlerSupply sqlDataExceptionHandlerSupply = new SqlDataExceptionHandlerSupply();
                            sqlDataExceptionHandlerSupply.Analyze(e, supply, br);
                            // The break leaves the foreach. The supplies after the failing one are
                            // never attempted. The finally still releases the connection, and the
                            // scope is disposed without Complete, which rolls back this supply's
                            // insert.
                            break;
                        }
                        finally
                        {
                            // Runs on success and on error alike. The connection is given back
                            // before Complete is decided.
                            DalHelper.DisposeConnectLocal(connectLocal, connect);
                        }

                        // Complète la transaction si pas d'erreur de cohérence
                        if (!br.HasViolations())
                        {
                            // br accumulates across the whole loop. A violation merged from an
                            // earlier supply therefore also keeps every later supply's scope from
                            // completing, and those inserts roll back as well.
                            ts.Complete();
                        }

                    }
                }
            }

            // The result may hold violations even though no exception reached the caller. Callers
            // must inspect br to know whether the supplies were stored.
            return br;
        }

        /// <summary>
        /// Supprime des Supply en bd
        /// </summary>
        /// <param name="supplyIds">Liste des Id des supply à supprimer</param>
        /// <param name="connect">Connexion à la base de donnée locale</param>
        public BusinessResult DeleteSupplies(List<Guid> supplyIds, Connect connect)
        {
            // Both arguments must be non-null. An empty list skips all the work below and returns
            // an empty result.
            ParameterHelper.CheckNullParameter(supplyIds, "supplyIds");
            ParameterHelper.CheckNullParameter(connect, "connect");

            BusinessResult br = new BusinessResult();
            BusinessResult brt;
            string queryText;
            Connect connectLocal = null;

            // The guard matters because the table-valued @Ids parameter would otherwise be built
            // from an empty list.
            if (supplyIds.Count > 0)
            {
                // A single scope covers every deletion for the whole list. Either all of them
                // commit or none does.
                using (TransactionScope ts = TransactionScopeHelper.GetNewTransactionScope(DalHelper.GetTransactionScopeOption(connect)))
                {
                    // connectLocal is used for the batch-number, phrase, toxicity and supply
                    // deletes. The stock, price and association calls further down receive the
                    // caller's connect instead.
                    connectLocal = DalHelper.GetConnectLocal(connect);

                    try
                    {
                        //Suppression des lots de numeros
                        brt = SupplyBatchNumberDalService.DeleteFromSupplyIds(supplyIds, connectLocal);
                        // Rows are removed in a fixed order: batch numbers, phrases, toxicities,
                        // stock, prices, the PV.Supply rows, then associations. Every table that
                        // holds a SupplyId is cleared before the supply row itself goes.
                        br.Merge(brt);

                        //Suppression des Phrases de risques
                        brt = DeleteRiskPhrases(supplyIds, connectLocal);
                        // DeleteRiskPhrases also clears phrases of linked locked supplies when
                        // either sync flag is on. The safety-phrase and toxicity deletes behave
                        // the same way, while the inline toxicity delete below does not.
                        br.Merge(brt);

                        //Suppression des Phrases de sécurité
                        brt = DeleteSafetyPhrases(supplyIds, connectLocal);
                        br.Merge(brt);

                        //Suppression dans la table Supply_Toxicity
                        string querySupplyToxicityDelete = @" DELETE FROM PV.Supply_Toxicity
                                       WHERE SupplyId IN (SELECT Id FROM @Ids) and (DomainId = @DomainId);";

                        // This delete filters on the current domain only. It has no extra
                        // statement for linked locked supplies.
                        using (SqlCommand sqlCommand = connectLocal.CreateSqlCommand(querySupplyToxicityDelete))
                        {
                            sqlCommand.Parameters.Clear();
                            sqlCommand.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                            // The whole id list travels as one table-valued parameter, so one
                            // statement covers the list whatever its length.
                            sqlCommand.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@Ids", supplyIds));
                            sqlCommand.ExecuteNonQuery();
                        }

                        // Delete stock informations
                        br.Merge(StockPriceSupplyDalService.DeleteStockSuppliesFromSupply(connect, supplyIds));

                        // Delete supply price information
                        br.Merge(StockPriceSupplyDalService.DeleteSupplyPricesFromConcept(supplyIds, "SupplyId", connect));

                        //Suppression des supply
                        queryText = @"DELETE PV.Supply 
                                                        FROM PV.Supply 
                                                        WHERE PV.Supply.Id IN (SELECT Id FROM @supplyIds) 
                                                        AND DomainId = @DomainId;";

                        // The PV.Supply rows are deleted only after every dependent table above
                        // has been cleared within the same scope.
                        using (SqlCommand sqlCommand = connectLocal.CreateSqlCommand(queryText))
                        {
                            sqlCommand.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                            sqlCommand.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@supplyIds", supplyIds));
                            sqlCommand.ExecuteNonQuery();
                        }

                        //Supprime les associations.
                        brt = new BusinessResult();
                        // DeleteAssociations reports into a fresh brt, which is merged into br on
                        // the next line.
                        IEDalService.DeleteAssociations(DeleteMode.FromBusinessIds, supplyIds, Concept.Supply,
                                                        connect, brt);
                        // Violations of kind EntityRef.UsingError do not block Complete; any other
                        // kind rolls back the whole deletion. So a supply still referenced
                        // elsewhere can be reported as in use while its deletion is still
                        // committed.
                        br.Merge(brt);
                        // Ignore usage errors
                        if (br.AllViolationsExcept(BusinessErrorKindsPV.EntityRef.UsingError).Count == 0) ts.Complete();
                    }
                    catch (SqlException e)
                    {
                        // On an SQL error br records the violation and Complete is never reached,
                        // so the scope rolls back. This overload is not given a supply, unlike the
                        // one used by the add and update paths.
                        SqlDataExceptionHandlerSupply sqlDataExceptionHandlerSupply = new SqlDataExceptionHandlerSupply();
                        sqlDataExceptionHandlerSupply.Analyze(e, br);
                    }
                    finally
                    {
                        // DisposeConnectLocal receives connectLocal, which stays null only if
                        // GetConnectLocal threw before the assignment.
                        DalHelper.DisposeConnectLocal(connectLocal, connect);
                    }
                }
            }
            // An empty id list returns an empty, successful result.
            return br;
        }

        /// <summary>
        /// Modifie les Ids d'unité des intrants d'un ensemble de supply + les tables liées pour prendre en compte les conversions.
        /// </summary>
        /// <param name="supplies">Ensemble des supply à mettre à jour</param>
        /// <param name="connect">Connexion à la base de donnée locale</param>
        /// <returns></returns>
        private static BusinessResult UpdateUnitSupplies(SupplyCollection supplies, Connect connect)
        {

            // Called only from UpdateSupplies, and before the PV.Supply rows are rewritten. The
            // conversion queries compare the unit stored in the database with the unit on the
            // object. Once the row has been updated the two would match, no conversion would be
            // found, and no quantity would be rescaled.
            ParameterHelper.CheckNullParameter(supplies, "supplies");
            ParameterHelper.CheckNullParameter(connect, "connect");

            BusinessResult br = new BusinessResult();
            BusinessResult brt;
            // currentConversion is declared outside the loop and is not reset at the start of each
            // supply, unlike currentPurchaseConversion. newConversion and newPurchaseConversion
            // also carry their last value from one supply to the next.
            decimal? currentConversion = null;
            decimal newConversion = 0;


            // Reset to null for each supply before its query runs, so a supply without a purchase
            // unit never reuses the previous supply's value.
            decimal? currentPurchaseConversion = null;
            decimal newPurchaseConversion = 0;

            Connect connectLocal = null;


            // Returns the stored unit's Conversion only when the stored unit differs from @unitId
            // in id, in UnitKindCode and in Conversion. Otherwise no row comes back, ExecuteScalar
            // returns null, and no rescaling happens for that supply.
            const string currentConversionQueryText = @"SELECT PV.Unit.Conversion
                                        FROM PV.Supply INNER JOIN PV.Unit ON PV.Supply.UnitId = PV.Unit.Id
                                        WHERE   PV.Supply.Id = @supplyId AND
                                                PV.Unit.UnitKindCode <> (SELECT PV.Unit.UnitKindCode FROM PV.Unit WHERE PV.Unit.Id = @unitId) AND
                                                PV.Supply.UnitId <> @unitId AND
                                                PV.Unit.Conversion <> (SELECT PV.Unit.Conversion FROM PV.Unit WHERE PV.Unit.Id = @unitId) AND
                                                PV.Supply.DomainId = @DomainId;";

            // The same test applied to PurchaseUnitId. It yields the old purchase-unit conversion
            // only when the purchase unit really changes kind and conversion.
            const string currentPurchaseConversionQueryText = @"  SELECT PV.Unit.Conversion
                                                        FROM PV.Supply 
                                                        INNER JOIN PV.Unit ON PV.Supply.PurchaseUnitId = PV.Unit.Id
                                                        WHERE PV.Supply.DomainId = @DomainId
                                                        AND PV.Supply.Id = @supplyId 
                                                        AND PV.Unit.UnitKindCode <> (SELECT PV.Unit.UnitKindCode FROM PV.Unit WHERE PV.Unit.Id = @unitId) 
                                                        AND PV.Supply.PurchaseUnitId <> @unitId 
                                                        AND PV.Unit.Conversion <> (SELECT PV.Unit.Conversion FROM PV.Unit WHERE PV.Unit.Id = @unitId);";

            // Reads the conversion factor of the unit the supply is moving to.
            const string newConversionQueryText = @"  SELECT Conversion
                                            FROM PV.Unit
                                            WHERE Id = @NewUnitId;";

            // One scope covers the whole collection, and the three or four UpdateSupplyQuantities
            // calls per supply join it.
            using (TransactionScope ts = TransactionScopeHelper.GetNewTransactionScope(DalHelper.GetTransactionScopeOption(connect)))
            {

                // All supplies share one local connection. It is released once, after the loop and
                // before Complete is decided.
                connectLocal = DalHelper.GetConnectLocal(connect);

                // On parcourt chaque supply
                foreach (Lanlavik.PV.Common.Supply.Supply supply in supplies)
                {
                    // Supplies without a description are skipped, since both unit ids come from
                    // it.
                    if (supply != null && supply.SupplyDescription != null)
                    {
                        try
                        {
                            // The @unitId parameter carries the new unit id from the object. The
                            // query compares it against the UnitId currently stored on the row.
                            using (SqlCommand sqlCommandCurrentConversion = connectLocal.CreateSqlCommand(currentConversionQueryText))
                            {
                                sqlCommandCurrentConversion.Parameters.Clear();
                                sqlCommandCurrentConversion.Parameters.Add(SqlQueryService.CreateGuidParameter("@supplyId", supply.Id));
                                sqlCommandCurrentConversion.Parameters.Add(SqlQueryService.CreateGuidParameter("@unitId", supply.SupplyDescription.UnitId));
                                sqlCommandCurrentConversion.Parameters.Add(SqlQueryService.CreateDomainIdParameter());

                                // Call to the Stored Procedure to execute the command
                                currentConversion = (decimal?)sqlCommandCurrentConversion.ExecuteScalar();
                            }


                            // On récupère l'ancienne conversion
                            currentPurchaseConversion = null;

                            // When PurchaseUnitId is null there is nothing to compare, and
                            // currentPurchaseConversion stays null.
                            if (supply.SupplyDescription.PurchaseUnitId != null)
                            {
                                // The same command name is reused for the purchase-unit query.
                                // @unitId is now filled from PurchaseUnitId through the nullable
                                // overload.
                                using (SqlCommand sqlCommandCurrentConversion = connectLocal.CreateSqlCommand(currentPurchaseConversionQueryText))
                                {
                                    sqlCommandCurrentConversion.Parameters.Clear();
                                    sqlCommandCurrentConversion.Parameters.Add(SqlQueryService.CreateGuidParameter("@supplyId", supply.Id));
                                    sqlCommandCurrentConversion.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@unitId", supply.SupplyDescription.PurchaseUnitId));
                                    sqlCommandCurrentConversion.Parameters.Add(SqlQueryService.CreateDomainIdParameter());

                                    // Call to the Stored Procedure to execute the command
                                    currentPurchaseConversion = (decimal?)sqlCommandCurrentConversion.ExecuteScalar();
                                }
                            }
                        }
                        catch (SqlException e)
                        {
                            // An SQL error records violations on br but does not stop the loop.
                            // The conversion checks below still run with the values held at that
                            // point.
                            SqlDataExceptionHandlerSupply sqlDataExceptionHandlerSupply = new SqlDataExceptionHandlerSupply();
                            sqlDataExceptionHandlerSupply.Analyze(e, br);
                        }


                        // Rescaling runs only when a changed conversion was found. The three calls
                        // all use the same old and new factors, one call per table of quantities
                        // expressed in the supply's unit.
                        if (currentConversion != null)
                        {


                            try
                            {
                                // newConversion is looked up only after a changed unit has been
                                // detected.
                                using (SqlCommand sqlCommandNewConversion = connectLocal.CreateSqlCommand(newConversionQueryText))
                                {
                                    sqlCommandNewConversion.Parameters.Clear();
                                    sqlCommandNewConversion.Parameters.Add(
                                        SqlQueryService.CreateGuidParameter("@NewUnitId", supply.SupplyDescription.UnitId));

                                    // Call to the Stored Procedure to execute the command
                                    newConversion = (decimal)sqlCommandNewConversion.ExecuteScalar();
                                }
                            }
                            catch (SqlException e)
                            {
                                SqlDataExceptionHandlerSupply sqlDataExceptionHandlerSupply = new SqlDataExceptionHandlerSupply();
                                sqlDataExceptionHandlerSupply.Analyze(e, br);
                            }

                            //Mise à jour synchronisée des These une fois que la conversion a été établie

                            // pour les actions
                            brt = UpdateSupplyQuantities(supply.Id, SupplyQuantityKind.Action, currentConversion.Value, newConversion, connectLocal);
                            // Action quantities, effluent stock and supply entries recorded in the
                            // supply's own unit are rescaled by new over current, each through its
                            // own UpdateSupplyQuantities call.
                            br.Merge(brt);

                            // pour les stock d'effluent
                            brt = UpdateSupplyQuantities(supply.Id, SupplyQuantityKind.EffluentStock, currentConversion.Value, newConversion, connectLocal);
                            br.Merge(brt);

                            // pour les commandes (commande d'intrants sur le conversion d'unité)
                            brt = UpdateSupplyQuantities(supply.Id, SupplyQuantityKind.SupplyEntryByUnit, currentConversion.Value, newConversion, connectLocal);
                            br.Merge(brt);
                        }

                        // Purchase-unit entries are handled separately. Only ItemSupplyEntry rows
                        // flagged as purchase-unit rows use this factor.
                        if (currentPurchaseConversion != null)
                        {
                            // The new purchase factor is read from PV.Unit by PurchaseUnitId.
                            try
                            {
                                using (SqlCommand sqlCommandNewConversion = connectLocal.CreateSqlCommand(newConversionQueryText))
                                {
                                    sqlCommandNewConversion.Parameters.Clear();
                                    sqlCommandNewConversion.Parameters.Add(
                                        SqlQueryService.CreateNullableGuidParameter("@NewUnitId", supply.SupplyDescription.PurchaseUnitId));

                                    // Call to the Stored Procedure to execute the command
                                    newPurchaseConversion = (decimal)sqlCommandNewConversion.ExecuteScalar();
                                }
                            }
                            catch (SqlException e)
                            {
                                SqlDataExceptionHandlerSupply sqlDataExceptionHandlerSupply = new SqlDataExceptionHandlerSupply();
                                sqlDataExceptionHandlerSupply.Analyze(e, br);
                            }

                            // On update que les commandes (commande d'intrants)
                            brt = UpdateSupplyQuantities(supply.Id, SupplyQuantityKind.SupplyEntryByPurchaseUnit, currentPurchaseConversion.Value, newPurchaseConversion, connectLocal);
                            // The kind SupplyEntryByPurchaseUnit makes UpdateSupplyQuantities
                            // filter on PurchaseUnit = 1, so rows recorded in the base unit are
                            // left untouched.
                            br.Merge(brt);
                        }
                    }
                }

                // The connection is given back here, not in a finally block. An exception other
                // than SqlException leaves this method without reaching this call.
                DalHelper.DisposeConnectLocal(connectLocal, connect);
                // Complète la transaction si pas d'erreur de cohérence
                if (!br.HasViolations())
                {
                    // One violation from any supply rolls back every rescale done for the whole
                    // collection.
                    ts.Complete();
                }
            }

            // UpdateSupplies merges this result before it goes on to its invalidations.
            return br;
        }


        /// <summary>
        /// Mise à jour propagée des changements de unitées des intrants.
        /// Cette partie du code permet de mettre à jours les intrants liées dont l'id d'intrant à changé (suite à un changement d'unité).
        /// De cette façon les stocks, les actions, les commandes sont à jour en fonction de la nouvelle unité.
        /// </summary>
        /// <param name="supplyId">Identifiant de l'intrant</param>
        /// <param name="supplyQuantityKind">Kind of current conversion quantity</param>
        /// <param name="currentConversion">Ancienne donnée de conversion de l'unité</param>
        /// <param name="newConversion">Nouvelle donnée de conversion de l'unité</param>
        /// <param name="connect">Connexion à la base de donnée locale</param>
        /// <returns></returns>
        private static BusinessResult UpdateSupplyQuantities(Guid supplyId, SupplyQuantityKind supplyQuantityKind, decimal currentConversion, decimal newConversion, Connect connect)
        {
            // supplyId is a Guid, a value type, so the check on it cannot find null.
            ParameterHelper.CheckNullParameter(connect, "connect");
            ParameterHelper.CheckNullParameter(supplyId, "supplyId");

            BusinessResult br = new BusinessResult();

            // If supplyQuantityKind matches no case, queryText stays empty and an empty command
            // text reaches the command.
            string queryText = string.Empty;

            // Every case multiplies a quantity by @NewConversion / @CurrentConversion. Example: a
            // quantity of 2 with current 1 and new 1000 becomes 2 * 1000 / 1 = 2000.
            switch (supplyQuantityKind)
            {
                // Action quantities on PV.ActionSupport_Supply rows for this supply in the current
                // domain.
                case SupplyQuantityKind.Action:
                    queryText = @"UPDATE PV.ActionSupport_Supply SET 
                                        Quantity = Quantity * @NewConversion / @CurrentConversion 
                                    WHERE SupplyId = @SupplyId 
                                    AND DomainId = @DomainId";
                    break;
                // Four effluent stock columns are rescaled in one statement. The supply id is
                // matched against FertilizerId here.
                case SupplyQuantityKind.EffluentStock:
                    // Each column is scaled by the same factor, so the four values stay in the
                    // same unit.
                    queryText = @"UPDATE PV.EffluentStock SET 
                                        PV.EffluentStock.EstimatedProduction = PV.EffluentStock.EstimatedProduction * @NewConversion / @CurrentConversion,
                                        PV.EffluentStock.PreviousHarvestYearStock = PV.EffluentStock.PreviousHarvestYearStock * @NewConversion / @CurrentConversion, 
                                        PV.EffluentStock.ImportedQuantity = PV.EffluentStock.ImportedQuantity * @NewConversion / @CurrentConversion, 
                                        PV.EffluentStock.ExportedQuantity = PV.EffluentStock.ExportedQuantity * @NewConversion / @CurrentConversion
                                    WHERE PV.EffluentStock.FertilizerId = @SupplyId
                                    AND PV.EffluentStock.DomainId = @DomainId";
                    break;
                // Both entry kinds share one statement. The @PurchaseUnit value added below
                // decides which rows it reaches.
                case SupplyQuantityKind.SupplyEntryByUnit:
                case SupplyQuantityKind.SupplyEntryByPurchaseUnit:
                    // Price moves in the opposite direction to Quantity, so Quantity times Price
                    // is unchanged. Example: quantity 2 at price 5 with current 1 and new 1000
                    // becomes 2000 at 5 * 1 / 1000 = 0.005, and the total stays 10.
                    queryText = @"UPDATE PV.ItemSupplyEntry SET
                                        Quantity = Quantity * @NewConversion / @CurrentConversion,
                                        Price = Price *  @CurrentConversion / @NewConversion
                                    WHERE DomainId = @DomainId
                                    AND SupplyId = @SupplyId 
                                    AND PurchaseUnit = @PurchaseUnit";
                    break;
            }

            // This scope joins the caller's transaction according to the option for connect. Not
            // completing it aborts the enclosing scope too.
            using (TransactionScope ts = TransactionScopeHelper.GetNewTransactionScope(DalHelper.GetTransactionScopeOption(connect)))
            {
                // A nested local connection is taken here and released in the finally block.
                Connect connectLocal = DalHelper.GetConnectLocal(connect);

                try
                {
                    using (SqlCommand sqlCommand = connectLocal.CreateSqlCommand(queryText))
                    {
                        // The parameters are the same for every kind except @PurchaseUnit.
                        sqlCommand.Parameters.Clear();
                        sqlCommand.Parameters.Add(SqlQueryService.CreateDecimalParameter("@CurrentConversion", currentConversion));
                        sqlCommand.Parameters.Add(SqlQueryService.CreateDecimalParameter("@NewConversion", newConversion));
                        sqlCommand.Parameters.Add(SqlQueryService.CreateGuidParameter("@SupplyId", supplyId));

                        // @PurchaseUnit is 0 for base-unit entries and 1 for purchase-unit
                        // entries. The Action and EffluentStock statements do not reference it,
                        // and it is not added for them.
                        if (supplyQuantityKind == SupplyQuantityKind.SupplyEntryByUnit)
                        {
                            sqlCommand.Parameters.Add(SqlQueryService.CreateSmallIntParameter("@PurchaseUnit", (short)0));
                        }
                        else if (supplyQuantityKind == SupplyQuantityKind.SupplyEntryByPurchaseUnit)
                        {
                            sqlCommand.Parameters.Add(SqlQueryService.CreateSmallIntParameter("@PurchaseUnit", (short)1));
                        }
                        sqlCommand.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                        // Call to the Stored Procedure to execute the command
                        sqlCommand.ExecuteNonQuery();
                    }

                    // br is still empty at this point, since no handler has written to it yet, so
                    // the scope completes whenever the command ran without an exception.
                    if (br.IsSuccess)
                    {
                        ts.Complete();
                    }
                }
                catch (SqlException e)
                {
                    // The supply-entry handler is used here whatever kind of quantity was being
                    // rescaled.
                    Economic.Supply.SqlDataExceptionHandlerSupplyEntry sqlDataExceptionHandlerSupplyEntry = new Economic.Supply.SqlDataExceptionHandlerSupplyEntry();
                    sqlDataExceptionHandlerSupplyEntry.Analyze(e, br);
                }
                finally
                {
                    // Runs whether the update succeeded or failed.
                    DalHelper.DisposeConnectLocal(connectLocal, connect);
                }
            }
            return br;
        }

        /// <summary>
        /// Met à jour un ensemble de supply
        /// </summary>
        /// <param name="supplies">l'ensemble de Supply à mettre à jour</param>
        /// <param name="supplyInfoLevels">Spécifie ce que l'on charge.</param>
        /// <param name="mergeLevel">niveau de fusion à effectuer</param>
        /// <param name="connect"></param>
        public BusinessResult UpdateSupplies(SupplyCollection supplies, SupplyInfoLevels supplyInfoLevels, MergeLevel mergeLevel, Connect connect)
        {
            // br gathers every step's outcome. brt carries the result of each sub-call before it
            // is merged.
            BusinessResult br = new BusinessResult(), brt;
            // Holds only the current supply's id. It is handed to the delete helpers so they act
            // on one supply at a time.
            List<Guid> updatedSupplyIds = new List<Guid>();

            // Rewrites every description column of one supply in the current domain. This is the
            // same set of columns that AddSupplies inserts, apart from Id and DomainId.
            string updateSupplyQueryText = @" UPDATE PV.Supply 
                                       SET PV.Supply.Name = @Name,
                                           PV.Supply.Code = @Code,
                                           PV.Supply.NationalSupplyId = @NationalSupplyId,   
                                           PV.Supply.UnitId = @UnitId,
                                           PV.Supply.SupplyKindId = @SupplyKindId,
                                           PV.Supply.Comment = @Comment, 
                                           PV.Supply.IsLocked = @IsLocked,
                                           PV.Supply.IsVisible = @IsVisible,
                                           PV.Supply.ImageId = @ImageId,
                                           PV.Supply.PurchaseUnitConversion = @PurchaseUnitConversion,
                                           PV.Supply.PurchaseUnitId = @PurchaseUnitId,
                                           PV.Supply.IsMainProduct = @IsMainProduct,
                                           PV.Supply.CodeII = @CodeII
                                       WHERE (PV.Supply.Id = @SupplyId) 
                                       AND (PV.Supply.DomainId = @DomainId);";

            // Under a pro sync a second statement is appended. It copies the new Code to locked
            // supplies whose NationalSupplyId equals this supply's id. That statement has no
            // DomainId filter, so it reaches linked supplies in any domain.
            if (NeedUpdateLockedUserData)
            {
                updateSupplyQueryText += @" UPDATE PV.Supply 
                                            SET PV.Supply.Code = @Code
                                            WHERE PV.Supply.NationalSupplyId = @SupplyId
                                            AND PV.Supply.IsLocked = 1";
            }

            // Assigns Id its own value on one row. It is used when the Description level is not
            // requested and runs through ExecuteUpdateQuery like the full update.
            const string updateLockedUserSupplyQueryText = @"UPDATE PV.Supply 
                                    SET PV.Supply.Id = @SupplyId 
                                    WHERE (Id = @SupplyId) 
                                    AND (DomainId = @DomainId);";



            // Assigned once per supply inside the loop and released before that supply's Complete.
            Connect connectLocal = null;

            // Unit rescaling runs only when descriptions are being updated and the merge level is
            // not FarmGroup. It has to run before the rows are rewritten below, because it
            // compares the stored UnitId with the new one.
            if ((supplyInfoLevels & SupplyInfoLevels.Description) == SupplyInfoLevels.Description && mergeLevel != MergeLevel.FarmGroup)
            {
                //Mise à jour des quantité liées aux unités impactées.
                brt = UpdateUnitSupplies(supplies, connect);
                // The invalidations that follow run whatever this result holds, and outside any
                // per-supply scope.
                br.Merge(brt);
            }


            // 1/ on check si on a des minerals ou MOFs dans les intrants à modifier
            TfiInvalidater.Execute(supplies, connect);


            // Save supplies ids so far - keep because supplies could change
            List<Guid> supplyIds = supplies.Select(item => item.Id).ToList();

            // VT#45743 - Invalidate stocks first
            StockEngine.InvalidateStock(null, null, supplyIds, null, connect, br);

            // VT#100979 - Invalidate supply price (of supplies, of farm, of farm + phytoValue)

            // Update the supplies prices for all farms in version 1
            EconomicDalService.InvalidateSuppliesPrice(supplyIds, null, connect, br);

            // Update the version
            if ((supplyInfoLevels & SupplyInfoLevels.Description) == SupplyInfoLevels.Description && mergeLevel != MergeLevel.FarmGroup)
            {
                // Under the same condition as the rescale, InvalidateEconomic marks farms with
                // validated actions on these supplies. Stock and supply prices are invalidated
                // above for every call, whatever the levels.
                InvalidateEconomic(supplyIds, connect, br);
            }


            // Puis on effectue les modifications sur supply
            foreach (Lanlavik.PV.Common.Supply.Supply supply in supplies)
            {
                // Null entries are skipped, though the invalidations above already read every
                // entry's Id.
                if (supply != null)
                {

                    //Ouverture de la Tansaction
                    using (TransactionScope ts = TransactionScopeHelper.GetNewTransactionScope(DalHelper.GetTransactionScopeOption(connect)))
                    {

                        // Each supply gets its own scope and local connection. An error on one
                        // supply leaves the supplies before it committed.
                        connectLocal = DalHelper.GetConnectLocal(connect);

                        #region Modification
                        // With the Description flag the full update runs. Without it, only the
                        // self-assigning update on the row runs.
                        if ((supplyInfoLevels & SupplyInfoLevels.Description) == SupplyInfoLevels.Description)
                        {
                            try
                            {
                                // updateSupplyQueryText may hold two statements under a pro sync;
                                // both run in this command.
                                using (SqlCommand sqlCommandSupply = connectLocal.CreateSqlCommand(updateSupplyQueryText))
                                {
                                    // The parameters are added to a new command, so no Clear is
                                    // needed. They cover every @ name used by both statements.
                                    sqlCommandSupply.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                                    sqlCommandSupply.Parameters.Add(
                                        SqlQueryService.CreateGuidParameter("@SupplyId", supply.Id));
                                    sqlCommandSupply.Parameters.Add(
                                        SqlQueryService.CreateStringParameter("@Name", supply.SupplyDescription.Name,
                                                                              false));
                                    // DOCPV-3032 : check if SupplyNationalId is an empty guid
                                    if (supply.SupplyDescription.ReferentialSupplyId == Guid.Empty)
                                    {
                                        // Same rule as AddSupplies: an empty referential id is
                                        // stored as NULL. The change is written back onto the
                                        // caller's object.
                                        supply.SupplyDescription.ReferentialSupplyId = null;
                                    }
                                    sqlCommandSupply.Parameters.Add(
                                        SqlQueryService.CreateStringParameter("@Code", supply.SupplyDescription.Code,
                                                                              false));
                                    sqlCommandSupply.Parameters.Add(
                                        SqlQueryService.CreateNullableGuidParameter("@NationalSupplyId",
                                                                                    supply.SupplyDescription.
                                                                                        ReferentialSupplyId));
                                    sqlCommandSupply.Parameters.Add(
                                        SqlQueryService.CreateGuidParameter("@UnitId",
                                                                            supply.SupplyDescription.UnitId));
                                    sqlCommandSupply.Parameters.Add(
                                        SqlQueryService.CreateGuidParameter("@ImageId",
                                                                            supply.SupplyDescription.ImageId));
                                    sqlCommandSupply.Parameters.Add(
                                        SqlQueryService.CreateIntParameter("@SupplyKindId", supply.SupplyDescription.SupplyKindId));
                                    sqlCommandSupply.Parameters.Add(
                                        SqlQueryService.CreateStringParameter("@Comment",
                                                                              supply.SupplyDescription.Comment, false));
                                    sqlCommandSupply.Parameters.Add(
                                        SqlQueryService.CreateIntParameter("@IsVisible",
                                                                           (int)supply.SupplyDescription.IsVisible));
                                    sqlCommandSupply.Parameters.Add(
                                        SqlQueryService.CreateIntParameter("@IsLocked",
                                                                           (int)supply.SupplyDescription.IsLocked));
                                    sqlCommandSupply.Parameters.Add(
                                        SqlQueryService.CreateNullableDecimalParameter("@PurchaseUnitConversion", supply.SupplyDescription.PurchaseUnitConversion));
                                    sqlCommandSupply.Parameters.Add(
                                        SqlQueryService.CreateNullableGuidParameter("@PurchaseUnitId", supply.SupplyDescription.PurchaseUnitId));
                                    sqlCommandSupply.Parameters.Add(
                                        SqlQueryService.CreateIntParameter("@IsMainProduct", (int)supply.SupplyDescription.IsMainProduct));
                                    sqlCommandSupply.Parameters.Add(
                                        SqlQueryService.CreateStringParameter("@CodeII", supply.SupplyDescription.CodeII,
                                                                              false));
                                    // ExecuteUpdateQuery runs the command and reports into br. How
                                    // it treats a row count of zero is decided there.
                                    SqlQueryService.ExecuteUpdateQuery(sqlCommandSupply, br);
                                }
                            }
                            catch (SqlException e)
                            {
                                SqlDataExceptionHandlerSupply sqlDataExceptionHandlerSupply = new SqlDataExceptionHandlerSupply();
                                sqlDataExceptionHandlerSupply.Analyze(e, supply, br);
                                // The break ends the foreach, so the supplies after this one are
                                // not updated. The scope is disposed without Complete and this
                                // supply's changes roll back.
                                break;
                            }
                        }
                        else
                        {
                            // Path taken when Description is not among the levels, for example a
                            // phrase-only update. The row is still targeted by id and domain.
                            try
                            {
                                // Only @DomainId and @SupplyId are bound; the self-assigning
                                // statement uses nothing else.
                                using (SqlCommand sqlCommandSupply = connectLocal.CreateSqlCommand(updateLockedUserSupplyQueryText))
                                {
                                    sqlCommandSupply.Parameters.Clear();
                                    sqlCommandSupply.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                                    sqlCommandSupply.Parameters.Add(SqlQueryService.CreateGuidParameter("@SupplyId", supply.Id));

                                    SqlQueryService.ExecuteUpdateQuery(sqlCommandSupply, br);
                                }
                            }
                            catch (SqlException e)
                            {
                                SqlDataExceptionHandlerSupply sqlDataExceptionHandlerSupply = new SqlDataExceptionHandlerSupply();
                                sqlDataExceptionHandlerSupply.Analyze(e, supply, br);
                                // Same stop-on-first-error behavior as the description update.
                                break;
                            }
                        }

                        // A new single-item list is built per supply. The phrase and toxicity
                        // deletes below therefore clear only this supply's rows.
                        if (!br.HasViolations())
                        {
                            // If br already holds violations, the list is not refreshed, but every
                            // block below is skipped because each one also checks HasViolations.
                            updatedSupplyIds = new List<Guid>();
                            updatedSupplyIds.Add(supply.Id);
                        }

                        // Update phrases de risque
                        if (!br.HasViolations() &&
                            (supplyInfoLevels & SupplyInfoLevels.RiskPhrase) == SupplyInfoLevels.RiskPhrase)
                        {
                            // Replace-all strategy: existing risk phrases are deleted first and
                            // the current list is inserted afterwards. A supply whose list is now
                            // empty ends with no risk phrases.
                            brt = DeleteRiskPhrases(updatedSupplyIds, connectLocal);
                            br.Merge(brt);

                            // Reads RiskAndSafetyPhrasesDescription without a null test. A caller
                            // passing the RiskPhrase level must set it.
                            if (EnumerableHelper.IsNotNullOrEmpty(supply.RiskAndSafetyPhrasesDescription.RiskPhrases))
                            {
                                brt = AddRiskPhrases(supply.Id,
                                                     supply.RiskAndSafetyPhrasesDescription.RiskPhrases.Select(
                                                         item => item.Id).ToList(), connect);
                                br.Merge(brt);
                            }
                        }

                        // Update phrases de sécurité
                        if (!br.HasViolations() &&
                            (supplyInfoLevels & SupplyInfoLevels.SafetyPhrase) == SupplyInfoLevels.SafetyPhrase)
                        {
                            // Same delete-then-insert for safety phrases. The delete uses
                            // connectLocal while the insert is given the caller's connect.
                            brt = DeleteSafetyPhrases(updatedSupplyIds, connectLocal);
                            br.Merge(brt);

                            // An empty or null safety list leaves the supply with none after the
                            // delete above.
                            if (EnumerableHelper.IsNotNullOrEmpty(supply.RiskAndSafetyPhrasesDescription.SafetyPhrases))
                            {
                                brt = AddSafetyPhrases(supply.Id,
                                                       supply.RiskAndSafetyPhrasesDescription.SafetyPhrases.Select(
                                                           item => item.Id).ToList(), connect);
                                br.Merge(brt);
                            }
                        }

                        if (!br.HasViolations() &&
                            (supplyInfoLevels & SupplyInfoLevels.Toxicity) == SupplyInfoLevels.Toxicity)
                        {
                            // Delete the toxicities id
                            brt = DeleteToxicities(updatedSupplyIds, connectLocal);
                            // Toxicities are cleared before the new flags are written, including
                            // the rows of linked locked supplies when a sync flag is set.
                            br.Merge(brt);

                            // None means no flag at all. AddToxicities is skipped and the supply
                            // keeps no toxicity rows.
                            if (supply.ToxicityDescription.Toxicities != Toxicities.None)
                            {
                                // Add the toxicinities information
                                brt = AddToxicities(supply.Id, supply.ToxicityDescription.Toxicities, connect);
                                br.Merge(brt);
                            }
                        }

                       // The local connection is released before the Complete decision. The break
                       // paths above leave the loop before this line.
                       DalHelper.DisposeConnectLocal(connectLocal, connect);
                        // Complète la transaction si pas d'erreur de cohérence
                        if (br.IsSuccess)
                        {
                            // IsSuccess is checked on the cumulative br. Once one supply has a
                            // failure, the supplies after it do not complete either.
                            ts.Complete();
                        }

                        #endregion
                    }

                }
            }
            // The result covers the rescale, the invalidations and every per-supply write.
            return br;
        }

        /// <summary>
        /// Invalidates the economic information for a list of supplies
        /// </summary>
        /// <param name="ids">List of supplies IDs</param>
        /// <param name="conn"></param>
        /// <param name="br"></param>
        /// <returns></returns>
        public static void InvalidateEconomic(IEnumerable<Guid> ids, ConnectBase conn, BusinessResult br)
        {
            // Get the list of farms containing the supply
            const string query = @"
SELECT DISTINCT PV.Plot.FarmId, PV.Plot.HarvestYearId
FROM PV.ActionSupport_Supply
    INNER JOIN PV.Plot ON PV.ActionSupport_Supply.SupportId = PV.Plot.SupportId AND PV.ActionSupport_Supply.DomainId = PV.Plot.DomainId
    INNER JOIN PV.Action ON PV.Action.Id = PV.ActionSupport_Supply.ActionId AND PV.Action.DomainId = PV.ActionSupport_Supply.DomainId
WHERE
    PV.ActionSupport_Supply.DomainId = @DomainId
    AND PV.ActionSupport_Supply.SupplyId IN (SELECT Id FROM @Ids)
    AND PV.Action.ActionStatusId = 1
";
            // The id list goes in a table-valued @Ids parameter. The query keeps only actions
            // whose ActionStatusId is 1 and returns distinct FarmId and HarvestYearId pairs.
            List<SqlParameter> additionalParams = new List<SqlParameter>();
            // An empty ids sequence gives an empty table and therefore no farms.
            additionalParams.Add(SqlQueryService.CreateGuidTableParameter("@Ids", ids));

            // The farm query and its parameters are handed to InvalidateEconomicFarms, which runs
            // them on conn and reports into br.
            EconomicDalService.InvalidateEconomicFarms(query, true, additionalParams, conn, br);
        }

        /// <summary>
        /// Charge les données d'un intrant
        /// </summary>
        /// <param name="ids">Id des intrants à charger</param>
        /// <param name="supplyInfoLevel"></param>
        /// <returns>Les intrants chargés</returns>
        public static BusinessResult<SupplyCollection> LoadSupplies(List<Guid> ids, SupplyInfoLevels supplyInfoLevel)
        {
            // An empty id list returns null, not a result object, so callers must test for null
            // before reading Value.
            if (ids.Count <= 0)
                return null;

            // A None level also returns null. At least one flag is needed to build the SELECT.
            if (supplyInfoLevel == SupplyInfoLevels.None)
                return null;

            // Value starts as null and is set to a collection only once the reader has opened.
            BusinessResult<SupplyCollection> brSupplies = new BusinessResult<SupplyCollection>()
            {
                Value = null
            };

            // Opens its own connection rather than joining a caller's. The load therefore runs
            // outside any caller transaction.
            using (Connect connect = new Connect())
            {
                connect.Open();

                // Which columns and joins the query contains depends on the flags. The Read
                // methods below use the same flags, so they only ask for columns that were
                // selected.
                string queryText = BuildLoadQuery(supplyInfoLevel);

                try
                {
                    // Only @Ids is bound. The query text built by BuildLoadQuery has no DomainId
                    // parameter.
                    using (SqlCommand sqlCommandSupply = connect.CreateSqlCommand(queryText))
                    {
                        sqlCommandSupply.Parameters.Clear();
                        // The ids are sent as one table-valued parameter. Ids with no matching row
                        // are simply absent from the result.
                        sqlCommandSupply.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@Ids", ids));

                        // Exécute la commande
                        using (SqlDataReader dataReader = sqlCommandSupply.ExecuteReader())
                        {
                            // The collection exists as soon as the reader opens. A successful load
                            // with no rows returns an empty collection, not null.
                            brSupplies.Value = new SupplyCollection();

                            // The joins can return several rows for one supply. The dictionary
                            // maps each id to its Supply so later rows add to the same object.
                            Dictionary<Guid, Lanlavik.PV.Common.Supply.Supply> dict = new Dictionary<Guid, Lanlavik.PV.Common.Supply.Supply>();

                            // Charge chaque enregistrement un par un
                            while (dataReader.Read())
                            {

                                // Donnée commune
                                Guid id = SqlQueryService.GetGuidFromDataReader(dataReader, "Id");

                                Lanlavik.PV.Common.Supply.Supply supply = null;

                                // Example: a supply with 2 risk phrases and 3 safety phrases comes
                                // back as 6 rows. The first row builds the Supply and each of the
                                // next 5 finds it here.
                                if (dict.ContainsKey(id))
                                {
                                    supply = dict[id];
                                }

                                // Only the first row of a supply creates the object, so the
                                // description and the collection entry are produced once per id.
                                if (supply == null)
                                {
                                    supply = new Lanlavik.PV.Common.Supply.Supply
                                    {
                                        Id = id
                                    };

                                    // The description columns repeat identically on every joined
                                    // row, so reading them from the first row is enough.
                                    if ((supplyInfoLevel & SupplyInfoLevels.Description) == SupplyInfoLevels.Description)
                                    {

                                        //Donnée Supply
                                        supply.Id = id;

                                        // ReadDescription writes into supply.SupplyDescription
                                        // without creating it; it relies on the Supply constructor
                                        // providing one.
                                        ReadDescription(dataReader, supply);
                                    }

                                    // Registered before the phrase readers run, so the next row of
                                    // the same supply finds it.
                                    dict[id] = supply;

                                    // Supplies appear in the order their first row arrives from
                                    // the reader.
                                    brSupplies.Value.Add(supply);
                                }

                                // Each row can carry one risk phrase. ReadRiskPhrase skips ids the
                                // supply already has, so the repeats produced by the other joins
                                // collapse.
                                if ((supplyInfoLevel & SupplyInfoLevels.RiskPhrase) == SupplyInfoLevels.RiskPhrase)
                                {
                                    // Runs for every row, including the one that created the
                                    // supply.
                                    ReadRiskPhrase(dataReader, supply);
                                }

                                // Same pattern for safety phrases, which are deduplicated with
                                // Find.
                                if ((supplyInfoLevel & SupplyInfoLevels.SafetyPhrase) == SupplyInfoLevels.SafetyPhrase)
                                {
                                    ReadSafetyPhrase(dataReader, supply);
                                }

                                // Toxicity ids are OR-ed into a flag value, so a repeated row
                                // changes nothing.
                                if ((supplyInfoLevel & SupplyInfoLevels.Toxicity) == SupplyInfoLevels.Toxicity)
                                {
                                    ReadToxicity(dataReader, supply);
                                }
                            }
                        }
                    }
                    // Return on success. The lines after the catch are reached only when an
                    // SqlException was caught.
                    return brSupplies;
                }
                catch (SqlException e)
                {
                    // The handler records the error on brSupplies, and execution continues past
                    // the using.
                    SqlDataExceptionHandlerSupply sqlDataExceptionHandlerSupply = new SqlDataExceptionHandlerSupply();
                    sqlDataExceptionHandlerSupply.Analyze(e, brSupplies);
                }
            }
            // This is reached only after an SQL error. The error details go into brSupplies, which
            // is returned without a value.
            brSupplies.Value = null;
            return brSupplies;
        }

        /// <summary>
        /// Lit une ligne de données Supply du data reader vers la donnée supply
        /// </summary>
        /// <param name="dataReader"></param>
        /// <param name="supply"></param>
        private static void ReadDescription(SqlDataReader dataReader, Lanlavik.PV.Common.Supply.Supply supply)
        {
            // Column names match the aliases chosen in BuildLoadQuery. Renaming one requires
            // changing both places.
            supply.SupplyDescription.Name = SqlQueryService.GetStringFromDataReader(dataReader, "Name");
            supply.SupplyDescription.Code = SqlQueryService.GetStringFromDataReader(dataReader, "Code");
            supply.SupplyDescription.UnitId = SqlQueryService.GetGuidFromDataReader(dataReader, "UnitId");
            supply.SupplyDescription.ReferentialSupplyId = SqlQueryService.GetGuidFromDataReader(dataReader, "NationalSupplyId");
            supply.SupplyDescription.SupplyKindId = SqlQueryService.GetIntFromDataReader(dataReader, "SupplyKindId");
            supply.SupplyDescription.Comment = SqlQueryService.GetStringFromDataReader(dataReader, "Comment");
            // IsVisible, IsLocked and IsMainProduct are read as small integers, matching the int
            // casts used when writing them.
            supply.SupplyDescription.IsVisible = SqlQueryService.GetSmallIntFromDataReader(dataReader, "IsVisible");
            supply.SupplyDescription.IsLocked = SqlQueryService.GetSmallIntFromDataReader(dataReader, "IsLocked");
            // OldLockStatus keeps the lock state as loaded, so later code can compare it with a
            // changed IsLocked.
            supply.OldLockStatus = supply.SupplyDescription.IsLocked;
            supply.SupplyDescription.ImageId = SqlQueryService.GetGuidFromDataReader(dataReader, "ImageId");
            supply.SupplyDescription.CodeII = SqlQueryService.GetStringFromDataReader(dataReader, "CodeII");
            supply.SupplyDescription.IsMainProduct = SqlQueryService.GetSmallIntFromDataReader(dataReader, "IsMainProduct");
            // PurchaseUnitId and PurchaseUnitConversion are read with nullable getters because
            // both may be NULL for a supply without a purchase unit.
            supply.SupplyDescription.PurchaseUnitId = SqlQueryService.GetNullableGuidFromDataReader(dataReader, "PurchaseUnitId");
            supply.SupplyDescription.PurchaseUnitConversion = SqlQueryService.GetNullableDecimalFromDataReader(dataReader, "PurchaseUnitConversion");
        }

        /// <summary>
        /// Lit une ligne de données Toxicity du data reader vers la donnée supply
        /// </summary>
        /// <param name="dataReader"></param>
        /// <param name="supply"></param>
        private static void ReadToxicity(SqlDataReader dataReader, Lanlavik.PV.Common.Supply.Supply supply)
        {
            // Lecture information environnement
            int? toxicityId = SqlQueryService.GetNullableIntFromDataReader(dataReader, "ToxicityId");

            // S'il existe des Toxicity pour ce produit
            if (toxicityId != null && toxicityId > 0)
            {
                // A NULL from the LEFT JOIN or an id of 0 leaves ToxicityDescription untouched.
                // Supplies without toxicity keep whatever the Supply object started with.
                if (supply.ToxicityDescription == null)
                {
                    // Created on the first toxicity row, starting from None so the OR below starts
                    // from no flags.
                    supply.ToxicityDescription = new ToxicityDescription
                                                    {
                                                        Toxicities = Toxicities.None
                                                    };
                }

                // Each row contributes one flag. Example: rows with ToxicityId 2 and then 4 give
                // None | 2 | 4, which is 6.
                supply.ToxicityDescription.Toxicities = supply.ToxicityDescription.Toxicities | (Toxicities)toxicityId;
            }
        }

        /// <summary>
        /// Lit une ligne de données SafetyPhrase du data reader vers la donnée supply
        /// </summary>
        /// <param name="dataReader"></param>
        /// <param name="supply"></param>
        private static void ReadSafetyPhrase(SqlDataReader dataReader, Lanlavik.PV.Common.Supply.Supply supply)
        {
            // Lecture information phrase de sécurité
            int? safetyPhraseId = SqlQueryService.GetNullableIntFromDataReader(dataReader, "SafetyPhraseId");


            // S'il existe des Safety Phrases pour ce produit
            if (safetyPhraseId != null)
            {
                // RiskAndSafetyPhrasesDescription is used without a null test; only the inner
                // collection is created on demand.
                if (supply.RiskAndSafetyPhrasesDescription.SafetyPhrases == null)
                {
                    supply.RiskAndSafetyPhrasesDescription.SafetyPhrases = new SafetyPhraseCollection();
                }

                // Find looks for the id in the list already built, so a phrase repeated by the
                // cross product of joins is kept once.
                SafetyPhrase safetyPhrase =
                    supply.RiskAndSafetyPhrasesDescription.SafetyPhrases.Find(
                        safetyPhrase1 => safetyPhrase1.Id == safetyPhraseId);

                // The code, text and version are read only the first time an id is seen.
                if (safetyPhrase == null)
                {
                    // Code comes from the SafetyPhraseCode alias that BuildLoadQuery adds to the
                    // SELECT.
                    safetyPhrase = new SafetyPhrase
                    {
                        Id = safetyPhraseId.Value,
                        Code = SqlQueryService.GetStringFromDataReader(dataReader, "SafetyPhraseCode")
                    };

                    //DALSUPPLY-3726
                    if (SyncSqlQueryService.CurrentSyncContext == null)
                        safetyPhrase.Phrase = SqlQueryService.GetStringFromDataReader(dataReader, "SafetyPhrase");

                    // Version is read through the nullable reader helper and may be null.
                    safetyPhrase.Version = dataReader.GetNullableValue<RiskAndSecurityPhraseVersions>("SafetyPhraseVersion");

                    // Phrases are kept in the order their ids first appear in the rows.
                    supply.RiskAndSafetyPhrasesDescription.SafetyPhrases.Add(safetyPhrase);
                }
            }
        }

        /// <summary>
        /// Lit une ligne de données RiskPhrase du data reader vers la donnée supply
        /// </summary>
        /// <param name="dataReader"></param>
        /// <param name="supply"></param>
        private static void ReadRiskPhrase(SqlDataReader dataReader, Lanlavik.PV.Common.Supply.Supply supply)
        {
            // Lecture phrase de risque
            int? riskPhraseId = SqlQueryService.GetNullableIntFromDataReader(dataReader, "RiskPhraseId");

            // A NULL id means the LEFT JOIN found no risk phrase for this row.
            if (riskPhraseId != null)
            {
                // The list is created lazily, so a supply with no risk phrase rows keeps whatever
                // list it started with.
                if (supply.RiskAndSafetyPhrasesDescription.RiskPhrases == null)
                {
                    supply.RiskAndSafetyPhrasesDescription.RiskPhrases = new RiskPhraseCollection();
                }

                // Any scans the list for the id. Repeated rows from the safety and toxicity joins
                // are ignored.
                if (!supply.RiskAndSafetyPhrasesDescription.RiskPhrases.Any(x => x.Id == riskPhraseId.Value))
                {
                    // Code comes from the RiskPhraseCode alias selected in BuildLoadQuery.
                    RiskPhrase riskPhrase = new RiskPhrase
                    {
                        Id = riskPhraseId.Value,
                        Code = SqlQueryService.GetStringFromDataReader(dataReader, "RiskPhraseCode")
                    };

                    //DALSUPPLY-3726
                    if (SyncSqlQueryService.CurrentSyncContext == null)
                        riskPhrase.Phrase = SqlQueryService.GetStringFromDataReader(dataReader, "RiskPhrase");

                    // The version type RiskAndSecurityPhraseVersions is shared with safety
                    // phrases.
                    riskPhrase.Version = dataReader.GetNullableValue<RiskAndSecurityPhraseVersions>("RiskPhraseVersion");

                    supply.RiskAndSafetyPhrasesDescription.RiskPhrases.Add(riskPhrase);
                }
            }
        }

        /// <summary>
        /// Construit la requêtee à charger
        /// </summary>
        /// <param name="supplyInfoLevel"></param>
        /// <returns></returns>
        private static string BuildLoadQuery(SupplyInfoLevels supplyInfoLevel)
        {
            // Id is always selected first. Every other column is appended by flag, each piece
            // starting with a comma.
            string queryText = @"  SELECT  PV.Supply.Id ";

            // The description column list matches what ReadDescription reads, column for column.
            if ((supplyInfoLevel & SupplyInfoLevels.Description) == SupplyInfoLevels.Description)
            {
                queryText += @",PV.Supply.Name,
                                    PV.Supply.Code,
                                    PV.Supply.UnitId,
                                    PV.Supply.NationalSupplyId,
                                    PV.Supply.SupplyKindId,
                                    PV.Supply.Comment,
                                    PV.Supply.IsVisible,
                                    PV.Supply.IsLocked,
                                    PV.Supply.ImageId,
                                    PV.Supply.CodeII,
                                    PV.Supply.IsMainProduct,
                                    PV.Supply.PurchaseUnitId,
                                    PV.Supply.PurchaseUnitConversion
                                    ";
            }

            // The toxicity column is added to the SELECT here; its join is added after FROM below,
            // under the same flag.
            if ((supplyInfoLevel & SupplyInfoLevels.Toxicity) == SupplyInfoLevels.Toxicity)
            {
                // Aliased as plain ToxicityId, which is the name ReadToxicity reads.
                queryText += ", PV.Supply_Toxicity.ToxicityId ";
            }

            // Holds the join text for translated risk phrases. It stays null when the phrase text
            // is not needed, and then no resource join is appended.
            string resourceString = null;
            // Risk phrase id, code and version are always selected with this flag. The localized
            // text is added only outside a sync context.
            if ((supplyInfoLevel & SupplyInfoLevels.RiskPhrase) == SupplyInfoLevels.RiskPhrase)
            {
                queryText += @",    PV.Supply_RiskPhrase.RiskPhraseId, 
                                                PV_System.RiskPhrase.Code AS RiskPhraseCode, 
                                                PV_System.RiskPhrase.Version AS RiskPhraseVersion, 
                                                PV_System.RiskPhrase.MixtureKind";
                // The condition matches the one in ReadRiskPhrase. The RiskPhrase text column
                // exists only when that reader will ask for it.
                if (SyncSqlQueryService.CurrentSyncContext == null)
                {
                    bool withFallback;
                    // GetResourceStringJoin returns the join text for the RiskPhraseRS alias and
                    // reports through withFallback whether a fallback alias is joined as well.
                    resourceString = SqlQueryService.GetResourceStringJoin("PV_System.RiskPhrase", "RiskPhraseRS", out withFallback);
                    queryText += ", ";
                    // With the fallback, ISNULL reads the RiskPhraseRS_fr alias, so the join text
                    // returned with withFallback true must declare it.
                    if (withFallback)
                    {
                        // The first alias wins when it has text; otherwise the fallback text is
                        // used.
                        queryText += "ISNULL(RiskPhraseRS.Text, RiskPhraseRS_fr.Text) ";
                    }
                    else
                    {
                        queryText += "RiskPhraseRS.Text ";
                    }
                    queryText += " AS RiskPhrase";
                }
            }

            string safetyPhraseResourceString = null;
            if ((supplyInfoLevel & SupplyInfoLevels.SafetyPhrase) == SupplyInfoLevels.SafetyPhrase)
            {
                queryText += @",    PV.Supply_SafetyPhrase.SafetyPhraseId, 
                                                PV_System.SafetyPhrase.Code AS SafetyPhraseCode,  
                                                PV_System.SafetyPhrase.Version AS SafetyPhraseVersion";
                //DALSUPPLY-3726
                if (SyncSqlQueryService.CurrentSyncContext == null)
                {
                    bool withFallback;
                    safetyPhraseResourceString = SqlQueryService.GetResourceStringJoin("PV_System.SafetyPhrase", "SafetyPhraseRS", out withFallback);
                    queryText += ", ";
                    if (withFallback)
                    {
                        queryText += "ISNULL(SafetyPhraseRS.Text, SafetyPhraseRS_fr.Text) ";
                    }
                    else
                    {
                        queryText += "SafetyPhraseRS.Text ";
                    }
                    queryText += " AS SafetyPhrase";
                }
            }

            // The joins below are appended in the same flag order: toxicity, then risk, then
            // safety.
            queryText += " FROM PV.Supply ";

            // LEFT OUTER JOIN keeps supplies that have no toxicity. Rows with a NULL DomainId are
            // accepted alongside rows of the supply's own domain.
            if ((supplyInfoLevel & SupplyInfoLevels.Toxicity) == SupplyInfoLevels.Toxicity)
            {
                // The join multiplies the rows by the number of toxicities of the supply.
                queryText += @" LEFT OUTER JOIN 
                            PV.Supply_Toxicity ON (PV.Supply_Toxicity.SupplyId = PV.Supply.Id AND (PV.Supply_Toxicity.DomainId = PV.Supply.DomainId OR PV.Supply_Toxicity.DomainId IS NULL))";
            }

            // The link table joins first, then PV_System.RiskPhrase for code and version.
            if ((supplyInfoLevel & SupplyInfoLevels.RiskPhrase) == SupplyInfoLevels.RiskPhrase)
            {
                // The same NULL-or-matching DomainId rule as the toxicity join applies here.
                queryText += @" LEFT OUTER JOIN PV.Supply_RiskPhrase 
                                                ON (PV.Supply_RiskPhrase.SupplyId = PV.Supply.Id AND (PV.Supply_RiskPhrase.DomainId = PV.Supply.DomainId OR PV.Supply_RiskPhrase.DomainId IS NULL))
                                            LEFT OUTER JOIN PV_System.RiskPhrase 
                                                ON PV_System.RiskPhrase.Id = PV.Supply_RiskPhrase.RiskPhraseId";
                // The resource join is added only when the text column was selected above.
                if (resourceString != null)
                {
                    queryText += resourceString;
                }
            }

            // Safety phrases follow the same two-join pattern. Combined with the risk join, this
            // yields the row product that LoadSupplies folds back.
            if ((supplyInfoLevel & SupplyInfoLevels.SafetyPhrase) == SupplyInfoLevels.SafetyPhrase)
            {
                queryText += @" LEFT OUTER JOIN PV.Supply_SafetyPhrase 
                                                ON (PV.Supply_SafetyPhrase.SupplyId = PV.Supply.Id AND (PV.Supply_SafetyPhrase.DomainId = PV.Supply.DomainId OR PV.Supply_SafetyPhrase.DomainId IS NULL)) 
                                            LEFT OUTER JOIN PV_System.SafetyPhrase 
                                                ON PV_System.SafetyPhrase.Id = PV.Supply_SafetyPhrase.SafetyPhraseId ";
                // Appended only when the safety text was selected, keeping the SELECT and FROM
                // parts consistent.
                if (safetyPhraseResourceString != null)
                {
                    queryText += safetyPhraseResourceString;
                }
            }

            // The only filter is the id table. No domain condition is applied to PV.Supply itself.
            queryText += " WHERE  PV.Supply.Id IN (SELECT Id FROM @Ids) ";
            return queryText;
        }

        /// <summary>
        /// DOCPV-3032 : Met à jours la donnée d'intrant pour la cohérence du côté professionel lorsqu'un lien à été modifié par le centre.
        /// Le traitement effectué :
        /// - Met à jour la colonne du lien du côté professionel 
        /// - Met le flag NationalId à NULL pour la fiche produit pour garder le lien (dans le cas d'une mise à jour de donnée)
        /// </summary>
        /// <param name="supply">La fiche produit mise à jour</param>
        /// <param name="supplyCategory">Le type de produit</param>
        /// <param name="connect"></param>
        /// <returns></returns>
        protected BusinessResult<Dictionary<Guid, int>> UnlockUserDataSupplies(Lanlavik.PV.Common.Supply.Supply supply, SupplyCategories supplyCategory, ConnectBase connect)
        {
            // Both arguments are validated, and a null one is rejected before any SQL is built.
            ParameterHelper.CheckNullParameter(connect, "connect");
            ParameterHelper.CheckNullParameter(supply, "supply");

            string supplyTableParameters = string.Empty;
            string supplyParameters = string.Empty;

#pragma warning disable CA1507 // Use nameof to express symbol names
            // Value stays null unless the linked supplies are actually read. On every early exit
            // callers get a result with no dictionary.
            BusinessResult<Dictionary<Guid, int>> br = new BusinessResult<Dictionary<Guid, int>>();

            // Used only for CheckUnitKindChanged, which decides whether any unlinking happens.
            SupplyRuleService supplyRuleService = new SupplyRuleService();

            // The category picks the table and its supply-id column inserted into the statement
            // below. Example: Phyto gives PV.Phyto and PhytoId.
            switch (supplyCategory)
            {
                case SupplyCategories.Fertilizer:
                    supplyTableParameters = "Fertilizer";
                    supplyParameters = "FertilizerId";
                    break;
                case SupplyCategories.OtherSupply:
                    supplyTableParameters = "OtherSupply";
                    supplyParameters = "SupplyId";
                    break;
                case SupplyCategories.Phyto:
                    supplyTableParameters = "Phyto";
                    supplyParameters = "PhytoId";
                    break;
                case SupplyCategories.Seed:
                    supplyTableParameters = "Seed";
                    supplyParameters = "SeedId";
                    break;
                // Any other category returns the empty result without touching the database.
                default:
                    return br;
            }

            // The first statement assigns the category column its own value on rows tied to
            // supplies linked to @NationalSupplyId. The second clears NationalSupplyId and
            // IsLocked on those same linked supplies. Their order matters, because both find the
            // rows through NationalSupplyId = @NationalSupplyId, and the second statement removes
            // that link.
            string queryUpdNonCatalogDataSupplyText = string.Format(@" UPDATE PV.{0} SET PV.{0}.{1} = PV.{0}.{1}
                                                          FROM PV.{0}
                                                          INNER JOIN PV.Supply ON PV.Supply.Id = PV.{0}.{1} 
                                                          WHERE PV.Supply.NationalSupplyId = @NationalSupplyId; 
                                                          
                                                          UPDATE PV.Supply SET PV.Supply.NationalSupplyId = NULL,
                                                                               PV.Supply.IsLocked = 0
                                                          FROM PV.Supply
                                                          INNER JOIN PV.{0} ON PV.Supply.Id = PV.{0}.{1} 
                                                          WHERE PV.Supply.NationalSupplyId = @NationalSupplyId;", supplyTableParameters, supplyParameters);

            // Lists every supply, with its domain, that currently points at this supply through
            // NationalSupplyId, in any domain.
            const string querySuppySelect = @"  SELECT PV.Supply.Id AS SupplyId, PV.Supply.DomainId AS DomainId
                                            FROM PV.Supply
                                            WHERE PV.Supply.NationalSupplyId = @NationalSupplyId;";

            // Does nothing outside a ProFree or ProTFI sync. The result then keeps a null Value.
            if (NeedUpdateLockedUserData)
            {
                // The session is disposed in the finally block and completed only when br is
                // clean.
                DataAccessSession<SqlDataExceptionHandlerSupply> session = new DataAccessSession<SqlDataExceptionHandlerSupply>(connect, br);
                try
                {
                    // Unlinking happens only when the rule service reports a change of unit kind.
                    // The check reads its Value, not its violations.
                    BusinessResult<bool> unitKindChanged = supplyRuleService.CheckUnitKindChanged(supply);
                    // br.HasViolations is tested here, not unitKindChanged's own violations.
                    if (!br.HasViolations() && unitKindChanged.Value)
                    {
                        // The select runs before the unlink, so the dictionary is filled while the
                        // link still exists.
                        using (DataAccessCommand cmd = session.CreateSqlCommand(querySuppySelect))
                        {
                            cmd.ClearParams();
                            cmd.SetParam("@NationalSupplyId", supply.Id);

                            using (DataAccessReaderResult reader = cmd.ExecuteReader())
                            {
                                // Created only on this path. An empty dictionary means no supply
                                // was linked.
                                br.Value = new Dictionary<Guid, int>();

                                while (reader.Read())
                                {
                                    // The result maps each formerly linked supply to its
                                    // domain. It is read before the unlink, while
                                    // NationalSupplyId still holds the link.
                                    br.Value.Add(reader.GetGuidValue("SupplyId"), reader.GetValue<int>("DomainId"));
                                }
                            }
                        }

                        // The unlink runs only if reading the linked supplies caused no violation.
                        if (br.IsSuccess)
                        {
                            using (DataAccessCommand cmd = session.CreateSqlCommand(queryUpdNonCatalogDataSupplyText))
                            {
                                cmd.ClearParams();
                                cmd.SetParam("@NationalSupplyId", supply.Id);

                                // DOCPV-3034 : vérifie l'applicabilité du filtre cc_id
                                SyncSqlQueryService.UseContextInQuery(SyncConcept, cmd);

                                // Both statements of the formatted query run in a single command.
                                cmd.ExecuteNonQuery();
                            }
                        }
                    }

                    // Completed whether or not the unit kind changed, as long as br is successful.
                    if (br.IsSuccess)
                    {
                        session.Complete();
                    }
                }
                finally
                {
                    // Disposing without Complete rolls back whatever the session did.
                    session.Dispose();
                }
            }
            // On success Value maps each formerly linked supply id to its DomainId, for callers
            // that must handle those rows.
            return br;
#pragma warning restore CA1507
        }

        /// <summary>
        /// Change l'id d'un intrant par un autre dans les tables : ActionSupport_Supply, ActionSupply, ActionSupportSupplyTfi, SupplyBatchNumber, ItemSupplyEntry
        /// </summary>
        /// <param name="oldAndNewIds"></param>
        /// <returns></returns>
        public BusinessResult SwitchSupplies(Dictionary<Guid, Guid> oldAndNewIds)
        {
            // Switching runs in three steps that must stay in this order: copy the action rows
            // under the new ids, switch the ids in the other tables, then delete the action rows
            // under the old ids.
            BusinessResult br = new BusinessResult();
            // The connection is created here and shared by the first and last steps; the middle
            // step is passed a null Connect.
            using (Connect connect = new Connect())
            {
                // New rows exist before the old ones are removed, so a failure here leaves the old
                // data intact.
                br.Merge(AddNewActionSupportSupply(oldAndNewIds, connect));
                if (br.IsSuccess)
                {
                    // Each entry names a table and the column that holds the supply id to rewrite
                    // from old to new.
                    Dictionary<string, string> entityFieldsWithGuidReference = new Dictionary<string, string>();
                    entityFieldsWithGuidReference.Add("PV.ActionSupply", "SupplyId");
                    entityFieldsWithGuidReference.Add("PV.ActionSupportSupplyTfi", "SupplyId");
                    entityFieldsWithGuidReference.Add("PV.SupplyBatchNumber", "SupplyId");
                    entityFieldsWithGuidReference.Add("PV.ItemSupplyEntry", "SupplyId");

                    // SwitchEntityIds rewrites the listed tables for user data, using the same
                    // old-to-new map, and reports into br.
                    new CommonRuleService().SwitchEntityIds(entityFieldsWithGuidReference, oldAndNewIds, DataKinds.User, (Connect)null, br);
                }

                if (br.IsSuccess)
                {
                    // Old rows are deleted only after both earlier steps succeeded. A failure
                    // before this point leaves the new copies next to the old rows.
                    br.Merge(RemoveOldActionSupportSupply(new HashSet<Guid>(oldAndNewIds.Keys.ToList()), connect));
                }
            }
            return br;
        }

        /// <summary>
        /// Ajoute les nouveaux id dans Actionsupport_Supply avec la même valeur que l'ancien id
        /// </summary>
        /// <param name="oldAndNewIds"></param>
        /// <param name="connect"></param>
        /// <returns></returns>
        private static BusinessResult AddNewActionSupportSupply(Dictionary<Guid, Guid> oldAndNewIds, Connect connect)
        {
            // The session completes only if br stayed clean, so either every pair is copied or
            // none is.
            BusinessResult br = new BusinessResult();
            // The session is built on the caller's connection and its exception handler reports
            // into br.
            using (DataAccessSession<SqlDataExceptionHandler<object>> session = new DataAccessSession<SqlDataExceptionHandler<object>>(connect, br))
            {

                // Each execution copies the old supply's rows into a temporary table, retargets
                // the copies to the new id and inserts them back, so every other column is
                // preserved.
                string query = @"
                    SELECT * INTO #ActionSupportSupply
                    FROM PV.ActionSupport_Supply
                    WHERE DomainId = @DomainId AND SupplyId = @OldSupplyId ;
                    
                    UPDATE #ActionSupportSupply SET SupplyId = @NewSupplyId ;

                    INSERT INTO PV.ActionSupport_Supply
                    SELECT * FROM #ActionSupportSupply ; ";

                // One command serves every pair; its parameters are rebuilt on each pass.
                using (DataAccessCommand command = session.CreateSqlCommand(query))
                {
                    // Each dictionary entry maps an old supply id (the key) to its new id (the
                    // value).
                    foreach (KeyValuePair<Guid, Guid> item in oldAndNewIds)
                    {
                        command.Parameters.Clear();
                        command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                        command.Parameters.Add(SqlQueryService.CreateGuidParameter("@OldSupplyId", item.Key));
                        command.Parameters.Add(SqlQueryService.CreateGuidParameter("@NewSupplyId", item.Value));
                        command.ExecuteNonQuery();
                    }
                }

                // Complete runs only once every pair has been copied.
                if (br.IsSuccess)
                {
                    session.Complete();
                }
            }
            return br;
        }

        /// <summary>
        /// Supprime les anciennes lignes liées à l'intrant
        /// </summary>
        /// <param name="oldSupplyIds"></param>
        /// <param name="connect"></param>
        /// <returns></returns>
        private static BusinessResult RemoveOldActionSupportSupply(HashSet<Guid> oldSupplyIds, Connect connect)
        {
            // Deletes every action row of the old ids in the current domain, in one statement.
            BusinessResult br = new BusinessResult();
            using (DataAccessSession<SqlDataExceptionHandler<object>> session = new DataAccessSession<SqlDataExceptionHandler<object>>(connect, br))
            {
                // The ids come from a HashSet, so each old id appears only once in the table
                // parameter.
                string query = @"
                    DELETE PV.ActionSupport_Supply
                    WHERE DomainId = @DomainId AND SupplyId IN (SELECT Id FROM @OldSupplyIds) ";
                using (DataAccessCommand command = session.CreateSqlCommand(query))
                {
                    command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                    command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@OldSupplyIds", oldSupplyIds));
                    command.ExecuteNonQuery();
                }

                // The session completes only without violations; otherwise the old rows stay.
                if (br.IsSuccess)
                {
                    session.Complete();
                }
            }
            return br;
        }

        /// <summary>
        /// Ajoute les lignes des phrases de risques
        /// </summary>
        /// <param name="supplyId"></param>
        /// <param name="riskPhrases"></param>
        /// <param name="connect"></param>
        /// <returns></returns>
        public BusinessResult AddRiskPhrases(Guid supplyId, List<int> riskPhrases, Connect connect)
        {
            // supplyId is a value type, so only riskPhrases and connect can actually be null.
            ParameterHelper.CheckNullParameter(supplyId, "supplyId");
            ParameterHelper.CheckNullParameter(riskPhrases, "riskPhrases");
            ParameterHelper.CheckNullParameter(connect, "connect");

            BusinessResult br = new BusinessResult();
            // One row per phrase for the supply itself. The domain comes from
            // CreateDomainIdParameter.
            string riskPhraseQueryText = @" INSERT INTO PV.Supply_RiskPhrase (SupplyId, RiskPhraseId, DomainId ) 
                                        VALUES (@SupplyId, @RiskPhraseId, @DomainId );";

            // Under a pro sync a second insert gives the same phrase to every locked supply whose
            // NationalSupplyId is this supply, each row in that supply's own domain.
            if (NeedUpdateLockedUserData)
            {
                // The copy is made row by row from PV.Supply, so a supply with three locked links
                // gets three extra rows per phrase.
                riskPhraseQueryText += @" INSERT INTO PV.Supply_RiskPhrase (SupplyId, RiskPhraseId, DomainId)
                                             SELECT PV.Supply.Id,
                                                    @RiskPhraseId,
                                                    PV.Supply.DomainId
                                             FROM PV.Supply
                                             WHERE PV.Supply.NationalSupplyId = @SupplyId
                                             AND PV.Supply.IsLocked = 1;";
            }

            // Add the RiskPhrases
            using (TransactionScope ts = TransactionScopeHelper.GetNewTransactionScope(TransactionScopeOption.Required))
            {

                // Phrases are inserted one at a time, in list order.
                foreach (int riskPhrase in riskPhrases)
                {
                    // Si le code est valide (> 0)
                    if (riskPhrase > 0)
                    {
                        // Ids of 0 or less are skipped without a violation.
                        try
                        {
                            //Add the SQL command properties
                            using (SqlCommand sqlCommand = connect.CreateSqlCommand(riskPhraseQueryText))
                            {
                                sqlCommand.Parameters.Clear();
                                sqlCommand.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                                sqlCommand.Parameters.Add(SqlQueryService.CreateGuidParameter("@SupplyId", supplyId));
                                sqlCommand.Parameters.Add(SqlQueryService.CreateIntParameter("@RiskPhraseId", riskPhrase));
                                // Call to the Stored Procedure to execute the command
                                sqlCommand.ExecuteNonQuery();
                            }
                        }
                        catch (SqlException e)
                        {
                            SqlDataExceptionHandlerRiskPhrase sqlDataExceptionHandlerRiskPhrase = new SqlDataExceptionHandlerRiskPhrase();
                            sqlDataExceptionHandlerRiskPhrase.Analyze(e, br);
                            // The first SQL error stops the loop. Complete is then skipped and
                            // every phrase inserted by this call rolls back.
                            break;
                        }
                    }
                }


                // Complète la transaction si pas d'erreur de cohérence
                if (!br.HasViolations())
                {
                    // Completes only if no insert failed.
                    ts.Complete();
                }
            }
            return br;
        }

        /// <summary>
        /// Delete all the RiskPhrases by supply id list
        /// </summary>
        /// <param name="supplyIds"></param>
        /// <param name="connect"></param>
        /// <returns></returns>
        public BusinessResult DeleteRiskPhrases(List<Guid> supplyIds, Connect connect)
        {
            // An empty list returns an empty result without opening a scope.
            ParameterHelper.CheckNullParameter(supplyIds, "supplyIds");
            ParameterHelper.CheckNullParameter(connect, "connect");

            BusinessResult br = new BusinessResult();

            // The guard avoids sending an empty table parameter.
            if (supplyIds.Count > 0)
            {
                // The scope is always Required, so it joins a caller's ambient transaction.
                using (TransactionScope ts = TransactionScopeHelper.GetNewTransactionScope(TransactionScopeOption.Required))
                {
                    try
                    {
                        // Removes every risk phrase of the listed supplies in the current domain.
                        string riskPhraseQueryTextDelete = @"DELETE 
                                                FROM PV.Supply_RiskPhrase 
                                                WHERE PV.Supply_RiskPhrase.SupplyId IN (SELECT Id FROM @SupplyIds)
                                                AND PV.Supply_RiskPhrase.DomainId = @DomainId;";
                        // Either sync flag also clears the phrases of locked supplies linked to
                        // the listed ids, in any domain.
                        if (NeedUpdateLockedUserData || NeedDeleteLockedUserData)
                        {
                            riskPhraseQueryTextDelete += @" DELETE 
                                                         FROM PV.Supply_RiskPhrase
                                                         WHERE PV.Supply_RiskPhrase.SupplyId IN (SELECT PV.Supply.Id 
                                                                                                 FROM PV.Supply 
                                                                                                 WHERE PV.Supply.NationalSupplyId IN (SELECT Id FROM @SupplyIds)
                                                                                                 AND PV.Supply.IsLocked = 1 );";
                        }

                        // A single command runs one or both deletes.
                        using (SqlCommand sqlCommand = connect.CreateSqlCommand(riskPhraseQueryTextDelete))
                        {
                            sqlCommand.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                            sqlCommand.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@SupplyIds", supplyIds));
                            sqlCommand.ExecuteNonQuery();
                        }

                        // Ignore usage errors
                        if (br.AllViolationsExcept(BusinessErrorKindsPV.EntityRef.UsingError).Count == 0) ts.Complete();
                    }
                    catch (SqlException e)
                    {
                        // A failed delete leaves the scope uncompleted, which aborts the enclosing
                        // transaction.
                        SqlDataExceptionHandlerRiskPhrase sqlDataExceptionHandlerRiskPhrase = new SqlDataExceptionHandlerRiskPhrase();
                        sqlDataExceptionHandlerRiskPhrase.Analyze(e, br);
                    }
                }

            }

            return br;
        }

        /// <summary>
        /// Add the SafetyPhrases to a supply
        /// </summary>
        /// <param name="supplyId"></param>
        /// <param name="safetyPhrases"></param>
        /// <param name="connect"></param>
        /// <returns></returns>
        public BusinessResult AddSafetyPhrases(Guid supplyId, List<int> safetyPhrases, Connect connect)
        {
            // Same argument checks as AddRiskPhrases.
            ParameterHelper.CheckNullParameter(supplyId, "supplyId");
            ParameterHelper.CheckNullParameter(safetyPhrases, "safetyPhrases");
            ParameterHelper.CheckNullParameter(connect, "connect");

            BusinessResult br = new BusinessResult();

            // Inserts one safety phrase for the supply in the current domain.
            string safetyPhraseQueryTextInsert = @" INSERT INTO PV.Supply_SafetyPhrase (SupplyId, SafetyPhraseId, DomainId ) 
                                                VALUES (@SupplyId, @SafetyPhraseId, @DomainId );";


            // Under a pro sync the phrase is also copied to locked supplies linked through
            // NationalSupplyId.
            if (NeedUpdateLockedUserData)
            {
                safetyPhraseQueryTextInsert += @" INSERT INTO PV.Supply_SafetyPhrase (SupplyId, SafetyPhraseId, DomainId)
                                             SELECT PV.Supply.Id,
                                                    @SafetyPhraseId,
                                                    PV.Supply.DomainId
                                             FROM PV.Supply
                                             WHERE PV.Supply.NationalSupplyId = @SupplyId
                                             AND PV.Supply.IsLocked = 1;";
            }

            // Add the SafetyPhrases
            using (TransactionScope ts = TransactionScopeHelper.GetNewTransactionScope(TransactionScopeOption.Required))
            {

                // The inserts run in list order, each with its own command.
                foreach (int safetyPhrase in safetyPhrases)
                {
                    // Si le code est valide (> 0)
                    if (safetyPhrase > 0)
                    {
                        try
                        {
                            using (SqlCommand sqlCommandSafetyPhrase = connect.CreateSqlCommand(safetyPhraseQueryTextInsert))
                            {
                                sqlCommandSafetyPhrase.Parameters.Clear();

                                // add the SQL command properties
                                sqlCommandSafetyPhrase.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                                sqlCommandSafetyPhrase.Parameters.Add(SqlQueryService.CreateGuidParameter("@SupplyId", supplyId));
                                sqlCommandSafetyPhrase.Parameters.Add(SqlQueryService.CreateIntParameter("@SafetyPhraseId", safetyPhrase));
                                // Call to the Stored Procedure to execute the command
                                sqlCommandSafetyPhrase.ExecuteNonQuery();
                            }
                        }
                        catch (SqlException e)
                        {
                            SqlDataExceptionHandlerSafetyPhrase sqlDataExceptionHandlerSafetyPhrase = new SqlDataExceptionHandlerSafetyPhrase();
                            sqlDataExceptionHandlerSafetyPhrase.Analyze(e, br);
                            // The first error stops the loop and the scope rolls back every insert
                            // made by this call.
                            break;
                        }
                    }
                }

                // Complète la transaction si pas d'erreur de cohérence
                if (!br.HasViolations())
                {
                    // Nothing is committed unless every insert succeeded.
                    ts.Complete();
                }
            }
            return br;
        }

        /// <summary>
        /// Delete all the safetyPhrases by supply id list
        /// </summary>
        /// <param name="supplyIds"></param>
        /// <param name="connect"></param>
        /// <returns></returns>
        public BusinessResult DeleteSafetyPhrases(List<Guid> supplyIds, Connect connect)
        {
            // Null arguments are rejected. An empty list is a successful no-op.
            ParameterHelper.CheckNullParameter(supplyIds, "supplyIds");
            ParameterHelper.CheckNullParameter(connect, "connect");

            BusinessResult br = new BusinessResult();

            // The scope and the delete run only when there is at least one id.
            if (supplyIds.Count > 0)
            {
                using (TransactionScope ts = TransactionScopeHelper.GetNewTransactionScope(TransactionScopeOption.Required))
                {
                    try
                    {
                        string safetyPhraseQueryDelete = @"DELETE 
                                                    FROM PV.Supply_SafetyPhrase 
                                                    WHERE PV.Supply_SafetyPhrase.SupplyId IN (SELECT Id FROM @SupplyIds)
                                                    AND PV.Supply_SafetyPhrase.DomainId = @DomainId;";

                        // The same flags as DeleteRiskPhrases widen the delete to linked locked
                        // supplies.
                        if (NeedUpdateLockedUserData || NeedDeleteLockedUserData)
                        {
                            safetyPhraseQueryDelete += @" DELETE 
                                                         FROM PV.Supply_SafetyPhrase
                                                         WHERE PV.Supply_SafetyPhrase.SupplyId IN (SELECT PV.Supply.Id 
                                                                                                   FROM PV.Supply 
                                                                                                   WHERE PV.Supply.NationalSupplyId IN (SELECT Id FROM @SupplyIds)
                                                                                                   AND PV.Supply.IsLocked = 1 );";
                        }


                        // Both delete statements go through one command.
                        using (SqlCommand sqlCommandDelSafetyPhrase = connect.CreateSqlCommand(safetyPhraseQueryDelete))
                        {
                            sqlCommandDelSafetyPhrase.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                            sqlCommandDelSafetyPhrase.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@SupplyIds", supplyIds));
                            sqlCommandDelSafetyPhrase.ExecuteNonQuery();
                        }
                        // Ignore usage errors
                        if (br.AllViolationsExcept(BusinessErrorKindsPV.EntityRef.UsingError).Count == 0) ts.Complete();
                    }
                    catch (SqlException e)
                    {
                        // The safety-phrase handler records the error and the scope is left
                        // uncompleted.
                        SqlDataExceptionHandlerSafetyPhrase sqlDataExceptionHandlerSafetyPhrase = new SqlDataExceptionHandlerSafetyPhrase();
                        sqlDataExceptionHandlerSafetyPhrase.Analyze(e, br);
                    }
                }

            }

            return br;

        }

        /// <summary>
        /// Add the toxicity information to a supply
        /// </summary>
        /// <param name="supplyId"></param>
        /// <param name="toxicities"></param>
        /// <param name="connect"></param>
        /// <returns></returns>
        public BusinessResult AddToxicities(Guid supplyId, Toxicities toxicities, Connect connect)
        {
            // toxicities is an enum value, so its null check cannot fail.
            ParameterHelper.CheckNullParameter(supplyId, "supplyId");
            ParameterHelper.CheckNullParameter(toxicities, "toxicities");
            ParameterHelper.CheckNullParameter(connect, "connect");

            BusinessResult br = new BusinessResult();

            // Inserts one toxicity row per flag for the supply.
            string toxicityQueryText = @" INSERT INTO PV.Supply_Toxicity (SupplyId, ToxicityId, DomainId ) 
                                        VALUES (@SupplyId, @ToxicityId, @DomainId );";

            // Under a pro sync each flag is also written for locked supplies linked through
            // NationalSupplyId.
            if (NeedUpdateLockedUserData)
            {
                toxicityQueryText += @" INSERT INTO PV.Supply_Toxicity (SupplyId, ToxicityId, DomainId)
                                             SELECT PV.Supply.Id,
                                                    @ToxicityId,
                                                    PV.Supply.DomainId
                                             FROM PV.Supply
                                             WHERE PV.Supply.NationalSupplyId = @SupplyId
                                             AND PV.Supply.IsLocked = 1;";
            }

            // All flags share one Required scope, so they commit together.
            using (TransactionScope ts = TransactionScopeHelper.GetNewTransactionScope(TransactionScopeOption.Required))
            {
                // Add toxicity information
                foreach (Toxicities toxicity in EnumHelperPV.GetAllSelectedItems<Toxicities>(toxicities))
                {
                    // The to not add None 
                    if (toxicity != Toxicities.None && (toxicities & toxicity) == toxicity)
                    {
                        // Only flags that are not None and are fully contained in toxicities are
                        // inserted.
                        try
                        {
                            using (SqlCommand sqlCommandEnvironmentalFootprintProduct = connect.CreateSqlCommand(toxicityQueryText))
                            {
                                sqlCommandEnvironmentalFootprintProduct.Parameters.Clear();
                                sqlCommandEnvironmentalFootprintProduct.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                                sqlCommandEnvironmentalFootprintProduct.Parameters.Add(SqlQueryService.CreateGuidParameter("@SupplyId", supplyId));
                                sqlCommandEnvironmentalFootprintProduct.Parameters.Add(SqlQueryService.CreateIntParameter("@ToxicityId", (int)toxicity));
                                // Call to the Stored Procedure to execute the command
                                sqlCommandEnvironmentalFootprintProduct.ExecuteNonQuery();
                            }
                        }
                        catch (SqlException e)
                        {
                            // An SQL error stops the insertion and records a violation, so the
                            // scope does not complete.
                            SqlDataExceptionHandlerSupply sqlDataExceptionHandlerSupply = new SqlDataExceptionHandlerSupply();
                            sqlDataExceptionHandlerSupply.Analyze(e, br);
                            break;
                        }
                    }
                }

                // Complète la transaction si pas d'erreur de cohérence
                if (!br.HasViolations())
                {
                    ts.Complete();
                }
            }
            return br;
        }

        /// <summary>
        /// Delete all the toxicity information by supply id list
        /// </summary>
        /// <param name="supplyIds"></param>
        /// <param name="connect"></param>
        /// <returns></returns>
        public BusinessResult DeleteToxicities(List<Guid> supplyIds, Connect connect)
        {
            // The same guards as the phrase deletes.
            ParameterHelper.CheckNullParameter(supplyIds, "supplyIds");
            ParameterHelper.CheckNullParameter(connect, "connect");

            BusinessResult br = new BusinessResult();

            // An empty list skips the delete and returns an empty result.
            if (supplyIds.Count > 0)
            {
                using (TransactionScope ts = TransactionScopeHelper.GetNewTransactionScope(TransactionScopeOption.Required))
                {
                    try
                    {
                        string toxicityQueryTextDelete = @"DELETE 
                                                FROM PV.Supply_Toxicity 
                                                WHERE PV.Supply_Toxicity.SupplyId IN (SELECT Id FROM @SupplyIds)
                                                AND PV.Supply_Toxicity.DomainId = @DomainId;";

                        // Either sync flag extends the delete to the toxicities of linked locked
                        // supplies.
                        if (NeedUpdateLockedUserData || NeedDeleteLockedUserData)
                        {
                            toxicityQueryTextDelete += @" DELETE 
                                                         FROM PV.Supply_Toxicity
                                                         WHERE PV.Supply_Toxicity.SupplyId IN (SELECT PV.Supply.Id 
                                                                                                 FROM PV.Supply 
                                                                                                 WHERE PV.Supply.NationalSupplyId IN (SELECT Id FROM @SupplyIds)
                                                                                                 AND PV.Supply.IsLocked = 1 );";
                        }

                        using (SqlCommand sqlCommand = connect.CreateSqlCommand(toxicityQueryTextDelete))
                        {
                            sqlCommand.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                            sqlCommand.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@SupplyIds", supplyIds));
                            sqlCommand.ExecuteNonQuery();
                        }

                        // Ignore usage errors
                        if (br.AllViolationsExcept(BusinessErrorKindsPV.EntityRef.UsingError).Count == 0) ts.Complete();
                    }
                    catch (SqlException e)
                    {
                        // The SQL error is analyzed with the risk-phrase handler, which records it
                        // on br.
                        SqlDataExceptionHandlerRiskPhrase sqlDataExceptionHandlerRiskPhrase = new SqlDataExceptionHandlerRiskPhrase();
                        sqlDataExceptionHandlerRiskPhrase.Analyze(e, br);
                    }
                }

            }

            return br;

        }
        /// <summary>
        /// Get the list of supply used on a plot
        /// </summary>
        /// <param name="supportId">Id of the plot</param>
        /// <param name="connect"></param>
        /// <returns></returns>
        /// <throws>SqlException</throws>
        public static BusinessResult<HashSet<Guid>> GetSupplyIdsUsedOnPlot(Guid supportId, ConnectBase connect)
        {
            // Despite the name, supportId is passed as the support matched against
            // ActionSupport_Supply.SupportId.
            ParameterHelper.CheckNullParameter(supportId, "supportId");
            BusinessResult<HashSet<Guid>> br = new BusinessResult<HashSet<Guid>>();

            HashSet<Guid> supplyIds;
            // The session wraps the caller's connection and completes only without violations.
            using (DataAccessSession<SqlDataExceptionHandler<object>> session = new DataAccessSession<SqlDataExceptionHandler<object>>(connect, br))
            {
                // Only actions whose ActionStatusId is 1 are counted, restricted to the current
                // domain.
                string query = @"SELECT ASS.SupplyId
                                FROM PV.ActionSupport_Supply ASS
                                INNER JOIN PV.Action A ON (A.Id = ASS.ActionId AND A.DomainId = ASS.DomainId)
                                WHERE A.ActionStatusId = 1
                                AND ASS.DomainId = @DomainId
                                AND ASS.SupportId = @SupportId";

                using (DataAccessCommand sqlCommand = session.CreateSqlCommand(query))
                {
                    // The domain id is passed explicitly here instead of through
                    // CreateDomainIdParameter.
                    sqlCommand.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());
                    sqlCommand.SetParam("@SupportId", supportId);
                    using (DataAccessReaderResult reader = sqlCommand.ExecuteReader())
                    {
                        // The HashSet removes duplicates when a supply is used by several actions
                        // on the same support.
                        supplyIds = new HashSet<Guid>();
                        while (reader.Read())
                        {
                            supplyIds.Add(reader.GetGuidValue("SupplyId"));
                        }
                    }
                }

                // Complete is called only when br has no violations.
                if (br.IsSuccess)
                {
                    session.Complete();
                }
            }
            // supplyIds is assigned inside the reader block. An SqlException from the reader is
            // not caught in this method.
            br.Value = supplyIds;

            return br;
        }

        /// <summary>
        /// Returns, for each farm group id in the list, the supply kind ids that are used by at
        /// least one seed of that group in the current domain.
        /// </summary>
        public static Dictionary<Guid, List<int>> GetUsedSupplyKindsInSeeds(
            IList<Guid> farmGroupIds, ConnectBase connect, BusinessResult br)
        {
            List<string> subQueries = new List<string>();
            // Non-empty ids are answered by a cross join with the @FarmGroupIds table, keeping
            // kinds that have at least one matching seed.
            if (farmGroupIds.Any(item => item != Guid.Empty))
            {
                // Each row pairs a supply kind id with the farm group id of the table row it
                // matched.
                subQueries.Add(@"
SELECT SK.Id, FGIds.Id AS FarmGroupId
FROM PV_System.SupplyKind SK,
   @FarmGroupIds FGIds
WHERE 
   SK.SupplyCategoryId = 2 AND 
   EXISTS ( 
      SELECT 1
      FROM PV.Supply 
         INNER JOIN PV.Seed ON PV.Seed.SeedId = PV.Supply.Id AND PV.Supply.DomainId = PV.Seed.DomainId
      WHERE PV.Supply.SupplyKindId = SK.Id AND PV.Supply.DomainId = @DomainId AND PV.Seed.FarmGroupId = FGIds.Id)
");
            }
            // An empty Guid in the list stands for seeds with no farm group. It is answered by a
            // separate query on FarmGroupId IS NULL.
            if (farmGroupIds.Any(item => item == Guid.Empty))
            {
                // The all-zero literal tags these rows so they are grouped under the empty Guid
                // key, the same key the caller passed.
                subQueries.Add(@"
SELECT SK.Id, CAST('00000000-0000-0000-0000-000000000000' AS UNIQUEIDENTIFIER) AS FarmGroupId
FROM PV_System.SupplyKind SK
WHERE 
   SK.SupplyCategoryId = 2 AND 
   EXISTS ( 
      SELECT 1
      FROM PV.Supply 
         INNER JOIN PV.Seed ON PV.Seed.SeedId = PV.Supply.Id AND PV.Supply.DomainId = PV.Seed.DomainId
      WHERE PV.Supply.SupplyKindId = SK.Id AND PV.Supply.DomainId = @DomainId AND PV.Seed.FarmGroupId IS NULL)
");
            }
            // An empty farmGroupIds list yields no subquery and returns an empty dictionary
            // without any SQL.
            if (subQueries.Count == 0) return new Dictionary<Guid, List<int>>();
            // When both kinds of ids are present, the two queries are combined with UNION ALL and
            // read in one pass.
            return ExecuteGetUsedSupplyKindsQuery(
                string.Join("\n\nunion all\n\n", subQueries),
                farmGroupIds,
                connect, br);
        }

        /// <summary>
        /// Same structure as the seed method, applied to fertilizers.
        /// </summary>
        public static Dictionary<Guid, List<int>> GetUsedSupplyKindsInFertilizer(
            IList<Guid> farmGroupIds, ConnectBase connect, BusinessResult br)
        {
            List<string> subQueries = new List<string>();
            // Fertilizer rows are matched through FertilizerId and their own FarmGroupId.
            if (farmGroupIds.Any(item => item != Guid.Empty))
            {
                subQueries.Add(@"
SELECT SK.Id, FGIds.Id AS FarmGroupId
FROM PV_System.SupplyKind SK,
    @FarmGroupIds FGIds
WHERE 
    SK.SupplyCategoryId = 4 AND 
    EXISTS ( 
        SELECT 1
        FROM PV.Supply 
            INNER JOIN PV.Fertilizer on PV.Fertilizer.FertilizerId = PV.Supply.Id AND PV.Supply.DomainId = PV.Fertilizer.DomainId
        WHERE PV.Supply.SupplyKindId = SK.Id AND PV.Supply.DomainId = @DomainId AND PV.Fertilizer.FarmGroupId = FGIds.Id)
");
            }
            if (farmGroupIds.Any(item => item == Guid.Empty))
            {
                subQueries.Add(@"
SELECT SK.Id, CAST('00000000-0000-0000-0000-000000000000' AS UNIQUEIDENTIFIER) AS FarmGroupId
FROM PV_System.SupplyKind SK
WHERE 
    SK.SupplyCategoryId = 4 AND 
    EXISTS ( 
        SELECT 1
        FROM PV.Supply 
            INNER JOIN PV.Fertilizer ON PV.Fertilizer.FertilizerId = PV.Supply.Id AND PV.Supply.DomainId = PV.Fertilizer.DomainId
        WHERE PV.Supply.SupplyKindId = SK.Id AND PV.Supply.DomainId = @DomainId AND PV.Fertilizer.FarmGroupId IS NULL)
");
            }
            // With no ids the result is an empty dictionary.
            if (subQueries.Count == 0) return new Dictionary<Guid, List<int>>();
            return ExecuteGetUsedSupplyKindsQuery(
                string.Join("\n\nunion all\n\n", subQueries),
                farmGroupIds,
                connect, br);
        }

        /// <summary>
        /// Same structure again for other supplies; here the cross join is written with explicit
        /// CROSS JOIN syntax.
        /// </summary>
        public static Dictionary<Guid, List<int>> GetUsedSupplyKindsInOtherSupply(
            IList<Guid> farmGroupIds, ConnectBase connect, BusinessResult br)
        {
            List<string> subQueries = new List<string>();
            // Other supplies are matched through PV.OtherSupply.SupplyId.
            if (farmGroupIds.Any(item => item != Guid.Empty))
            {
                // Only kinds with at least one matching supply in the group are returned.
                subQueries.Add(@"
SELECT SK.Id, FGIds.Id AS FarmGroupId
FROM PV_System.SupplyKind SK
    CROSS JOIN @FarmGroupIds FGIds
WHERE 
    SK.SupplyCategoryId = 8 AND 
    EXISTS ( 
        SELECT 1
        FROM PV.Supply 
            INNER JOIN PV.OtherSupply ON PV.OtherSupply.SupplyId = PV.Supply.Id AND PV.Supply.DomainId = PV.OtherSupply.DomainId
        WHERE PV.Supply.SupplyKindId = SK.Id AND PV.Supply.DomainId = @DomainId AND PV.OtherSupply.FarmGroupId = FGIds.Id)
");
            }
            if (farmGroupIds.Any(item => item == Guid.Empty))
            {
                subQueries.Add(@"
SELECT SK.Id, CAST('00000000-0000-0000-0000-000000000000' AS UNIQUEIDENTIFIER) AS FarmGroupId
FROM PV_System.SupplyKind SK
WHERE 
    SK.SupplyCategoryId = 8 AND 
    EXISTS ( 
        SELECT 1
        FROM PV.Supply 
            INNER JOIN PV.OtherSupply ON PV.OtherSupply.SupplyId = PV.Supply.Id AND PV.Supply.DomainId = PV.OtherSupply.DomainId
        WHERE PV.Supply.SupplyKindId = SK.Id AND PV.Supply.DomainId = @DomainId AND PV.OtherSupply.FarmGroupId IS NULL)
");
            }
            // The empty case returns at once, as in the other two methods.
            if (subQueries.Count == 0) return new Dictionary<Guid, List<int>>();
            return ExecuteGetUsedSupplyKindsQuery(
                string.Join("\n\nunion all\n\n", subQueries),
                farmGroupIds,
                connect, br);
        }

        /// <summary>
        /// Runs the combined query and groups the rows into a dictionary keyed by farm group id.
        /// </summary>
        private static Dictionary<Guid, List<int>> ExecuteGetUsedSupplyKindsQuery(string query, IList<Guid> farmGroupIds, ConnectBase connect, BusinessResult br)
        {
            // Every requested id ends up as a key, even those without rows.
            Dictionary<Guid, List<int>> res = new Dictionary<Guid, List<int>>();

            using (DataAccessSession<SqlDataExceptionHandler<object>> session = new DataAccessSession<SqlDataExceptionHandler<object>>(connect, br))
            {
                using (DataAccessCommand cmd = session.CreateSqlCommand(query))
                {
                    // Both parameters are bound even when the query contains only the IS NULL
                    // part.
                    cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                    // The whole list, including any empty Guid, is passed as the table parameter.
                    cmd.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@FarmGroupIds", farmGroupIds));

                    using (DataAccessReaderResult reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            // FarmGroupId is read as a Guid; the IS NULL branch yields the empty
                            // Guid.
                            Guid farmGroupId = reader.GetValue<Guid>("FarmGroupId");
                            int supplyKindId = reader.GetValue<int>("Id");
                            List<int> supplyKindIdList;
                            // TryGetValue creates the list the first time a group appears, then
                            // appends to it on later rows.
                            if (!res.TryGetValue(farmGroupId, out supplyKindIdList))
                            {
                                supplyKindIdList = new List<int>();
                                res.Add(farmGroupId, supplyKindIdList);
                            }
                            supplyKindIdList.Add(supplyKindId);
                        }
                    }

                    // The session completes only when br is clean.
                    if (br.IsSuccess)
                    {
                        session.Complete();
                    }

                    // Fills the gaps. Example: ids A and B with rows only for A give A with its
                    // kinds and B with an empty list.
                    foreach (Guid id in farmGroupIds.Where(id => !res.ContainsKey(id)))
                    {
                        res.Add(id, new List<int>());
                    }

                    // The return sits inside the using blocks, so the command and session are
                    // disposed after it.
                    return res;
                }
            }
        }

        /// <summary>
        /// Returns the supply kind ids used by at least one phyto in the current domain, with no
        /// farm group dimension.
        /// </summary>
        public static List<int> GetUsedSupplyKindsInPhyto(ConnectBase connect, BusinessResult br)
        {
            // Only supply kinds with at least one phyto supply in the domain are returned.
            const string query = @"
SELECT SK.Id
FROM PV_System.SupplyKind SK
WHERE 
   SK.SupplyCategoryId = 1 AND 
   EXISTS ( 
      SELECT 1
      FROM PV.Supply 
         INNER JOIN PV.Phyto ON PV.Phyto.PhytoId = PV.Supply.Id AND PV.Supply.DomainId = PV.Phyto.DomainId
      WHERE PV.Supply.SupplyKindId = SK.Id AND PV.Supply.DomainId = @DomainId)
";
            // Filled in row order. An empty list means no phyto uses any kind.
            List<int> supplyKindIdList = new List<int>();

            using (DataAccessSession<SqlDataExceptionHandler<object>> session = new DataAccessSession<SqlDataExceptionHandler<object>>(connect, br))
            {
                using (DataAccessCommand cmd = session.CreateSqlCommand(query))
                {
                    cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());

                    using (DataAccessReaderResult reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            int supplyKindId = reader.GetValue<int>("Id");
                            supplyKindIdList.Add(supplyKindId);
                        }
                    }

                    // Complete only without violations; the list is returned either way.
                    if (br.IsSuccess)
                    {
                        session.Complete();
                    }

                    return supplyKindIdList;
                }
            }
        }

        #endregion
    }
}
