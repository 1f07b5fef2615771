/*
 * Synchronises farms between the central store and the mobile nomad client. LoadData runs one farm
 * filter three times, switching the shared SyncSqlQueryService.CurrentSyncContext through the Add,
 * Update and Delete actions, and copies each action's last entity id back into the context.
 * UpdateData applies what the client sent: it deletes farms that still exist, reclassifies farms
 * by whether they exist, drops farms whose linked data or existence checks fail and queues them
 * for deletion on the client, and blanks duplicated identifiers, returning those farms to the
 * client. Adds and updates are written only if the accumulated result is still successful. The
 * static helpers produce the SQL fragments that scope and package farm rows in the sync working
 * table.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Lanlavik.Data;
using Lanlavik.Data.Internal;
using Lanlavik.Rights;

using Lanlavik.PV.Common;
using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.PV.Common.Rules;
using Lanlavik.PV.Common.Map;
using Lanlavik.PV.Common.Map.Representation;
using Lanlavik.PV.Common.Right;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Common.Sync;
using Lanlavik.PV.Common.Third;
using Lanlavik.PV.Common.Third.Farm;
using Lanlavik.PV.Core.Rules;
using Lanlavik.PV.Sync;

namespace Lanlavik.PV.Core.Third.Farm
{
    using Farm = Lanlavik.PV.Common.Third.Farm.Farm;
    /// <summary>
    /// Service(2022) permettant la synchronisation avec le module nomade des exploitations.
    /// </summary>
    public class SyncFarmService : Lanlavik.PV.Sync.SyncServiceBase, ISyncFarmService
    {
        /// <summary>
        /// Charge la synchronisation demandée en chargeant les éléments synchronisés et en appliquant les paramètres de synchronisation.
        /// </summary>
        public override SyncContext LoadData(
            SyncContext syncContext,
            out System.Collections.IEnumerable addedEntities,
            out System.Collections.IEnumerable updatedEntities,
            out System.Collections.IEnumerable deletedEntityIds,
            out BusinessResult businessResult)
        {
            // A null context is rejected before any out parameter is assigned.
            ParameterHelper.CheckNullParameter(syncContext, "syncContext");

            // Every out parameter is given a value first, so those of skipped phases are null when
            // the method returns.
            FarmCollection deletedFarms = null;
            addedEntities = null;
            updatedEntities = null;
            deletedEntityIds = null;
            businessResult = new BusinessResult();

            FarmFilter farmFilter = new FarmFilter()
            {
                FilterInfoLevels = FilterInfoLevels.SyncFilter,
                SyncFilter = syncContext.Parameters,
                FarmInfoLevels = FarmInfoLevels.GroupingEffectifSirenAspect
                    | FarmInfoLevels.ThirdFirmUnicity
                    | FarmInfoLevels.Land
                    | FarmInfoLevels.ExternalSystemCode,
                LoadingLevel = LoadingLevel.ExternalSystemCodes,
                DefaultFilterSettings = new DefaultFilterSettings()
            };

            // The query service reads this static context while building the sync SQL, so it must
            // be set before any LoadFarms call, and SyncAction must be changed before each one.
            SyncSqlQueryService.CurrentSyncContext = syncContext;

            // Chargement des ajouts
            SyncSqlQueryService.CurrentSyncContext.SyncAction = SyncAction.Add;
            addedEntities = FarmDalService.LoadFarms(farmFilter, businessResult);
            syncContext.LastAddedEntityId = SyncSqlQueryService.CurrentSyncContext.LastAddedEntityId;

            // Updates load only if the add phase recorded no violations, and deletes only if
            // neither earlier phase did.
            if (!businessResult.HasViolations())
            {
                // Chargement des modifications
                SyncSqlQueryService.CurrentSyncContext.SyncAction = SyncAction.Update;
                updatedEntities = FarmDalService.LoadFarms(farmFilter, businessResult);
                syncContext.LastUpdatedEntityId = SyncSqlQueryService.CurrentSyncContext.LastUpdatedEntityId;
            }

            if (!businessResult.HasViolations())
            {
                // Chargement des suppressions
                SyncSqlQueryService.CurrentSyncContext.SyncAction = SyncAction.Delete;
                deletedFarms = FarmDalService.LoadFarms(farmFilter, businessResult);
                // Select is lazy, so the Guid sequence is produced only when the caller enumerates
                // it, from the deletedFarms collection loaded here.
                deletedEntityIds = deletedFarms.Select(
                    farm =>
                    {
                        return farm.Id;
                    });
                syncContext.LastDeletedEntityId = SyncSqlQueryService.CurrentSyncContext.LastDeletedEntityId;
            }

            return syncContext;
        }

        /// <summary>
        /// Met à jour le référentiel avec les données synchronisées.
        /// </summary>
        public override UpdateDataResult UpdateData(
            SyncContext syncContext,
            System.Collections.IEnumerable addedEntities,
            System.Collections.IEnumerable updatedEntities,
            System.Collections.IEnumerable deletedEntityIds,
            Dictionary<object, object> switchedEntityIds,
            out BusinessResult businessResult)
        {
            // All four inputs must be non-null; empty collections are allowed and simply skip
            // their phase.
            ParameterHelper.CheckNullParameter(syncContext, "syncContext");
            ParameterHelper.CheckNullParameter(addedEntities, "addedEntities");
            ParameterHelper.CheckNullParameter(updatedEntities, "updatedEntities");
            ParameterHelper.CheckNullParameter(deletedEntityIds, "deletedEntityIds");

            businessResult = new BusinessResult();
            BusinessResult innerResult = null;
            UpdateDataResult updateDataResult = new UpdateDataResult();

            // The collections are cast to Farm and Guid; an element of another type makes the cast
            // throw during ToList.
            FarmCollection validFarmsToAdd = new FarmCollection(addedEntities.Cast<Farm>().ToList());
            FarmCollection validFarmsToUpdate = new FarmCollection(updatedEntities.Cast<Farm>().ToList());
            List<Guid> validDeletedFarmIds = deletedEntityIds.Cast<Guid>().ToList();
            // sentFarms collects farms altered here that must be sent back to the client;
            // entityIdsToDelete collects ids the client must remove.
            FarmCollection sentFarms = new FarmCollection();
            List<Guid> entityIdsToDelete = new List<Guid>();
            List<Guid> addedEntitiesIds = validFarmsToAdd.Select(farm => farm.Id).ToList();
            List<Guid> existingFarmIds = null;
            List<Guid> unexistingFarmIds = null;

            FarmFilter farmFilter = new FarmFilter()
            {
                FilterInfoLevels = FilterInfoLevels.SyncFilter,
                SyncFilter = syncContext.Parameters,
                FarmInfoLevels = FarmInfoLevels.GroupingEffectifSirenAspect
                    | FarmInfoLevels.ThirdFirmUnicity
                    | FarmInfoLevels.Land
                    | FarmInfoLevels.ExternalSystemCode,
                LoadingLevel = LoadingLevel.ExternalSystemCodes,
                DefaultFilterSettings = new DefaultFilterSettings()
            };
            CommonRule commonRule = new CommonRule();
            CommonRuleService commonRuleService = new CommonRuleService();
            SyncFarmRuleService syncFarmRuleService = new SyncFarmRuleService();
            FarmRuleService farmRuleService = new FarmRuleService();
            FarmDalService farmDalService = new FarmDalService();

            // CallerKind is switched to Sync for the whole write sequence and set back to User
            // after the add and update writes.
            SyncSqlQueryService.CurrentSyncContext = syncContext;
            ServiceContextPV.Current.CallerKind = ServiceCallerKind.Sync;

            // Suppression
            if (validDeletedFarmIds.Any())
            {
                innerResult = new BusinessResult();
                // Ids no longer present in PV.Farm are dropped, so only existing farms are deleted
                // and counted in DeletedEntitiesCount.
                validDeletedFarmIds = commonRuleService.GetExistingIds(validDeletedFarmIds, "PV.Farm", "FarmId", null, innerResult);
                businessResult.Merge(innerResult);

                if (businessResult.IsSuccess)
                {
                    businessResult.Merge(farmDalService.DeleteFarms(farmFilter, validDeletedFarmIds, FarmDeleteKind.Sync));
                }
            }

            // An added farm that already exists is treated as an update. For example, with added
            // ids {A, B} and existing ids {B}, B moves to the update list and the add list keeps
            // only A.
            if (businessResult.IsSuccess && addedEntitiesIds != null && addedEntitiesIds.Any())
            {
                // Modifie les exploitations existantes à enregistrer en modification
                innerResult = new BusinessResult();
                existingFarmIds = commonRuleService.GetExistingIds(addedEntitiesIds, "PV.Farm", "FarmId", null, innerResult);
                businessResult.Merge(innerResult);

                if (businessResult.IsSuccess && existingFarmIds != null && existingFarmIds.Any())
                {
                    validFarmsToUpdate.AddRange(validFarmsToAdd.Where(item => existingFarmIds.Contains(item.Id)));
                    validFarmsToAdd.RemoveAll(item => existingFarmIds.Contains(item.Id));
                }
            }

            // Modifie les exploitations inconnues à enregistrer en modification
            innerResult = new BusinessResult();
            // This runs after the reclassification, so only ids the client sent as updates are
            // checked, and farms moved from the add list are not.
            unexistingFarmIds = commonRuleService.GetUnexistingIds(validFarmsToUpdate.Select(item => item.Id).ToList(), "PV.Farm", "FarmId", null, innerResult);
            businessResult.Merge(innerResult);

            // A farm updated on the client but gone from the store cannot be saved: its id is sent
            // back for deletion, a DeletedModified sync message is attached to it, and it leaves
            // the update list.
            if (businessResult.IsSuccess && unexistingFarmIds != null && unexistingFarmIds.Any())
            {
                // Exploitations à renvoyer au mobile nomade en suppression
                entityIdsToDelete.AddRange(unexistingFarmIds);
                foreach (Guid unexistingFarmId in unexistingFarmIds)
                {
                    Farm farm = validFarmsToUpdate.First(item => item.Id == unexistingFarmId);
                    syncFarmRuleService.AddBusinessSyncMessage(
                        farm,
                        new SyncFarmMessageParameters() { MessageId = "Core.Third.Farm.Message.ShortFarmSyncMessage", ErrorKind = (int)BusinessErrorKindsPV.Sync.CommonRef.DeletedModified },
                        null,
                        businessResult);
                }

                validFarmsToUpdate.RemoveAll(item => unexistingFarmIds.Contains(item.Id));
            }

            // Check l'exploitation existants liés aux éléments à enregistrer en modification
            innerResult = new BusinessResult();
            // Only violations of kind DeletedModified remove a farm and queue its id for deletion;
            // other violations are still merged and can stop the writes below.
            farmRuleService.CheckLinkedData(validFarmsToUpdate, innerResult);
            if (innerResult.HasViolations())
            {
                businessResult.Merge(innerResult);
                foreach (Guid id in commonRule.GetViolatedEntityIds(innerResult, "Id", (int)BusinessErrorKindsPV.Sync.CommonRef.DeletedModified))
                {
                    entityIdsToDelete.Add(id);
                    validFarmsToUpdate.RemoveAll(farm => farm.Id == id);
                }
            }

            // Check l'exploitation existants liés aux éléments à enregistrer en ajout
            innerResult = new BusinessResult();
            // The same linked-data rule is applied to the farms to add.
            farmRuleService.CheckLinkedData(validFarmsToAdd, innerResult);
            if (innerResult.HasViolations())
            {
                businessResult.Merge(innerResult);
                foreach (Guid id in commonRule.GetViolatedEntityIds(innerResult, "Id", (int)BusinessErrorKindsPV.Sync.CommonRef.DeletedModified))
                {
                    entityIdsToDelete.Add(id);
                    validFarmsToAdd.RemoveAll(farm => farm.Id == id);
                }
            }

            // Création des messages d'avertissements sur chaque unicité d'exploitation et référence dupliquée
            if (!syncContext.IsUpdatingConflictedData)
            {
                FarmCollection validOrigins = new FarmCollection();
                validOrigins.AddRange(validFarmsToAdd);
                validOrigins.AddRange(validFarmsToUpdate);

                innerResult = new BusinessResult();
                // The caller's function rights are loaded and passed to CheckFarms together with
                // the combined add and update list.
                FunctionManager functionManager = ComputeRightDalService.GetFunctions(null, innerResult, false);
                businessResult.Merge(innerResult);

                innerResult = new BusinessResult();
                farmRuleService.CheckFarms(validOrigins, FarmInfoLevels.Aspects, functionManager, innerResult);

                if (!innerResult.IsSuccess)
                {
                    // Each failing entity is matched by its Id key, first among adds and then
                    // among updates; the matched farm is queued in sentFarms so the client
                    // receives its altered version.
                    foreach (EntityRef entityRef in innerResult.EntitiesRef)
                    {
                        Farm existingFarm = validFarmsToAdd.FirstOrDefault(farm => farm.Id == (Guid)entityRef.IdEntity["Id"]);

                        if (existingFarm != null)
                        {
                            sentFarms.Add(existingFarm);
                        }
                        else
                        {
                            existingFarm = validFarmsToUpdate.FirstOrDefault(farm => farm.Id == (Guid)entityRef.IdEntity["Id"]);
                            if (existingFarm != null)
                            {
                                sentFarms.Add(existingFarm);
                            }
                        }

                        if (existingFarm != null)
                        {
                            foreach (PropertyRef propertyRef in entityRef.PropertiesRef)
                            {
                                foreach (EntityRef childEntityRef in propertyRef.EntityChildRef)
                                {
                                    foreach (PropertyRef childPropertyRef in childEntityRef.PropertiesRef)
                                    {
                                        if (childPropertyRef.Violations != null)
                                        {
                                            foreach (BusinessViolation businessViolation in childPropertyRef.Violations)
                                            {
                                                // Only unicity violations are handled. The
                                                // duplicated field (SIRET-style national id, farm
                                                // code or PAC id) is cleared on the farm and a
                                                // message naming that field is attached, so the farm
                                                // can still be saved without the conflicting value.
                                                if (businessViolation.ErrorKind == BusinessErrorKindsPV.EntityRef.Unicity
                                                    || businessViolation.ErrorKind == BusinessErrorKindsPV.FieldRef.Unicity)
                                                {
                                                    switch (businessViolation.PropertyName)
                                                    {
                                                        case "NationalIdentification":
                                                        {
                                                            existingFarm.ThirdDescription.NationalIdentification = string.Empty;
                                                            syncFarmRuleService.AddBusinessSyncMessage(
                                                                existingFarm,
                                                                new SyncFarmMessageParameters() { MessageId = "Core.Third.Farm.Message.ShortFarmSyncMessage", ErrorKind = (int)BusinessErrorKindsPV.Sync.FarmRef.DeletedExistingSiret },
                                                                null,
                                                                businessResult);
                                                            break;
                                                        }

                                                        case "FarmCode":
                                                        {
                                                            existingFarm.Description.FarmCode = string.Empty;
                                                            syncFarmRuleService.AddBusinessSyncMessage(
                                                                existingFarm,
                                                                new SyncFarmMessageParameters() { MessageId = "Core.Third.Farm.Message.ShortFarmSyncMessage", ErrorKind = (int)BusinessErrorKindsPV.Sync.FarmRef.DeletedExistingFarmCode },
                                                                null,
                                                                businessResult);
                                                            break;
                                                        }

                                                        case "PACIdentification":
                                                        {
                                                            existingFarm.Description.PACIdentification = string.Empty;
                                                            syncFarmRuleService.AddBusinessSyncMessage(
                                                                existingFarm,
                                                                new SyncFarmMessageParameters() { MessageId = "Core.Third.Farm.Message.ShortFarmSyncMessage", ErrorKind = (int)BusinessErrorKindsPV.Sync.FarmRef.DeletedExistingPacage },
                                                                null,
                                                                businessResult);
                                                            break;
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }

            // The writes run only if nothing earlier made the result unsuccessful; adds go first,
            // then updates, both with the same sync filter.
            if (businessResult.IsSuccess && validFarmsToAdd.Any())
            {
                innerResult = new BusinessResult();
                farmDalService.AddFarms(farmFilter, validFarmsToAdd, innerResult);
                businessResult.Merge(innerResult);
            }

            if (businessResult.IsSuccess && validFarmsToUpdate.Any())
            {
                businessResult.Merge(farmDalService.UpdateFarms(validFarmsToUpdate, farmFilter, null));
            }
            ServiceContextPV.Current.CallerKind = ServiceCallerKind.User;

            // Retire l'aspect des exploitations renvoyées au nomade
            foreach (Farm farm in sentFarms)
            {
                // The aspect is cleared only on farms returned to the client, after they have been
                // written.
                farm.ThirdDescription.Aspect = null;
            }

            updateDataResult.EntitiesToUpdate = sentFarms;
            updateDataResult.EntityIdsToDelete = entityIdsToDelete;
            updateDataResult.SynchronizedElementsInfos = new SynchronizedElementsInfos();
            // The counts reflect the lists after every removal, so farms diverted to deletion or
            // reclassified are counted where they ended up.
            updateDataResult.SynchronizedElementsInfos.AddedEntitiesCount = validFarmsToAdd.Count;
            updateDataResult.SynchronizedElementsInfos.UpdatedEntitiesCount = validFarmsToUpdate.Count;
            updateDataResult.SynchronizedElementsInfos.DeletedEntitiesCount = validDeletedFarmIds.Count;

            return updateDataResult;
        }

        /// <summary>
        /// Permet d'ajouter les filtres sur la table de travail de la sélection de groupement pour la synchronisation avec le mobile nomade.
        /// </summary>
        public static  Dictionary<SyncVersion, string> AddFilterCTTable(SyncContext syncContext)
        {
            // Delegates to SyncHelper to build, for each SyncVersion, the farm-group filter query
            // for PV.Farm.
            return SyncHelper.GetFarmGroupFilterQueries(syncContext, "PV.Farm", false);
        }

        /// <summary>
        /// Retourne la requête de création des paquets pour les exploitations d'achat sur la table de travail de la synchronisation.
        /// </summary>
        public static string AddPackageQuery(SyncContext syncContext, SyncAction syncAction)
        {
            // The working table name depends on both the context and the action, so this query
            // must be built for each action that uses it.
            string cttableName = SyncSqlQueryService.GetTempCTTable(syncContext, syncAction);

            // Rows whose farm has no PurchaseFarmId get PackageId 1 and purchase farms get 2. The
            // join matches on both FarmId and DomainId, and the caller must supply @DomainId.
            string query = $@"
                    -- Création de paquet pour les exploitations d'achat
                    UPDATE {cttableName}
                        SET PackageId = 
                            CASE 
                                WHEN F.PurchaseFarmId IS NULL THEN 1
                                ELSE 2
                            END
                    FROM {cttableName} t
                        INNER JOIN PV.Farm F ON (F.FarmId = t.FarmId AND F.DomainId = t.DomainId)
                    WHERE t.DomainId = @DomainId";

            return query;
        }
    }
}
