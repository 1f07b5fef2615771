/*
 * Updates phytosanitary products and loads their uses from the database. UpdatePhytos handles each
 * product in its own new transaction and connection: it unlocks user data, runs an UPDATE, creates
 * the product through AddPhytos when a sync update matched no row, updates the supply part with
 * info levels derived from the filter, and rewrites compositions. The transaction is committed
 * only when the shared BusinessResult has no violations. LoadPhytoUses may read unit conversions
 * and a sync threshold, builds its query with BuildLoadPhytoUsesQuery, binds the table parameter
 * for the branch that query chose, and maps each row through MapPhytoUse. The violation checks
 * test the accumulated result, so they also see violations recorded for earlier products in the
 * same call.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Transactions;
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.List.Unit;
using Lanlavik.PV.Common.Sync;
using Lanlavik.PV.Common.Supply;
using Lanlavik.PV.Common.Supply.Phyto;
using Lanlavik.PV.Common.Threshold;
using Lanlavik.Progiciel.Data;
using Microsoft.Data.SqlClient;

using Lanlavik.PV.Core.Action;
using Lanlavik.PV.Core.Supply;
using Lanlavik.PV.Core.Supply.Phyto;

namespace Lanlavik.PV.Core.Supply.Phyto
{
    /// <summary>Classe des méthodes d'accès aux données pour les produits phytosanitaires</summary>
    public partial class PhytoDalService : SupplyDalService
    {
        #region Méthodes publiques

        /// <summary>
        /// Mets à jour les informations d'un produit phytosanitaire
        /// </summary>
        /// <param name="phytos">Les produits phytosanitaires à mettre à jour</param>
        /// <param name="phytoFilter">Le filtre de chargement des produits phytosanitaires</param>
        /// <returns>Résultat de l'opération de mise à jour</returns>
        public BusinessResult UpdatePhytos(PhytoCollection phytos, PhytoFilter phytoFilter)
        {
            // Contrôle des paramètres d'entrée
            ParameterHelper.CheckNullParameter(phytos, "phytos");
            ParameterHelper.CheckNullParameter(phytoFilter, "phytoFilter");
            // PhytoInfoLevels is required only outside sync mode, because in sync mode every
            // branch below is chosen by FilterInfoLevels alone and the flags are never read.
            if (phytoFilter.FilterInfoLevels != FilterInfoLevels.Sync)
            {
                ParameterHelper.CheckNullParameter(phytoFilter.PhytoInfoLevels, "phytoFilter.PhytoInfoLevels");
            }
            SyncSqlQueryService.CheckSyncNullParameter(phytoFilter.FilterInfoLevels == FilterInfoLevels.Sync);

            var businessResult = new BusinessResult();
            BusinessResult businessResultTemp;

            string sqlCommand = @" UPDATE PV.Phyto SET  IsForSeedTreatment = @IsForSeedTreatment,
                                                IsForBioTreatment = @IsForBioTreatment,
                                                LastDateForUse = @LastDateForUse,
                                                OutdoorReentryDelay = @OutdoorReentryDelay,
                                                IndoorReentryDelay = @IndoorReentryDelay,
                                                Url = @Url,
                                                DelayAfterApplication = @DelayAfterApplication
                                                WHERE (PhytoId = @PhytoId) and (DomainId = @DomainId);";
            // The second statement copies the same values onto locked supplies whose
            // NationalSupplyId is this product's Id. It reuses the parameters of the first
            // statement, so the whole batch runs as one command.
            if (NeedUpdateLockedUserData)
            {
                sqlCommand += @" UPDATE PV.Phyto
                                                SET PV.Phyto.IsForSeedTreatment = @IsForSeedTreatment,
                                                    PV.Phyto.IsForBioTreatment = @IsForBioTreatment,
                                                    PV.Phyto.LastDateForUse = @LastDateForUse,
                                                    PV.Phyto.OutdoorReentryDelay = @OutdoorReentryDelay,
                                                    PV.Phyto.IndoorReentryDelay = @IndoorReentryDelay,
                                                    PV.Phyto.Url = @Url,
                                                    PV.Phyto.DelayAfterApplication = @DelayAfterApplication
                                                 FROM PV.Phyto
                                                 INNER JOIN PV.Supply ON PV.Supply.Id = PV.Phyto.PhytoId
                                                 WHERE PV.Supply.NationalSupplyId = @PhytoId
                                                 AND PV.Supply.IsLocked = 1;";
            }

            SqlCommand commandDB;
            // Filled with the Id of each product that reaches the supply update without
            // violations.
            var isNotDeleted = new List<Guid>();
            foreach (Common.Supply.Phyto.Phyto phyto in phytos)
            {
                try
                {
                    if (phyto != null)
                    {
                        // RequiresNew gives each product its own transaction, independent of any
                        // ambient one. A product whose scope is not completed is rolled back
                        // without undoing products already committed.
                        using (TransactionScope transactionScope = TransactionScopeHelper.GetNewTransactionScope(TransactionScopeOption.RequiresNew))
                        {
                            using (var connect = new Connect())
                            {
                                connect.Open();

                                // The supply part is written only in sync mode or when the Supply
                                // flag is set. Otherwise the record is locked with the sync
                                // context, unless the levels are exactly Uses, in which case
                                // neither happens.
                                if ((phytoFilter.FilterInfoLevels == FilterInfoLevels.Sync) || ((phytoFilter.PhytoInfoLevels & PhytoInfoLevels.Supply) == PhytoInfoLevels.Supply))
                                {
                                    businessResultTemp = UnlockUserDataPhytos(phyto, connect);
                                    businessResult.Merge(businessResultTemp);

                                    // The UPDATE is skipped as soon as any violation is in the
                                    // result, including one that UnlockUserDataPhytos has just
                                    // merged in.
                                    if (!businessResult.HasViolations())
                                    {
                                        using (commandDB = connect.CreateSqlCommand(sqlCommand))
                                        {
                                            // @PhytoId and @DomainId serve both statements of the
                                            // batch, so a product's Id is matched against PhytoId
                                            // in the first statement and against NationalSupplyId
                                            // in the second.
                                            commandDB.Parameters.Clear();
                                            commandDB.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                                            commandDB.Parameters.Add(SqlQueryService.CreateGuidParameter("@PhytoId", phyto.Id));
                                            // The availability flags are cast to int to fill
                                            // integer parameters.
                                            commandDB.Parameters.Add(SqlQueryService.CreateIntParameter("@IsForSeedTreatment", (int)phyto.PhytoDescription.IsAvailableForSeedTreatment));
                                            commandDB.Parameters.Add(SqlQueryService.CreateIntParameter("@IsForBioTreatment", (int)phyto.PhytoDescription.IsAvailableForBioTreatment));
                                            commandDB.Parameters.Add(SqlQueryService.CreateDateParameter("@LastDateForUse", phyto.PhytoDescription.LastDateForUse));
                                            commandDB.Parameters.Add(SqlQueryService.CreateIntParameter("@OutdoorReentryDelay", phyto.PhytoDescription.OutdoorReentryDelay));
                                            commandDB.Parameters.Add(SqlQueryService.CreateIntParameter("@IndoorReentryDelay", phyto.PhytoDescription.IndoorReentryDelay));
                                            commandDB.Parameters.Add(SqlQueryService.CreateStringParameter("@Url", phyto.PhytoDescription.Url, false));
                                            commandDB.Parameters.Add(SqlQueryService.CreateIntParameter("@DelayAfterApplication", phyto.PhytoDescription.DelayAfterApplication));
                                            // Attaches the sync concept to the command before it
                                            // runs.
                                            SyncSqlQueryService.UseContextInQuery(SyncConcept, commandDB);

                                            // On regarde si le produit phyto à mettre à jour existe bien
                                            // Dans le cas contraire, on le crée
                                            if (commandDB.ExecuteNonQuery() == 0)
                                            {
                                                // ExecuteNonQuery counts affected rows for the whole
                                                // batch. A result of 0 therefore means that neither
                                                // the product row nor any locked copy was updated.
                                                if (phytoFilter.FilterInfoLevels != FilterInfoLevels.Sync)
                                                {
                                                    // Outside sync mode, a missing product is recorded
                                                    // as a not-exist error on that entity. The violation
                                                    // then blocks the commit below.
                                                    businessResult.EntitiesRef[phyto]
                                                        .Violations.Add(BusinessErrorKindsPV.EntityRef.NotExistError, BusinessViolationLevel.Error,
                                                            "Common.Message.ErrorEntityNotExist");
                                                }
                                                else
                                                {
                                                    // Mettre à jour un produit phyto synchronisé
                                                    var phytoCollection = new PhytoCollection { phyto };
                                                    // In sync mode the missing product is created
                                                    // through AddPhytos, using the same filter and a
                                                    // collection that holds only this product.
                                                    businessResultTemp = AddPhytos(phytoCollection, phytoFilter);
                                                    businessResult.Merge(businessResultTemp);
                                                }
                                            }
                                        }
                                    }
                                }
                                else if(phytoFilter.PhytoInfoLevels != PhytoInfoLevels.Uses)
                                {
                                    SyncSqlQueryService.LockRecordWithSyncContext(SyncConcept, "PV.Phyto", new List<TableKeyColumn>{new TableKeyColumn{Name = "PhytoId", Value = phyto.Id.ToString()}}, connect, businessResult);
                                }

                                // Reached both after the UPDATE path and after the lock path, so
                                // the supply update below also runs when only record locking took
                                // place.
                                if (!businessResult.HasViolations())
                                {
                                    isNotDeleted.Add(phyto.Id);
                                    // Maps the phyto flags onto supply info levels. For example,
                                    // Supply | Description | Compositions gives Base |
                                    // Descriptions, and None keeps None. In sync mode all four
                                    // supply levels are set.
                                    var filter = SupplyInfoLevels.None;
                                    if ((phytoFilter.FilterInfoLevels == FilterInfoLevels.Sync) || (phytoFilter.PhytoInfoLevels != PhytoInfoLevels.None))
                                    {
                                        if ((phytoFilter.FilterInfoLevels == FilterInfoLevels.Sync) || ((phytoFilter.PhytoInfoLevels & PhytoInfoLevels.Supply) == PhytoInfoLevels.Supply))
                                        {
                                            filter = filter | SupplyInfoLevels.Base;
                                        }
                                        if ((phytoFilter.FilterInfoLevels == FilterInfoLevels.Sync) || ((phytoFilter.PhytoInfoLevels & PhytoInfoLevels.Description) == PhytoInfoLevels.Description))
                                        {
                                            filter = filter | SupplyInfoLevels.Descriptions;
                                        }
                                        if ((phytoFilter.FilterInfoLevels == FilterInfoLevels.Sync) || ((phytoFilter.PhytoInfoLevels & PhytoInfoLevels.Permissions) == PhytoInfoLevels.Permissions))
                                        {
                                            filter = filter | SupplyInfoLevels.Permissions;
                                        }
                                        if ((phytoFilter.FilterInfoLevels == FilterInfoLevels.Sync) || ((phytoFilter.PhytoInfoLevels & PhytoInfoLevels.Safenesses) == PhytoInfoLevels.Safenesses))
                                        {
                                            filter = filter | SupplyInfoLevels.Safenesses;
                                        }
                                    }
                                    var suppliesTemp = new SupplyCollection { phyto };
                                    // UpdateSupplies is called even when the filter is None, and
                                    // it shares this connection and transaction.
                                    businessResultTemp = UpdateSupplies(suppliesTemp, filter, phytoFilter.MergeLevel, connect);
                                    businessResult.Merge(businessResultTemp);

                                    // Compositions are replaced rather than merged: every
                                    // composition of the product is deleted first, then the
                                    // collection is added back.
                                    if ((phytoFilter.FilterInfoLevels == FilterInfoLevels.Sync) || ((phytoFilter.PhytoInfoLevels & PhytoInfoLevels.Compositions) == PhytoInfoLevels.Compositions))
                                    {
                                        // The delete runs for every product that reaches this
                                        // branch. Adding back is skipped when the product is
                                        // locked or has no compositions, which leaves it with
                                        // none.
                                        businessResultTemp = DeletePhytoCompositions(null, new PhytoCompositionFilter { PhytoIds = new List<Guid> { phyto.Id } }, connect);
                                        businessResult.Merge(businessResultTemp);

                                        // Il ne faut pas recréer les compositions d'un phyto verrouillé
                                        if (businessResult.IsSuccess && phyto.SupplyDescription.IsLocked == 0  && phyto.PhytoCompositions != null && phyto.PhytoCompositions.Any())
                                        {
                                            // Si la méthode d'unité est en mode "Commune", on interdit l'ajout de composition en unité "PPM"
                                            businessResultTemp = AddPhytoCompositions(phyto.Id, phyto.PhytoCompositions, new PhytoCompositionFilter { UnitId = phyto.SupplyDescription.UnitId }, connect);
                                            // The unit of the supply description goes to
                                            // AddPhytoCompositions through the filter.
                                            businessResult.Merge(businessResultTemp);
                                        }
                                    }
                                }
                            }
                            
                            // Runs after the connection is disposed. Leaving the scope without
                            // Complete rolls back every statement made for this product.
                            if (!businessResult.HasViolations())
                            {
                                transactionScope.Complete();
                            }
                        }
                    }
                }
                catch (SqlException sqlException)
                {
                    // Maps the SQL error onto the product in businessResult and rethrows it. The
                    // remaining products, SaveReto and ResetPersistence are then not reached, and
                    // the current scope rolls back.
                    new SqlDataExceptionHandlerPhyto().Analyze(sqlException, phyto, businessResult);
                    throw;
                }
            }

            // Runs once for the whole collection after the loop, whether or not violations were
            // recorded.
            SaveReto(phytos, null, businessResult);

            // réinitialiser les produits phyto de la persistance
            ActionDalService.ResetPersistence(phytos.Select(item => item.Id), null, businessResult);

            // Holds the merged outcome of every product processed.
            return businessResult;
        }

        /// <summary>
        /// Charge la liste des usages des produits phytosanitaires
        /// </summary>
        /// <param name="phytoUseFilter">Le filtre de chargement des usages des produits phytosanitaires</param>
        /// <returns>Usages des produits phytosanitaires (vide en cas d'erreur)</returns>
        public BusinessResult<PhytoUseCollection> LoadPhytoUses(PhytoUseFilter phytoUseFilter)
        {
            ParameterHelper.CheckNullParameter(phytoUseFilter, "phytoUseFilter");
            if (phytoUseFilter.FilterInfoLevels != FilterInfoLevels.Sync)
            {
                // Outside sync mode PhytoIds must be set, because the query builder and the
                // parameter binding both read its Count.
                ParameterHelper.CheckNullParameter(phytoUseFilter.PhytoIds, "PhytoIds");
            }
            SyncSqlQueryService.CheckSyncNullParameter(phytoUseFilter.FilterInfoLevels == FilterInfoLevels.Sync);

            // Stays 0 outside sync mode. In sync mode it holds the threshold read below and is
            // passed to CompleteQuery and SaveLastEntityId.
            var lastEntityId = 0;
            // Value stays null if the lookups below fail or the reader never opens, so callers
            // must test for null as well as for an empty collection.
            var result = new BusinessResult<PhytoUseCollection> { Value = null };
            Dictionary<Guid, decimal> unitConversions = null;
            // Read once per call and used both by MapPhytoUse and by the row filter below.
            var syncAction = SyncSqlQueryService.GetSyncAction();
            using (var connect = new Connect())
            {
                connect.Open();
                // Conversions are loaded once per call and shared by every mapped row. In any
                // other mode the dictionary stays null, and MapPhytoUse returns doses unconverted.
                if (phytoUseFilter.UnitConversionMode == UnitConversionMode.Common)
                {
                    unitConversions = CommonUnitRuleDalService.GetUnitConversions(UnitUsageKinds.PhytoUnitUseUsage, connect, result);
                }

                if (phytoUseFilter.FilterInfoLevels == FilterInfoLevels.Sync)
                {
                    lastEntityId = ThresholdService.GetThresholdValue(ThresholdConcept.PhytoUse_List, connect, result);
                }

                // Either lookup above can record a failure into result. In that case the query is
                // never run.
                if (result.IsSuccess)
                {
                    try
                    {
                        string sqlCommand = BuildLoadPhytoUsesQuery(phytoUseFilter);

                        using (var commandDB = connect.CreateSqlCommand(sqlCommand))
                        {
                            commandDB.Parameters.Clear();
                            commandDB.Parameters.Add(SqlQueryService.CreateDomainIdParameter());

                            // These branches must match BuildLoadPhytoUsesQuery exactly, so that
                            // every table variable the query names is bound. The sync test comes
                            // first so that a null PhytoIds is never read in sync mode.
                            if (phytoUseFilter.FilterInfoLevels != FilterInfoLevels.Sync && phytoUseFilter.PhytoIds.Count > 0)
                            {
                                commandDB.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@Ids", phytoUseFilter.PhytoIds));
                            }
                            else if(phytoUseFilter.SyncFilter != null)
                            {
                                if (phytoUseFilter.SyncFilter.IdsToLoad?.Count > 0)
                                {
                                    commandDB.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@PhytoUseIds", phytoUseFilter.SyncFilter.IdsToLoad));
                                }
                            }

                            // Only sync mode passes the last processed Id to CompleteQuery.
                            if (phytoUseFilter.FilterInfoLevels == FilterInfoLevels.Sync)
                            {
                                SqlQueryService.CompleteQuery(commandDB, "PV.PhytoUse", "Id", lastEntityId);
                            }
                            else
                            {
                                SqlQueryService.CompleteQuery(commandDB, "PV.PhytoUse", "Id");
                            }

                            using (var dataReader = commandDB.ExecuteReader())
                            {
                                // The collection is created only after the reader opens, which
                                // keeps Value null when ExecuteReader throws.
                                result.Value = new PhytoUseCollection();
                                while (dataReader.Read())
                                {
                                    // The shared conversions are applied to each row as it is
                                    // read.
                                    PhytoUse phytoUse = MapPhytoUse(dataReader, syncAction, unitConversions);
                                    //Pour les usages destinés aux intrants supprimés, il reste l'Id du produit phyto 
                                    // et le PhytoUseSupportId est null et le PhytoUSeSupportKind est Inconnu
                                    // si bien que le champ PhytoUseTarget n'est pas null
                                    if (syncAction == SyncAction.LoadDeleted || !GuidHelper.IsNullOrEmpty(phytoUse.PhytoUseSupportId))
                                    {
                                        result.Value.Add(phytoUse);
                                    }
                                }

                                if (phytoUseFilter.FilterInfoLevels == FilterInfoLevels.Sync)
                                {
                                    // Saves the last entity Id from the kept uses only. Rows
                                    // dropped by the support test above do not take part.
                                    SyncSqlQueryService.SaveLastEntityId(result.Value, item => item.Id, lastEntityId);
                                }
                            }
                        }
                    }
                    catch (SqlException sqlException)
                    {
                        // The error is analysed into result and returned. The using block still
                        // disposes the connection.
                        new SqlDataExceptionHandlerPhyto().Analyze(sqlException, result);
                        return result;
                    }
                }
            }

            // Value may be null, as noted where result is created.
            return result;
        }

        /// <summary>
        /// Construit la requête SQL du chargement des usages des produits phytosanitaires
        /// </summary>
        /// <param name="phytoUseFilter">Filtre mettant en contexte l'exécution de la requête SQL</param>
        /// <returns>Requête SQL du chargement des usages des produits phytosanitaires</returns>
        private static string BuildLoadPhytoUsesQuery(PhytoUseFilter phytoUseFilter)
        {
            // Les Left Join doivent être ecrite en dure et non dynamique pour que la requete retourne des resultats
            string query = @"  @SELECT
                                                PV.PhytoUse.PhytoSupplyId as PhytoId,
                                                PV.PhytoUse.Id AS Id,
                                                PV.PhytoUse.ZNTAquaKindId,
                                                PV.PhytoUse.TreatmentKindId,
                                                PV.PhytoUse.TargetId,
                                                PV.PhytoUse.PhytoUseTargetId,
                                                PV.PhytoUse.PhytoUseSupportId,
                                                PV_System.PhytoUseSupport.Code AS PhytoUseSupportCode,
                                                PV.PhytoUse.DenominatorUnitId,
                                                PV.PhytoUse.CropCropId,
                                                PV.PhytoUse.DAR,
                                                PV.PhytoUse.ApplicationMaxNumber,
                                                PV.PhytoUse.ApprovedDose,
                                                PV.Supply.UnitId AS NumeratorUnitId,
                                                PV.PhytoUse.WithdrawalDate,
                                                PV.PhytoUse.Cautions,
                                                PV.PhytoUse.MinistryTargetCode,
                                                PV.PhytoUse.IsSplitPhyto,
                                                PV.PhytoUse.ZNTResidentKindId,
                                                PV.PhytoUse.DVPKindId,
                                                PV.PhytoUse.IsZNTResidentExempted,
                                                PV.PhytoUse.EAMUNumber,
                                                PV.PhytoUse.IsExceptionalAuthorization,
                                                PV.PhytoUse.MinimalDose,
                                                PV.PhytoUse.NationalId
                                            @FROM PV.PhytoUse
                                            INNER JOIN PV.Supply ON (PV.PhytoUse.PhytoSupplyId = PV.Supply.Id AND PV.PhytoUse.DomainId = PV.Supply.DomainId)
                                            LEFT OUTER JOIN PV_System.PhytoUseSupport ON PV.PhytoUse.PhytoUseSupportId = PV_System.PhytoUseSupport.Id ";

            //If Rajouté dans le cadre de PEPS car ceci posait un problème dans les options non-Sync
            //La requette causait une exception SQL et bloquait tout le processus de recupération des usage phytos
            if (phytoUseFilter.FilterInfoLevels != FilterInfoLevels.Sync && phytoUseFilter.PhytoIds.Count > 0)
            {
                // The Target and Harvest joins are used only by ORDER BY. This sorts uses by
                // product, then support Id descending, crop name, target Id descending and target
                // name.
                query += @"  LEFT OUTER JOIN PV.Target ON (PV.Target.Id = PV.PhytoUse.TargetId AND PV.Target.DomainId = PV.PhytoUse.DomainId)
                                          LEFT OUTER JOIN PV.Harvest ON (PV.PhytoUse.CropCropId = PV.Harvest.Id AND PV.PhytoUse.DomainId = PV.Harvest.DomainId)
                                          @WHERE PV.PhytoUse.DomainId = @DomainId
                                            AND PV.PhytoUse.PhytoSupplyId IN (SELECT Id FROM @Ids)
                                          @ORDER BY PV.PhytoUse.PhytoSupplyId, PV.PhytoUse.PhytoUseSupportId DESC, PV.Harvest.Name, PV.PhytoUse.PhytoUseTargetId DESC, PV.Target.Name ";
            }
            else if (phytoUseFilter.SyncFilter != null)
            {
                // In sync mode, uses are filtered by their own Ids when IdsToLoad is set. With no
                // Ids to load, this method adds no WHERE clause.
                if (phytoUseFilter.SyncFilter.IdsToLoad?.Count > 0)
                {
                    query += @" @WHERE PV.PhytoUse.Id IN (SELECT id FROM @PhytoUseIds)
                                            AND PV.PhytoUse.DomainId = @DomainId";
                }
            }
            // The terminator is appended after whichever branch ran, including the one that adds
            // nothing.
            query += ";";
            return query;
        }

        /// <summary>
        /// Convertit les résultats d'une requête SQL en usage de produits phytosanitaires
        /// </summary>
        /// <param name="dataReader">Requête SQL contenant les données</param>
        /// <param name="syncAction">Action de synchronisation en cours</param>
        /// <param name="unitConversions">La conversion des unités des produits phytosanitaires à effectuer</param>
        /// <returns>Usage de produit phytosanitaire créé</returns>
        private static PhytoUse MapPhytoUse(SqlDataReader dataReader, SyncAction syncAction, Dictionary<Guid, decimal> unitConversions = null)
        {
            // Id is read for every row, including rows loaded in LoadDeleted mode.
            var phytoUse = new PhytoUse
            {
                Id = SyncSqlQueryService.GetEntityId<Guid>(dataReader, "Id"),
            };

            // For deleted uses only the Id is mapped. Every other property keeps its default.
            if (syncAction != SyncAction.LoadDeleted)
            {
                phytoUse.ZNTAquaKindId = SqlQueryService.GetGuidFromDataReader(dataReader, "ZNTAquaKindId");
                phytoUse.TreatmentKindId = SqlQueryService.GetNullableGuidFromDataReader(dataReader, "TreatmentKindId");
                phytoUse.DenominatorUnitId = SqlQueryService.GetGuidFromDataReader(dataReader, "DenominatorUnitId");
                phytoUse.NumeratorUnitId = SqlQueryService.GetGuidFromDataReader(dataReader, "NumeratorUnitId");
                phytoUse.DAR = SqlQueryService.GetNullableIntFromDataReader(dataReader, "DAR");
                phytoUse.ApplicationMaxNumber = SqlQueryService.GetNullableIntFromDataReader(dataReader, "ApplicationMaxNumber");
                phytoUse.ZNTResidentKindId = SqlQueryService.GetNullableGuidFromDataReader(dataReader, "ZNTResidentKindId");

                // In common-unit mode the dose is converted as converted numerator dose divided by
                // converted unit denominator. For example, if 1.0 of the denominator unit converts
                // to 0.01 and the stored dose converts to 2, ApprovedDose is 2 / 0.01 = 200.
                if (unitConversions?.Count > 0)
                {
                    // Convertit la dose pour une dénominateur dans unité commune
                    decimal? quotientUnitApprovedDose = CommonUnitRuleDalService.ConvertFromReferenceUnit(
                        phytoUse.DenominatorUnitId, 1.0m,
                        unitConversions);
                    decimal? beforeApprovedDose = CommonUnitRuleDalService.ConvertFromReferenceUnit(
                        phytoUse.NumeratorUnitId, SqlQueryService.GetDecimalFromDataReader(dataReader, "ApprovedDose"),
                        unitConversions);
                    // If either conversion is null, the division yields null and ApprovedDose
                    // becomes 0.
                    phytoUse.ApprovedDose = (beforeApprovedDose / quotientUnitApprovedDose).GetValueOrDefault();
                    // A null MinimalDose, or a null conversion, leaves MinimalDose null.
                    phytoUse.MinimalDose = (decimal?)(CommonUnitRuleDalService.ConvertFromReferenceUnit(phytoUse.NumeratorUnitId,
                                           SqlQueryService.GetNullableDecimalFromDataReader(dataReader, "MinimalDose"), unitConversions) / quotientUnitApprovedDose);
                }
                else
                {
                    // Pas de conversion de dose
                    phytoUse.ApprovedDose = SqlQueryService.GetDecimalFromDataReader(dataReader, "ApprovedDose");
                    phytoUse.MinimalDose = SqlQueryService.GetNullableDecimalFromDataReader(dataReader, "MinimalDose");
                }
                phytoUse.WithdrawalDate = SqlQueryService.GetNullableDateFromDataReader(dataReader, "WithdrawalDate", DateTimeKind.Unspecified);

                // TargetId and CropCropId are tried first. Their absence switches to the
                // alternative columns below.
                phytoUse.PhytoUseTargetId = SqlQueryService.GetGuidFromDataReader(dataReader, "TargetId");
                phytoUse.PhytoUseSupportId = SqlQueryService.GetGuidFromDataReader(dataReader, "CropCropId");
                phytoUse.PhytoId = SqlQueryService.GetGuidFromDataReader(dataReader, "PhytoId");

                // With no target, the use reads PhytoUseTargetId instead and is marked as an
                // exceptional use.
                if(GuidHelper.IsNullOrEmpty(phytoUse.PhytoUseTargetId))
                {
                    phytoUse.PhytoUseTargetId = SqlQueryService.GetGuidFromDataReader(dataReader, "PhytoUseTargetId");
                    phytoUse.PhytoUseTargetKind = PhytoUseTargetKinds.ExceptionalUse;
                }

                // With no crop, the support comes from PhytoUseSupportId. Its kind is parsed from
                // the code of the left-joined support row, which can be null when no support row
                // matches.
                if (GuidHelper.IsNullOrEmpty(phytoUse.PhytoUseSupportId))
                {
                    phytoUse.PhytoUseSupportId = SqlQueryService.GetGuidFromDataReader(dataReader, "PhytoUseSupportId");
                    phytoUse.PhytoUseSupportKind = EnumHelperPV.EnumValueOf<PhytoUseSupportKinds>(SqlQueryService.GetStringFromDataReader(dataReader, "PhytoUseSupportCode"));
                }

                var cautions = SqlQueryService.GetStringFromDataReader(dataReader, "Cautions");
                // Null or empty cautions are kept as they are. Otherwise each fixed run of spaces
                // becomes a Windows line break.
                phytoUse.Cautions = string.IsNullOrEmpty(cautions) ? cautions : cautions.Replace("      ", "\r\n");
                phytoUse.MinistryTargetCode = SqlQueryService.GetStringFromDataReader(dataReader, "MinistryTargetCode");
                // Only the stored value 1 gives true. Any other small integer gives false.
                phytoUse.IsSplitPhyto = SqlQueryService.GetSmallIntFromDataReader(dataReader, "IsSplitPhyto") == 1 ? true : false;
                phytoUse.DVPKindId = SqlQueryService.GetNullableIntFromDataReader(dataReader, "DVPKindId");
                phytoUse.IsZNTResidentExempted = SqlQueryService.GetSmallIntFromDataReader(dataReader, "IsZNTResidentExempted") == 1;
                phytoUse.EAMUNumber = SqlQueryService.GetStringFromDataReader(dataReader, "EAMUNumber");
                // A null value compares unequal to 1, so it maps to false.
                phytoUse.IsExceptionalAuthorization = SqlQueryService.GetNullableSmallIntFromDataReader(dataReader, "IsExceptionalAuthorization") == 1;
                phytoUse.NationalId = SqlQueryService.GetNullableGuidFromDataReader(dataReader, "NationalId");
            }

            // Properties not set above keep the defaults of PhytoUse, including the target and
            // support kinds when no fallback ran.
            return phytoUse;
        }

        #endregion
    }
}
