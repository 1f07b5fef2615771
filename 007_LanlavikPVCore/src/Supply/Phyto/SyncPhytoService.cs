/*
 * Moves phyto records between the local store and a synchronisation peer: LoadData exports the
 * added, updated and deleted records selected by the sync context, and UpdateData imports such
 * sets. Both methods put the incoming context into SyncSqlQueryService.CurrentSyncContext and set
 * SyncAction or LoadingMode on that shared object just before the DAL call they steer. UpdateData
 * runs in stages: deletion, then sorting of the incoming lists, renaming and referential matching,
 * then update, add and id switching. Most later stages are gated on BusinessResult.IsSuccess. Its
 * UpdateDataResult carries the records and ids the peer must apply in turn, with counts taken
 * after all moves between lists.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.PV.Common.List.Unit;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Common.Sync;
using Lanlavik.PV.Common.Supply;
using Lanlavik.PV.Common.Supply.Phyto;
using Lanlavik.PV.Core.Upgrade;
using Lanlavik.PV.Sync;

namespace Lanlavik.PV.Core.Supply.Phyto
{
    using Phyto = Lanlavik.PV.Common.Supply.Phyto.Phyto;

    /// <summary>
    /// Class SyncPhytoService
    /// </summary>
    public class SyncPhytoService : SyncServiceBase, ISyncPhytoService
    {
        #region ISyncService Members

        ///<summary>
        /// Exporte les données qui ont été ajoutées, modifiées et supprimées dans PilotV.
        /// Le résultat est déjà filtré par la requête afin de ne remonter que les données à synchroniser
        /// pour le périmètre donné et la fonction appelante.
        ///</summary>
        ///<param name="syncContext">Le contexte de la synchronisation en cours.</param>
        ///<param name="addedEntities">Objet de sortie contenant la liste des données qui ont été ajoutées dans Pilot V</param>
        ///<param name="updatedEntities">Objet de sortie contenant la liste des données qui ont été modifiées dans Pilot V.</param>
        ///<param name="deletedEntityIds">Objet de sortie contenant la liste des IDs des données qui ont été supprimées dans Pilot V.</param>
        ///<param name="businessResult">Objet d'erreur et avertissement</param>
        ///<returns>retourne syncContext.</returns>
        public override SyncContext LoadData(SyncContext syncContext, out IEnumerable addedEntities, out IEnumerable updatedEntities, out IEnumerable deletedEntityIds, out Lanlavik.Data.BusinessResult businessResult)
        {
            // Checked first, because the context is both read and written back below.
            ParameterHelper.CheckNullParameter(syncContext, "syncContext");

            // The out values start as empty collections, so a skipped step (null marker or earlier
            // violation) still returns an empty, non-null set.
            addedEntities = new PhytoCollection();
            updatedEntities = new PhytoCollection();
            deletedEntityIds = new List<Guid>();
            businessResult = new Lanlavik.Data.BusinessResult();

            // The DAL calls below get no action argument. The SyncAction set on this shared
            // context before each call is the only thing that differs between them.
            SyncSqlQueryService.CurrentSyncContext = syncContext;

            // Chargement et conversion des données ajoutées
            if (SyncSqlQueryService.CurrentSyncContext.LastAddedEntityId != null)
            {
                // The same DAL method serves the added and the updated set. Only this SyncAction
                // value separates the two calls.
                SyncSqlQueryService.CurrentSyncContext.SyncAction = SyncAction.Add;

                BusinessResult dalBusinessResult = new BusinessResult();
                addedEntities = PhytoDalService.GetAddedOrUpdatedSync(syncContext.Parameters, null, dalBusinessResult);
                // Violations merged here stop the update and delete steps, which test
                // HasViolations first.
                businessResult.Merge(dalBusinessResult);

                // Copies the marker, as left on the shared context after the DAL call, back onto
                // the returned context so the caller receives it.
                syncContext.LastAddedEntityId = SyncSqlQueryService.CurrentSyncContext.LastAddedEntityId;
            }

            // Chargement et conversion des données modifiées
            if (!businessResult.HasViolations() && SyncSqlQueryService.CurrentSyncContext.LastUpdatedEntityId != null)
            {
                // Switches the shared action before the second call to GetAddedOrUpdatedSync.
                // Without it the call would be made again under the Add action.
                SyncSqlQueryService.CurrentSyncContext.SyncAction = SyncAction.Update;

                BusinessResult dalBusinessResult = new BusinessResult();
                updatedEntities = PhytoDalService.GetAddedOrUpdatedSync(syncContext.Parameters, null, dalBusinessResult);
                businessResult.Merge(dalBusinessResult);

                syncContext.LastUpdatedEntityId = SyncSqlQueryService.CurrentSyncContext.LastUpdatedEntityId;
            }

            // Chargement et conversion des Id de données supprimées
            if (!businessResult.HasViolations() && SyncSqlQueryService.CurrentSyncContext.LastDeletedEntityId != null)
            {
                // Deletions only return ids, loaded through GetDeletedSync under the Delete
                // action.
                SyncSqlQueryService.CurrentSyncContext.SyncAction = SyncAction.Delete;

                BusinessResult dalBusinessResult = new BusinessResult();
                deletedEntityIds = PhytoDalService.GetDeletedSync(syncContext.Parameters, null, dalBusinessResult);
                businessResult.Merge(dalBusinessResult);

                syncContext.LastDeletedEntityId = SyncSqlQueryService.CurrentSyncContext.LastDeletedEntityId;
            }

            // The context is returned with its markers refreshed. A marker that was null skips its
            // step and is left unchanged.
            return syncContext;
        }

        /// <summary>
        /// Importe les données qui ont été ajoutées, modifiées ou supprimées dans PilotV.
        /// </summary>
        /// <param name="syncContext">Le contexte de la synchronisation en cours.</param>
        /// <param name="addedEntities">Objet contenant la liste des données qui ont été ajoutées.</param>
        /// <param name="updatedEntities"> Objet contenant la liste des données qui ont été modifiées.</param>
        /// <param name="deletedEntityIds">Objet contenant la liste des IDs des données qui ont été supprimées.</param>
        /// <param name="switchedEntityIds">Dictionnaire contenant la liste des ID modifiés avec cle - l'id d'origine et valeur - nouvel id.</param>
        /// <param name="businessResult">Objet d'erreur et avertissement </param>
        /// <returns> Résultat de l'import UpdateDataResult </returns>
        public override UpdateDataResult UpdateData(SyncContext syncContext, IEnumerable addedEntities, IEnumerable updatedEntities, IEnumerable deletedEntityIds, Dictionary<object, object> switchedEntityIds, out BusinessResult businessResult)
        {
            // All four inputs must be non-null. Empty collections are allowed and simply skip
            // their stage.
            ParameterHelper.CheckNullParameter(syncContext, "syncContext");
            ParameterHelper.CheckNullParameter(addedEntities, "addedEntities");
            ParameterHelper.CheckNullParameter(updatedEntities, "updatedEntities");
            ParameterHelper.CheckNullParameter(deletedEntityIds, "deletedEntityIds");

            businessResult = new Lanlavik.Data.BusinessResult();
            // resultat variable intermediaire
            Lanlavik.Data.BusinessResult businessResultTemp = new Lanlavik.Data.BusinessResult();
            BusinessResult<PhytoCollection> businessResultToUpdateForDeleteEntities;
            BusinessResult<Phyto> businessResultRecognizePhyto;
            BusinessResult businessResultExistingIds = new Lanlavik.Data.BusinessResult();
            BusinessResult<SetReferentialAssociationResult> businessResultReferentialAssociation;

            // Resultat
            UpdateDataResult updateDataResult = new UpdateDataResult();

            // Création du filtre de chargement des phytos
            var resultFilter = new PhytoFilter
                    {
                        FilterInfoLevels = FilterInfoLevels.Light,
                        UnitConversionMode = UnitConversionMode.FromMetric
                    };

            // Kept for the RecognizeReferentialAssociation switch tested before the referential
            // association step.
            SyncFilter syncFilter = syncContext.Parameters;

            //Chargement des PhytoIds à recréer pour la suppression
            List<Guid> phytoIdsToRecreate = new List<Guid>();

            // Chercher Ids de résultats qui existent deja
            List<Guid> existingPhytoIds = new List<Guid>();

            //Filtre pour recharger les phytos n'ayant pas pu être supprimés
            PhytoFilter phytoFilter;


            // DalService
            PhytoDalService phytoDalService = new PhytoDalService(syncContext.SyncConcept);

            // Réalité PV pour Rule
            CommonRule commonRule = new CommonRule();
            CommonRuleService commonRuleService = new CommonRuleService();
            PhytoRuleService phytoRuleService = new PhytoRuleService();
            PhytoHelperService phytoHelperService = new PhytoHelperService();

            // Selecting list to add
            PhytoCollection phytosToAdd = new PhytoCollection(addedEntities.Cast<Phyto>());

            // Selecting list to update
            PhytoCollection phytosToUpdate = new PhytoCollection(updatedEntities.Cast<Phyto>());

            // Création du IdsList des phytos à supprimer
            List<Guid> deletedPhytoIds = deletedEntityIds.Cast<Guid>().ToList();

            // Ids of incoming phytos whose description data was deleted. Both CheckLinkedData
            // calls fill it, and it is returned as EntityIdsToDelete.
            List<Guid> phytosWithLinkedData = new List<Guid>();
            List<Guid> phytoIdsToDelete;
            List<Guid> unicityPhytoIds;
            PhytoCollection unicityPhytos = new PhytoCollection();

            // Typed copy of switchedEntityIds, built in the replacement stage for the DAL.
            Dictionary<Guid, Guid> switchedIds = new Dictionary<Guid, Guid>();
            // Maps each old incoming id to the id of its recognised referential phyto; returned as
            // EntityIdsToSwitch.
            Dictionary<Object, Object> phytoIdsToSwitch = new Dictionary<Object, Object>();
            // Phytos the peer must add: referential matches, plus phytos reloaded because they
            // could not be deleted.
            PhytoCollection phytosToSwitch = new PhytoCollection();

            // Phytos the peer must update: renamed ones and ones associated with the referential.
            PhytoCollection phytosToSetUnknown = new PhytoCollection();
            // Limits the not-associated info message to one per import.
            bool isAlreadyAddedReferentialMessageExist = false;

            // Service d'erreurs, d'avertissements ou d'infos
            SyncPhytoRuleService businessSyncControlService = new SyncPhytoRuleService();

            // Save context for using it on other than import methods
            SyncSqlQueryService.CurrentSyncContext = syncContext;
            // Marks the calls below as coming from site synchronisation. It is set back to
            // DefaultValue just before the return.
            ServiceContextPV.Current.CallerKind = ServiceCallerKind.SynchroSite;

            #region Suppression

            // With nothing to delete, businessResultTemp stays the empty result created above, so
            // the next step finds no violated ids.
            if (EnumerableHelper.IsNotNullOrEmpty(deletedPhytoIds))
            {
                // The DAL gets its own copy of the list, since deletedPhytoIds is trimmed below
                // and feeds the deleted count.
                businessResultTemp = phytoDalService.DeletePhytos(new List<Guid>(deletedPhytoIds), resultFilter);
            }

            //Filtre pour recharger les phytos n'ayant pas pu être supprimés
            phytoIdsToRecreate = commonRule.GetViolatedEntityIds(businessResultTemp, "Id", BusinessErrorKindsPV.EntityRef.UsingError);

            // Ids refused by the deletion with EntityRef.UsingError are reloaded in full, so they
            // can be sent back to the peer for re-creation. In this branch only the reload result
            // is merged, not the deletion result.
            if (phytoIdsToRecreate != null && phytoIdsToRecreate.Any())
            {
                phytoFilter = new PhytoFilter
                {
                    PhytoInfoLevels = PhytoInfoLevels.All,
                    LoadingLevel = LoadingLevel.Universal,
                    Ids = new HashSet<Guid>(phytoIdsToRecreate),
                };

                // Light loading mode is set on the shared context for this load only and set back
                // to Normal right after.
                SyncSqlQueryService.CurrentSyncContext.LoadingMode = LoadingMode.Light;
                businessResultToUpdateForDeleteEntities = phytoDalService.LoadNoSync(phytoFilter);
                SyncSqlQueryService.CurrentSyncContext.LoadingMode = LoadingMode.Normal;
                phytosToSwitch.AddRange(businessResultToUpdateForDeleteEntities.Value);
                // The refused ids are then removed from deletedPhytoIds, so DeletedEntitiesCount
                // counts only real deletions. For example, 4 ids sent with 1 refused gives 3.
                businessResult.Merge(businessResultToUpdateForDeleteEntities);
                // keep only deleted phytos
                deletedPhytoIds.RemoveAll(undeletedPhytosIds => phytoIdsToRecreate.Contains(undeletedPhytosIds));
            }
            else
            {
                // When no id was refused, the deletion result is merged, and its violations can
                // stop later stages through IsSuccess.
                businessResult.Merge(businessResultTemp);
            }

            #endregion Suppression

            #region Recherche RecordId

            // Chercher Ids de résultats qui existent deja
            if (phytosToAdd != null && phytosToAdd.Count > 0)
            {
                // Looks up which incoming "added" ids already exist locally, because those must be
                // updated rather than inserted.
                existingPhytoIds = commonRuleService.GetExistingIds<Guid>(phytosToAdd.Select(item => item.Id).ToList(), "PV.Phyto", "PhytoId", null, businessResultExistingIds);
                businessResult.Merge(businessResultExistingIds);

                // If the lookup failed, no record is moved between the lists.
                if (!businessResultExistingIds.HasViolations())
                {
                    if (existingPhytoIds != null && existingPhytoIds.Any())
                    {
                        // Example: 5 added phytos, 2 of whose ids already exist, leave 3 to add
                        // and append those 2 to the update list.
                        phytosToUpdate.AddRange(phytosToAdd.Where(item => existingPhytoIds.Contains(item.Id)));
                        phytosToAdd.RemoveAll(item => existingPhytoIds.Contains(item.Id));
                    }
                }
            }

            #endregion Recherche RecordId

            #region Traitements particuliers des phytos

            // Renaming, linked-data checks and referential recognition run only when earlier steps
            // succeeded and the import is not DataKinds.Supply. The Supply kind instead reaches
            // the locked-name renaming after the update.
            if (businessResult.IsSuccess && syncContext.DataKind != DataKinds.Supply)
            {
                // When conflicted data is being re-applied, name checks and referential
                // recognition are skipped, but linked-data checks still run.
                if (!syncContext.IsUpdatingConflictedData)
                {
                    // #1 - Recherche des phytos avec un nom existant
                    businessResultTemp = phytoRuleService.CheckPhytoNamesUnicity(phytosToAdd.Where(item => item.SupplyDescription != null));
                    // Collects added phytos whose name collides. Only phytos with a
                    // SupplyDescription are checked, because the name is read from it.
                    unicityPhytoIds = commonRule.GetViolatedEntityIds(businessResultTemp, "Id", BusinessErrorKindsPV.FieldRef.Unicity);
                    businessResult.Merge(businessResultTemp);
                    businessResultTemp = phytoRuleService.CheckPhytoNamesUnicity(phytosToUpdate.Where(item => item.SupplyDescription != null));
                    // Same check for the update set; these ids are renamed below like the added
                    // ones.
                    phytoIdsToDelete = commonRule.GetViolatedEntityIds(businessResultTemp, "Id", BusinessErrorKindsPV.FieldRef.Unicity);
                    businessResult.Merge(businessResultTemp);
                    // The full name list is loaded only if at least one collision was found.
                    if (unicityPhytoIds.Any() || phytoIdsToDelete.Any())
                    {
                        unicityPhytos.AddRange(phytosToAdd);
                        unicityPhytos.AddRange(phytosToUpdate);

                        // Known names are the stored ones plus every incoming name, so a generated
                        // name is checked against both.
                        BusinessResult<List<string>> businessResultForNames = PhytoDalService.LoadPhytoNames();
                        businessResult.Merge(businessResultForNames);

                        // If the names could not be loaded, no phyto is renamed, although the
                        // collision messages were already merged.
                        if (businessResultForNames.Value != null)
                        {
                            List<string> phytoNames = businessResultForNames.Value;
                            phytoNames.AddRange(phytosToAdd.Where(item => item.SupplyDescription != null).Select(item => item.SupplyDescription.Name).ToList());
                            phytoNames.AddRange(phytosToUpdate.Where(item => item.SupplyDescription != null).Select(item => item.SupplyDescription.Name).ToList());

                            // Générer les Messages
                            businessResult.Merge(AddPhytoRenamedMessage(unicityPhytoIds, phytosToAdd, phytoNames, phytosToSetUnknown));
                            // Added phytos are renamed first, and each new name is appended to
                            // phytoNames before the update set is processed. Both calls put the
                            // renamed phytos into phytosToSetUnknown.
                            businessResult.Merge(AddPhytoRenamedMessage(phytoIdsToDelete, phytosToUpdate, phytoNames, phytosToSetUnknown));
                        }
                    }
                }

                // #2 - Check linked data
                businessResult = CheckLinkedData(phytosToAdd, phytosWithLinkedData, businessResult);
                // Both sets share phytosWithLinkedData and the same result. A flagged phyto is
                // removed from its own set, so it is neither added nor updated locally.
                businessResult = CheckLinkedData(phytosToUpdate, phytosWithLinkedData, businessResult);

                // #3
                if (!syncContext.IsUpdatingConflictedData && phytosToAdd != null && phytosToAdd.Any())
                {
                    // Light loading mode applies to the referential lookups in the loop and is set
                    // back to Normal after switched phytos are removed.
                    SyncSqlQueryService.CurrentSyncContext.LoadingMode = LoadingMode.Light;

                    // Recherche des phytos connues dans référentiel
                    phytoFilter = new PhytoFilter
                    {
                        FilterInfoLevels = FilterInfoLevels.Light,
                        SyncFilter = new SyncFilter(),
                        LoadingLevel = LoadingLevel.Referential, //Loading Mode Referential
                        DataKinds = DataKinds.Referential,
                        PhytoInfoLevels = PhytoInfoLevels.All,
                        DefaultFilterSettings = new DefaultFilterSettings()
                    };

                    // One filter object is reused; Name and NationalSupplyId are overwritten for
                    // each phyto before the lookup.
                    foreach (Phyto phyto in phytosToAdd)
                    {
                        phytoFilter.NationalSupplyId = phyto.SupplyDescription?.ReferentialSupplyId;
                        phytoFilter.Name = phyto.SupplyDescription?.Name;

                        // Only phytos with both a name and a non-empty referential id are looked
                        // up. The others stay in the add list.
                        if (!string.IsNullOrEmpty(phytoFilter.Name) && phytoFilter.NationalSupplyId != null && phytoFilter.NationalSupplyId != Guid.Empty)
                        {
                            businessResultRecognizePhyto = PhytoHelperService.GetRecognizedPhyto(phyto, null, phytoFilter);
                            Phyto phytoToAdd = businessResultRecognizePhyto.Value;
                            businessResult.Merge(businessResultRecognizePhyto);
                            if (phytoToAdd != null)
                            {
                                // A recognised referential phyto replaces the incoming one. The
                                // old-to-new id pair goes to EntityIdsToSwitch, and the
                                // referential phyto goes to EntitiesToAdd.
                                phytoIdsToSwitch.Add(phyto.Id, phytoToAdd.Id);
                                phytosToSwitch.Add(phytoToAdd);
                            }
                        }
                    }

                    // Supprimer les phytos a ajouter qui ont ete switchés
                    foreach (Guid oldId in phytoIdsToSwitch.Keys)
                    {
                        // Removal happens after every phyto has been looked up. A switched phyto
                        // is neither added locally nor counted as added.
                        phytosToAdd.RemoveAll(item => item.Id == oldId);
                    }

                    SyncSqlQueryService.CurrentSyncContext.LoadingMode = LoadingMode.Normal;
                }
            }

            // Name-based referential association runs on the phytos still to add. It needs the
            // sync filter switch plus the same success, conflict and data-kind conditions as
            // above.
            if (businessResult.IsSuccess && !syncContext.IsUpdatingConflictedData && syncContext.DataKind != DataKinds.Supply && syncFilter.RecognizeReferentialAssociation)
            {
                // #5 - Tenter de connecter avec un plan/produit du referentiel par nom
                foreach (Phyto phyto in phytosToAdd)
                {
                    businessResultReferentialAssociation = phytoHelperService.SetReferentialAssociation(phyto);
                    businessResult.Merge(businessResultReferentialAssociation);

                    // The first failure stops the loop; the phytos left are not tried.
                    if (!businessResult.IsSuccess)
                    {
                        break;
                    }

                    if (businessResultReferentialAssociation.Value == SetReferentialAssociationResult.Associated)
                    {
                        // An associated phyto replaces any earlier entry with the same id, such as
                        // one renamed above, so phytosToSetUnknown holds it only once.
                        Phyto phytoToRemove = phytosToSetUnknown.FirstOrDefault(item => item.Id == phyto.Id);
                        if (phytoToRemove != null)
                        {
                            phytosToSetUnknown.Remove(phytoToRemove);
                        }
                        phytosToSetUnknown.Add(phyto);
                        businessSyncControlService.AddBusinessSyncMessage(phyto, new SyncPhytoMessageParameters { MessageId = string.Empty, ErrorKind = BusinessErrorKindsPV.Sync.SupplyRef.AssociatedReferentialSupply }, null, businessResult);
                    }
                    else
                    {
                        // ajouter un message d'infos s'il n'existe pas déja
                        if (!isAlreadyAddedReferentialMessageExist)
                        {
                            // The not-associated message is attached to a blank Phyto rather than
                            // to one record. The flag keeps it to a single message.
                            Phyto phytoReferentialDummy = new Phyto();
                            businessSyncControlService.AddBusinessSyncMessage(phytoReferentialDummy, new SyncPhytoMessageParameters { MessageId = string.Empty, ErrorKind = BusinessErrorKindsPV.Sync.SupplyRef.NotAssociatedReferentialSupply }, null, businessResult);
                            isAlreadyAddedReferentialMessageExist = true;
                        }
                    }
                }
            }

            #endregion Traitements particuliers des phytos

            #region Modification

            // Manage Updated Phytos
            if (businessResult.IsSuccess && EnumerableHelper.IsNotNullOrEmpty(phytosToUpdate))
            {
                // Convert metric to local before update
                businessResultTemp = phytoDalService.UpdatePhytos(phytosToUpdate, resultFilter);
                // Update runs before add, and both use resultFilter with FromMetric conversion.
                businessResult.Merge(businessResultTemp);

                // This branch runs only for Supply imports, which skipped the special treatments
                // above, and only for one domain id read from the database.
                if (PVDomainHelperService.GetLanlavikDomainIdFromDatabase() == "101" && syncContext.DataKind == DataKinds.Supply)
                {
                    // Disable SyncSettingRecord
                    SyncContext syncContextBackup = SyncSqlQueryService.CurrentSyncContext;
                    // The shared context is cleared while RenameLockedPhytos runs and the saved
                    // one is put back afterwards.
                    SyncSqlQueryService.CurrentSyncContext = null;

                    // NationalSupplyIds is filled with the updated phytos' own ids, and
                    // RespectThreshold is turned off for this lookup.
                    PhytoFilter phytoFilterForNameExisting = new PhytoFilter
                    {
                        FilterInfoLevels = FilterInfoLevels.ConnectionsOnly,
                        PhytoInfoLevels = PhytoInfoLevels.Names,
                        LoadingLevel = LoadingLevel.Referential, //Loading Mode Referential
                        DataKinds = DataKinds.Referential,
                        DefaultFilterSettings = new DefaultFilterSettings(),
                        NationalSupplyIds = phytosToUpdate.Select(p => p.Id).ToList(),
                        RespectThreshold = false,
                    };

                    businessResultTemp = SyncPhytoRuleService.RenameLockedPhytos(phytosToUpdate, phytoFilterForNameExisting);
                    businessResult.Merge(businessResultTemp);

                    // Set Settings
                    SyncSqlQueryService.CurrentSyncContext = syncContextBackup;
                }
            }

            #endregion Modification

            #region Ajout

            // Manage Added Phytos
            if (businessResult.IsSuccess && EnumerableHelper.IsNotNullOrEmpty(phytosToAdd))
            {
                // Convert metric to local before Add
                businessResultTemp = phytoDalService.AddPhytos(phytosToAdd, resultFilter);
                // Adds what is left after moves to the update list, linked-data removals and
                // referential switches.
                businessResult.Merge(businessResultTemp);
            }

            #endregion Ajout

            #region Remplacement

            // Replacement needs success so far and a non-empty map from the caller.
            if (businessResult.IsSuccess && EnumerableHelper.IsNotNullOrEmpty(switchedEntityIds))
            {
                // Save switchedEntityIds format to use in DAL
                foreach (Object oldId in switchedEntityIds.Keys)
                {
                    object newId;
                    switchedEntityIds.TryGetValue(oldId, out newId);
                    // Pairs whose new id is null are skipped. Keys and non-null values must be
                    // boxed Guids, or the casts throw InvalidCastException.
                    if (newId != null)
                    {
                        switchedIds.Add((Guid)oldId, (Guid)newId);
                    }
                }
                // References are switched to the new ids before the old phytos are deleted by the
                // next call.
                businessResultTemp = phytoDalService.SwitchSupplies(switchedIds);
                businessResult.Merge(businessResultTemp);

                // Delete Phytos
                PhytoFilter phytoFilterForDelete = new PhytoFilter { FilterInfoLevels = FilterInfoLevels.Light };
                // Every old id kept in the typed map is deleted, using a light filter.
                businessResultTemp = phytoDalService.DeletePhytos(switchedIds.Keys.ToList(), phytoFilterForDelete);
                businessResult.Merge(businessResultTemp);
            }

            #endregion Remplacement

            // Set Data to UpdateDataResult
            updateDataResult.EntitiesToAdd = phytosToSwitch;
            // EntitiesToUpdate carries renamed and associated phytos, not the updated set.
            // EntityIdsToDelete carries linked-data ids, not the deletions done here.
            updateDataResult.EntitiesToUpdate = phytosToSetUnknown;
            updateDataResult.EntityIdsToDelete = phytosWithLinkedData;
            updateDataResult.EntityIdsToSwitch = phytoIdsToSwitch;
            updateDataResult.SynchronizedElementsInfos = new SynchronizedElementsInfos();
            // Counts are taken after all moves. Example: 5 added, 2 existing, 1 switched and none
            // flagged for linked data gives 2 added, and the update count grows by 2.
            updateDataResult.SynchronizedElementsInfos.AddedEntitiesCount = phytosToAdd.Count;
            updateDataResult.SynchronizedElementsInfos.DeletedEntitiesCount = deletedPhytoIds.Count;
            updateDataResult.SynchronizedElementsInfos.UpdatedEntitiesCount = phytosToUpdate.Count;

            // Restores the default caller kind set at the start. This line is reached only on a
            // normal return.
            ServiceContextPV.Current.CallerKind = ServiceCallerKind.DefaultValue;
            return updateDataResult;
        }

        /// <summary>
        /// Add Phyto Renamed Message
        /// </summary>
        /// <param name="unicityPhytoIds">unicity Phyto Ids</param>
        /// <param name="phytos">Phytos</param>
        /// <param name="names">names</param>
        /// <param name="phytosToUpdate">Phytos To Update</param>
        /// <returns>BusinessResult with messages</returns>
        private static BusinessResult AddPhytoRenamedMessage(List<Guid> unicityPhytoIds, PhytoCollection phytos, List<string> names, PhytoCollection phytosToUpdate)
        {
            // For each colliding id, the phyto gets the name FindAvailableName returns for its
            // current name against names, and the phyto is recorded for the peer.
            BusinessResult businessResult = new BusinessResult();
            Phyto phytoFind;
            CommonRule commonRule = new CommonRule();
            string oldPhytoName;
            string newPhytoName;
            SyncPhytoRuleService businessSyncControlService = new SyncPhytoRuleService();

            if (unicityPhytoIds != null && unicityPhytoIds.Any())
            {
                foreach (Guid phytoId in unicityPhytoIds)
                {
                    // Each id is expected in phytos, because it came from a name check run on that
                    // same collection.
                    phytoFind = phytos.Find(item => item.Id == phytoId);
                    oldPhytoName = phytoFind.SupplyDescription.Name;
                    newPhytoName = commonRule.FindAvailableName(phytoFind.SupplyDescription.Name, names);
                    phytoFind.SupplyDescription.Name = newPhytoName;
                    // The renamed object is removed and added again, which moves it to the end of
                    // the collection.
                    phytos.RemoveAll(item => item.Id == phytoId);
                    phytos.Add(phytoFind);
                    // The renamed phyto is also queued for the peer. The caller passes
                    // phytosToSetUnknown here.
                    phytosToUpdate.Add(phytoFind);
                    // The new name joins the known names, so two phytos sharing an old name get
                    // different new names.
                    names.Add(newPhytoName);

                    // The message carries the old name, so the rename can be reported with both
                    // values.
                    businessSyncControlService.AddBusinessSyncMessage(phytoFind, new SyncPhytoMessageParameters { MessageId = "Core.Supply.Phyto.Message.SyncPhytoMessageRenamedExisting", ErrorKind = BusinessErrorKindsPV.Sync.CommonRef.RenamedExisting, OldValue = oldPhytoName }, null, businessResult);
                }
            }
            return businessResult;
        }

        /// <summary>
        /// Check linked data of phytos
        /// </summary>
        /// <param name="phytos">Phytos</param>
        /// <param name="phytoIdsToDelete">Phyto id to delete</param>
        /// <param name="businessResult">Business Result</param>
        /// <returns>Business Result</returns>
        private BusinessResult CheckLinkedData(PhytoCollection phytos, List<Guid> phytoIdsToDelete, BusinessResult businessResult)
        {
            BusinessResult businessResultTemp;
            var commonRule = new CommonRule();
            // A null result is replaced by a new one. Otherwise the passed object is filled and
            // returned.
            if (businessResult == null)
            {
                businessResult = new BusinessResult();
            }

            if (phytos != null && phytos.Any())
            {
                // setup invalide data engine
                var phytoRuleService = new PhytoRuleService();
                businessResultTemp = phytoRuleService.CheckLinkedData<Phyto, SyncPhytoMessageParameters>(phytos);
                // Only a result with violations is merged; a clean run adds nothing.
                if (businessResultTemp.HasViolations())
                {
                    businessResult.Merge(businessResultTemp);
                    // Only DescriptionDataDeleted violations cause removal. Other kinds are
                    // reported, but the phyto stays in its set.
                    var phytosDescriptionDataDeleted = commonRule.GetViolatedEntityIds(businessResultTemp, "Id", BusinessErrorKindsPV.Sync.CommonRef.DescriptionDataDeleted);
                    foreach (Guid phytoId in phytosDescriptionDataDeleted)
                    {
                        // An id recorded by an earlier call is skipped, which also leaves it in
                        // this collection.
                        if (!phytoIdsToDelete.Contains(phytoId))
                        {
                            phytoIdsToDelete.Add(phytoId);
                            phytos.RemoveAll(item => item.Id == phytoId);
                        }
                    }
                }
            }
            return businessResult;
        }
        #endregion
    }
}
