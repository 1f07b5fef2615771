/*
 * Applies synchronization changes to characteristics through the base SyncPCServiceBase hooks:
 * load, add, update, delete and a uniqueness check. Adds are grouped by concept because the DAL
 * Add takes one concept per call. Deletes go through InputCharacteristicService, so system and
 * in-use characteristics are hidden instead of removed. Before writing, CheckUnicity renames
 * incoming characteristics whose names clash and attaches a RenamedExisting sync message to each
 * renamed one.
 */
namespace Lanlavik.PV.Core.Characteristic
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Lanlavik.Data;
    using Lanlavik.PV.Common;
    using Lanlavik.PV.Common.Characteristic;
    using Lanlavik.PV.Common.Sync;
    using Lanlavik.PV.Sync;

    /// <summary>
    /// Union Characteristic synchronization service.
    /// </summary>
    public class SyncCharacteristicService : SyncPCServiceBase<Lanlavik.PV.Common.Characteristic.Characteristic, List<Lanlavik.PV.Common.Characteristic.Characteristic>, CharacteristicFilter>, ISyncCharacteristicService
    {
        /// <inheritdoc/>
        protected override string TableKey
        {
            // Key column name handed to the base synchronization logic.
            get { return "VariableId"; }
        }

        protected override BusinessResult AddEntities(List<Lanlavik.PV.Common.Characteristic.Characteristic> addedEntities, CharacteristicFilter filter)
        {
            CharacteristicDalService variableService = new CharacteristicDalService();

            // One DAL Add call per concept group. The loop stops at the first group whose result
            // fails, so later groups are not written, and groups already written are not rolled
            // back here.
            foreach (IGrouping<Concept, Lanlavik.PV.Common.Characteristic.Characteristic> group in (from x in addedEntities group x by x.Concept into groupFamilyVar select groupFamilyVar))
            {
                variableService.Add(group, group.Key);
                if (!variableService.BR.IsSuccess)
                {
                    break;
                }
            }

            // This is the DAL service's own BR, which is not assigned in this method.
            return variableService.BR;
        }

        protected override BusinessResult DeleteEntities(List<Guid> deletedEntityIds, CharacteristicFilter filter)
        {
            InputCharacteristicService characteristicService = new InputCharacteristicService();
            // Concept.None is passed because sync deletes have no concept of their own. Delete
            // opens its own session and applies the system and in-use rules, so some ids may end
            // up hidden rather than deleted.
            return characteristicService.Delete(Concept.None, deletedEntityIds);
        }

        protected override BusinessResult<List<Lanlavik.PV.Common.Characteristic.Characteristic>> LoadEntities(CharacteristicFilter filter)
        {
            CharacteristicDalService characteristicService = new CharacteristicDalService();
            List<Lanlavik.PV.Common.Characteristic.Characteristic> characteristics = characteristicService.Load(filter);

            BusinessResult<List<Lanlavik.PV.Common.Characteristic.Characteristic>> resultBR = new BusinessResult<List<Lanlavik.PV.Common.Characteristic.Characteristic>>();
            // The DAL result is merged so that load failures travel with the returned list.
            resultBR.Merge(characteristicService.BR);
            resultBR.Value = characteristics;
            return resultBR;
        }

        protected override BusinessResult UpdateEntities(List<Lanlavik.PV.Common.Characteristic.Characteristic> updatedEntities, CharacteristicFilter filter)
        {
            CharacteristicDalService characteristicService = new CharacteristicDalService();

            characteristicService.Update(updatedEntities);

            return characteristicService.BR;
        }

        /// <summary>
        /// Value stays null when there is no Unicity violation, and it holds only the renamed
        /// characteristics when there is one.
        /// </summary>
        protected override BusinessResult<List<Lanlavik.PV.Common.Characteristic.Characteristic>> CheckUnicity(List<Lanlavik.PV.Common.Characteristic.Characteristic> entities)
        {
            BusinessResult<List<Lanlavik.PV.Common.Characteristic.Characteristic>> resultBR = new BusinessResult<List<Lanlavik.PV.Common.Characteristic.Characteristic>>();

            CharacteristicDalService characteristicService = new CharacteristicDalService();
            characteristicService.BR = resultBR;
            CharacteristicRuleService characteristicRuleService = new CharacteristicRuleService(Concept.None);
            characteristicRuleService.CharacDA = characteristicService;

            BusinessResult result = characteristicRuleService.CheckCharacsWithSameNameAlreadyExisting(entities);

            if (result.HasViolations(BusinessErrorKindsPV.FieldRef.Unicity))
            {
                resultBR.Value = new List<Lanlavik.PV.Common.Characteristic.Characteristic>();

                // Each violation is traced back by its Id field. First throws if no entity in the
                // list has that id, so every violated id must belong to entities.
                foreach (Guid id in new CommonRule().GetViolatedEntityIds(result, "Id", BusinessErrorKindsPV.FieldRef.Unicity))
                {
                    Lanlavik.PV.Common.Characteristic.Characteristic updatedEntity = entities.First(item => item.Id.IsEqual(id));

                    // Case one of the DalServices has already set the BusinessResult as failed
                    resultBR.Merge(characteristicRuleService.SetCharacteristicsNameUnique(updatedEntity, entities));
                    if (resultBR.IsSuccess)
                    {
                        resultBR.Value.Add(updatedEntity);
                        // The RenamedExisting message is written into resultBR, with no
                        // connection, so that the rename shows up as a sync message alongside the
                        // renamed list.
                        new SyncCharacteristicRuleService().AddBusinessSyncMessage(
                            updatedEntity,
                            new SyncCharacteristicMessageParameters
                                {
                                    MessageId = "Core.Characteristic.Message.SyncCharacteristicMessage",
                                    ErrorKind = BusinessErrorKindsPV.Sync.CommonRef.RenamedExisting
                                },
                            (Lanlavik.Progiciel.Data.Connect)null,
                            resultBR);
                    }
                }
            }

            return resultBR;
        }
    }
}
