using System;
using System.Collections.Generic;
using System.Linq;
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.ServiceModel;
using Lanlavik.PV.Common.Sync;
using Lanlavik.PV.Sync;
using Lanlavik.PV.Core.Fertilizing.FertilizerDelivery;
using Lanlavik.PV.Common.Fertilizing;
using Lanlavik.PV.Common.Fertilizing.FertilizerDelivery;
using Lanlavik.PV.Core.Rules;
using Lanlavik.Progiciel.Data;

namespace Lanlavik.PV.Core.Fertilizing
{
    /// <summary>
    /// Service de synchronisation avec CTerroir pour les livraisons d'engrais.
    /// </summary>
    /// <remarks>Projet PV.Core.Services.</remarks>
    public class SyncFertilizerDeliveryNoteService : SyncPCServiceBase<FertilizerDeliveryNote, FertilizerDeliveryNoteCollection, FertilizerDeliveryNoteFilter>, ISyncFertilizerDeliveryNoteService
    {
        /// <summary>
        /// Vérifier les données liées des entités.
        /// </summary>
        /// <param name="entities">Les entités à vérifier.</param>
        protected override BusinessResult<List<Guid>> CheckLinkedData(FertilizerDeliveryNoteCollection entities)
        {
            // Value lists the ids of notes whose linked data is missing; it starts empty so
            // callers never get null.
            BusinessResult<List<Guid>> result = new BusinessResult<List<Guid>>();

            result.Value = new List<Guid>();

            BusinessResult businessResult = null;

            businessResult = SyncFertilizerDeliveryNoteRuleService.CheckLinkedData(entities);
            if (businessResult.HasViolations())
            {
                result.Merge(businessResult);

                // Only warnings feed the id list; violations of other severities are merged but
                // add no ids.
                if (result.AllWarnings() != null && result.AllWarnings().Any())
                {
                    foreach (var item in result.AllWarnings())
                    {
                        // Each warning must carry the note id under the "Id" key as a Guid,
                        // otherwise the cast throws.
                        Guid entityId = (Guid)item.EntityRefKey["Id"];
                        // One note can raise several warnings, one per missing link, so ids are
                        // added only once.
                        if (!result.Value.Contains(entityId))
                            result.Value.Add(entityId);
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Vérifier l'unicité des entités à synchroniser.
        /// </summary>
        /// <param name="entities">Les entités à vérifier.</param>
        protected override BusinessResult<FertilizerDeliveryNoteCollection> CheckUnicity(FertilizerDeliveryNoteCollection entities)
        {
            BusinessResult mainBusinessResult = null;
            BusinessResult<FertilizerDeliveryNoteCollection> businessResult = new BusinessResult<FertilizerDeliveryNoteCollection>() { Value = new FertilizerDeliveryNoteCollection() };
            BusinessResult<FertilizerDeliveryNote> setFertilizerDeliveryNoteUnicityResult = null;
            CommonRule commonRule = new CommonRule();
            SyncFertilizerDeliveryNoteRuleService syncRuleService = new SyncFertilizerDeliveryNoteRuleService();

            //Vérification de l'unicité des entités
            mainBusinessResult = FertilizerDeliveryNoteRuleService.CheckFertilizerDeliveryNotes(entities);

            // Violations other than unicity are passed on unchanged; unicity violations are
            // handled below by renaming instead.
            if (mainBusinessResult.AllViolationsExcept(BusinessErrorKindsPV.FieldRef.Unicity).Count() > 0)
            {
                businessResult.Merge(mainBusinessResult);
            }

            //Si l'unicité d'une entité n'est pas correcte, renommage de la nouvelle entité pour qu'elle soit unique
            if (mainBusinessResult.HasViolations(BusinessErrorKindsPV.FieldRef.Unicity))
            {
                // Each note whose code clashes is renamed in place against the whole incoming
                // collection, so later renames see earlier ones.
                foreach (Guid fertilizerDeliveryNoteId in commonRule.GetViolatedEntityIds(mainBusinessResult, "Id", BusinessErrorKindsPV.FieldRef.Unicity))
                {
                    FertilizerDeliveryNote fertilizerDeliveryNote;

                    // First throws if a violated id is not in the collection; the ids come from
                    // checking this same collection.
                    fertilizerDeliveryNote = entities.First(item => item.Id.Equals(fertilizerDeliveryNoteId));
                    // The code is kept before renaming so the message can show the old and new
                    // codes.
                    string fertilizerDeliveryNoteCode = fertilizerDeliveryNote.Code;
                    setFertilizerDeliveryNoteUnicityResult = FertilizerDeliveryNoteRuleService.SetFertilizerDeliveryNoteUnicity(fertilizerDeliveryNote, entities);
                    businessResult.Merge(setFertilizerDeliveryNoteUnicityResult);

                    // Only successfully renamed notes are returned in Value and get a rename
                    // message; failures stay as merged violations.
                    if (setFertilizerDeliveryNoteUnicityResult.IsSuccess)
                    {
                        businessResult.Value.Add(fertilizerDeliveryNote);
                        // No connection is passed, so the message is built from what the note and
                        // the cache hold.
                        syncRuleService.AddBusinessSyncMessage(fertilizerDeliveryNote, new Lanlavik.PV.Common.Fertilizing.FertilizerDeliveryNote.SyncFertilizerDeliveryNoteMessageParameters() { MessageId = "Core.Fertilizing.FertilizerDelivery.Message.SyncFertilizerDeliveryNoteMessageRenamedExisting", OldValue = fertilizerDeliveryNoteCode, ErrorKind = BusinessErrorKindsPV.Sync.CommonRef.RenamedExisting }, null, businessResult);
                    }
                }
            }

            return businessResult;
        }

        /// <summary>
        /// Ajouter les entités à synchroniser.
        /// </summary>
        /// <param name="addedEntities">Les entités à ajouter.</param>
        /// <param name="filter">Filtre sur les entités à ajouter.</param>
        protected override BusinessResult AddEntities(FertilizerDeliveryNoteCollection addedEntities, FertilizerDeliveryNoteFilter filter)
        {
            return FertilizerDeliveryNoteDalService.AddFertilizerDeliveryNotes(addedEntities, filter);
        }

        /// <summary>
        /// Supprimer les entités à synchroniser.
        /// </summary>
        /// <param name="deletedEntityIds">Les ids des entités à supprimer.</param>
        /// <param name="filter">Filtre sur les entités à supprimer.</param>
        protected override BusinessResult DeleteEntities(List<Guid> deletedEntityIds, FertilizerDeliveryNoteFilter filter)
        {
            // The filter is not passed to the delete, so deletion goes by the given ids alone.
            return FertilizerDeliveryNoteDalService.DeleteFertilizerDeliveryNotes(deletedEntityIds, null);
        }

        /// <summary>
        /// Charger les entités à synchroniser.
        /// </summary>
        /// <param name="filter">Filtre sur les entités à charger.</param>
        protected override BusinessResult<FertilizerDeliveryNoteCollection> LoadEntities(FertilizerDeliveryNoteFilter filter)
        {
            // The loading level is forced here, overwriting whatever level the caller set on the
            // filter.
            filter.FertilizerDeliveryNoteInfoLevels = FertilizerDeliveryNoteInfoLevels.Light | FertilizerDeliveryNoteInfoLevels.WithUpdatedOnlyCoreLinkedData;
            return FertilizerDeliveryNoteDalService.LoadFertilizerDeliveryNotes(filter, null);
        }

        /// <summary>
        /// Mettre à jour les entités à synchroniser.
        /// </summary>
        /// <param name="updatedEntities">Les entités à mettre à jour.</param>
        /// <param name="filter">Filtre sur les entités à mettre à jour.</param>
        protected override BusinessResult UpdateEntities(FertilizerDeliveryNoteCollection updatedEntities, FertilizerDeliveryNoteFilter filter)
        {
            return FertilizerDeliveryNoteDalService.UpdateFertilizerDeliveryNotes(updatedEntities, filter);
        }

        /// <summary>
        /// Génère les queries pour le filtrage dans les CTs générés par la synchronisation
        /// </summary>
        /// <param name="syncContext">Le contexte de syncrhonisation.</param>
        /// <returns>La liste des queries de filtrage par version.</returns>
        public static Dictionary<SyncVersion, string> AddFilterCTTable(SyncContext syncContext)
        {
            // The change tracking filter queries restrict fertilizer delivery notes to the farm
            // groups of the sync context.
            return SyncHelper.GetFarmGroupFilterQueries(syncContext, "PV.FertilizerDeliveryNote", true);
        }

        /// <summary>
        /// Vérifier les exploitations supprimées.
        /// </summary>
        /// <param name="entities">Les entités à vérifier.</param>
        protected override BusinessResult<List<Guid>> CheckDeletedFarmGroups(FertilizerDeliveryNoteCollection entities)
        {
            BusinessResult<List<Guid>> result = new BusinessResult<List<Guid>>();
            // Violations are written into result through its last argument, so the return value of
            // the check is not needed.
            new SyncFertilizerDeliveryNoteRuleService().CheckExistingData(entities, item => item.FarmGroupId,
                new Lanlavik.PV.Common.Fertilizing.FertilizerDeliveryNote.SyncFertilizerDeliveryNoteMessageParameters() { MessageId = "Core.Fertilizing.FertilizerDelivery.Message.SyncFertilizerDeliveryNoteMessageRenamedExisting", ErrorKind = BusinessErrorKindsPV.Sync.CommonRef.DescriptionDataDeleted },
                "PV.FarmGroup", "Id", result);
            // Value is rebuilt from the deleted-data violations, giving the ids of notes whose
            // farm group no longer exists.
            result.Value = new CommonRule().GetViolatedEntityIds(result, "Id", BusinessErrorKindsPV.Sync.CommonRef.DescriptionDataDeleted);
            return result;
        }
    }
}
