/*
 * Checks, during synchronisation, that the records referenced by fertilizer delivery notes still
 * exist, and builds the text of the sync messages about those notes. CheckLinkedData takes one
 * reference kind at a time: fertilizer, farm group, producer and receiver. For each kind it keeps
 * only the notes that carry that reference and hands them to the inherited CheckExistingData,
 * together with a table, a key column and a message id. It then gathers every note's spreadings
 * and passes them to the spreading rule service. All results are merged into one BusinessResult.
 * GetSyncMessage formats the message text, adding the farm group name when that group can be
 * loaded.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Globalization;
using System.Linq;
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Sync;
using Lanlavik.PV.Common.Fertilizing;
using Lanlavik.PV.Common.Fertilizing.FertilizerDelivery;
using Lanlavik.PV.Core.Rules;
using Lanlavik.PV.Common.Third.Farm;
using Lanlavik.Progiciel.Data;
namespace Lanlavik.PV.Core.Fertilizing
{
    /// <summary>
    /// Service de règles pour les livraisons d'engrais lors de la synchronisation avec CTerroir.
    /// </summary>
    public class SyncFertilizerDeliveryNoteRuleService : SyncRuleService<FertilizerDeliveryNote, Lanlavik.PV.Common.Fertilizing.FertilizerDeliveryNote.SyncFertilizerDeliveryNoteMessageParameters>
    {
        /// <summary>
        /// Vérifier les données liées aux livraisons d'engrais / épandages d'engrais.
        /// </summary>
        /// <param name="fertilizerDeliveryNotes">Les livraisons d'engrais.</param>
        public static BusinessResult CheckLinkedData(FertilizerDeliveryNoteCollection fertilizerDeliveryNotes)
        {
            ParameterHelper.CheckNullParameter(fertilizerDeliveryNotes, "fertilizerDeliveryNotes");

            BusinessResult businessResult = new BusinessResult();
            FertilizerDeliveryNoteCollection existingFertilizerDeliveryNotes;
            // Filled with the spreadings of every note, so the spreading rules run once over the
            // whole batch rather than once per note.
            FertilizerDeliveryNoteSpreadingCollection existingFertilizerDeliveryNoteSpreadings = new FertilizerDeliveryNoteSpreadingCollection();

            // A note whose FertilizerId is null or empty is left out here, so it is never reported
            // as pointing at a deleted fertilizer. The same variable is reused for each reference
            // kind that follows.
            existingFertilizerDeliveryNotes = new FertilizerDeliveryNoteCollection(fertilizerDeliveryNotes.Where(item => !GuidHelper.IsNullOrEmpty(item.FertilizerId)));
            // Unlike the later checks, which match on "Id", this one matches on the "FertilizerId"
            // column of "PV.Fertilizer".
            businessResult.Merge(new SyncFertilizerDeliveryNoteRuleService().CheckExistingData(existingFertilizerDeliveryNotes, fertilizerDeliveryNote => fertilizerDeliveryNote.FertilizerId, new Lanlavik.PV.Common.Fertilizing.FertilizerDeliveryNote.SyncFertilizerDeliveryNoteMessageParameters() { MessageId = "Core.Fertilizing.FertilizerDelivery.Message.DeletedFertilizerFertilizerDeliveryNoteSpreadingSyncMessage", ErrorKind = BusinessErrorKindsPV.Sync.CommonRef.DescriptionDataDeleted }, "PV.Fertilizer", "FertilizerId"));

            existingFertilizerDeliveryNotes = new FertilizerDeliveryNoteCollection(fertilizerDeliveryNotes.Where(item => !GuidHelper.IsNullOrEmpty(item.FarmGroupId)));
            businessResult.Merge(new SyncFertilizerDeliveryNoteRuleService().CheckExistingData(existingFertilizerDeliveryNotes, fertilizerDeliveryNote => fertilizerDeliveryNote.FarmGroupId, new Lanlavik.PV.Common.Fertilizing.FertilizerDeliveryNote.SyncFertilizerDeliveryNoteMessageParameters() { MessageId = "Core.Fertilizing.FertilizerDelivery.Message.DeletedFarmGroupFertilizerDeliveryNoteSpreadingSyncMessage", ErrorKind = BusinessErrorKindsPV.Sync.CommonRef.DescriptionDataDeleted }, "PV.FarmGroup", "Id"));

            existingFertilizerDeliveryNotes = new FertilizerDeliveryNoteCollection(fertilizerDeliveryNotes.Where(item => !GuidHelper.IsNullOrEmpty(item.ProducerId)));
            // Producer and receiver are both checked against "PV.Third"; only their message ids
            // tell the two cases apart.
            businessResult.Merge(new SyncFertilizerDeliveryNoteRuleService().CheckExistingData(existingFertilizerDeliveryNotes, fertilizerDeliveryNote => fertilizerDeliveryNote.ProducerId, new Lanlavik.PV.Common.Fertilizing.FertilizerDeliveryNote.SyncFertilizerDeliveryNoteMessageParameters() { MessageId = "Core.Fertilizing.FertilizerDelivery.Message.DeletedProducerFertilizerDeliveryNoteSpreadingSyncMessage", ErrorKind = BusinessErrorKindsPV.Sync.CommonRef.DescriptionDataDeleted }, "PV.Third", "Id"));

            existingFertilizerDeliveryNotes = new FertilizerDeliveryNoteCollection(fertilizerDeliveryNotes.Where(item => !GuidHelper.IsNullOrEmpty(item.ReceiverId)));
            businessResult.Merge(new SyncFertilizerDeliveryNoteRuleService().CheckExistingData(existingFertilizerDeliveryNotes, fertilizerDeliveryNote => fertilizerDeliveryNote.ReceiverId, new Lanlavik.PV.Common.Fertilizing.FertilizerDeliveryNote.SyncFertilizerDeliveryNoteMessageParameters() { MessageId = "Core.Fertilizing.FertilizerDelivery.Message.DeletedReceiverFertilizerDeliveryNoteSpreadingSyncMessage", ErrorKind = BusinessErrorKindsPV.Sync.CommonRef.DescriptionDataDeleted }, "PV.Third", "Id"));

            foreach (FertilizerDeliveryNote fertilizerDeliveryNote in fertilizerDeliveryNotes)
            {
                existingFertilizerDeliveryNoteSpreadings.AddRange(fertilizerDeliveryNote.SpreadingCollection);
            }

            // Skips the spreading check entirely when no note in the batch has a spreading.
            if (existingFertilizerDeliveryNoteSpreadings.Any())
            {
                businessResult.Merge(SyncFertilizerDeliveryNoteSpreadingRuleService.CheckLinkedData(existingFertilizerDeliveryNoteSpreadings));
            }

            return businessResult;
        }

        /// <summary>
        /// Formats the resource string named by MessageId with the note code. It first builds a
        /// version without the farm group, then rebuilds it with the farm group name when that
        /// group is found.
        /// </summary>
        protected override string GetSyncMessage(FertilizerDeliveryNote entity, Lanlavik.PV.Common.Fertilizing.FertilizerDeliveryNote.SyncFertilizerDeliveryNoteMessageParameters syncMessageParameters, Connect connect, BusinessResult businessResult)
        {
            ParameterHelper.CheckNullParameter(entity, "entity");
            ParameterHelper.CheckNullParameter(syncMessageParameters, "syncMessageParameters");
            ParameterHelper.CheckNullParameter(syncMessageParameters.MessageId, "MessageId");

            LookupFarmGroup lookupFarm;
            object[] lstParams = null;

            // RenamedExisting messages take two arguments, old code then new code. For example,
            // OldValue "BL01" and Code "BL01-1" give the arguments {"BL01", "BL01-1"}; every other
            // kind takes only the code.
            if (syncMessageParameters.ErrorKind == BusinessErrorKindsPV.Sync.CommonRef.RenamedExisting)
            {
                lstParams = new object[] { syncMessageParameters.OldValue, entity.Code };
            }
            else
            {
                lstParams = new object[] { entity.Code };
            }

            // This first version is the one returned when the note has no farm group or the lookup
            // returns null.
            string message = string.Format(CultureInfo.CurrentCulture, ApplicationResources.Instance.GetString(syncMessageParameters.MessageId), lstParams);


            // FarmGroupId is nullable, so both null and Guid.Empty skip the lookup.
            if (entity.FarmGroupId != null && entity.FarmGroupId != Guid.Empty)
            {
                lookupFarm = Lanlavik.PV.Core.Third.LoadThirdService.GetFarmGroup(entity.FarmGroupId.Value, GetLookupCache<LookupFarmGroup>(), connect, businessResult);

                if(lookupFarm != null)
                {
                    if (syncMessageParameters.ErrorKind == BusinessErrorKindsPV.Sync.CommonRef.RenamedExisting)
                    {
                        // With a farm group named "Nord", the arguments become "BL01 (Nord)" and
                        // "BL01-1 (Nord)".
                        lstParams = new object[] { syncMessageParameters.OldValue + " (" + lookupFarm.Name + ")", entity.Code + " (" + lookupFarm.Name + ")" };
                    }
                    else
                    {
                        lstParams = new object[] { entity.Code + " (" + lookupFarm.Name + ")" };
                    }

                    // Replaces the message built earlier, using the same resource string with the
                    // farm-group-qualified arguments.
                    message = string.Format(CultureInfo.CurrentCulture, ApplicationResources.Instance.GetString(syncMessageParameters.MessageId), lstParams);
                }
            }

            return message;
        }
    }
}
