/*
 * Connects fertilization default values to the shared synchronization base by passing load, add,
 * update and delete on to FertiDefaultValuesDalService. The write paths set the caller's filter to
 * the synchronization level before calling the data layer, while loading uses the filter as it is
 * given. Ids reported as missing become one deleted-or-modified sync message each, all collected
 * in a single result.
 */
using Lanlavik.ServiceModel;
using Lanlavik.Data;
using Lanlavik.Progiciel.Data;
using Lanlavik.PV.Sync;
using Lanlavik.PV.Common.Fertilizing;
using Lanlavik.PV.Common;

namespace Lanlavik.PV.Core.Fertilizing
{
    /// <summary>
    /// Service de synchronisation des valeurs par défaut de fertilisation
    /// </summary>
    public class SyncFertiDefaultValuesService : SyncPCServiceBase<FertiDefaultValues, FertiDefaultValuesCollection, FertiDefaultValuesFilter>, ISyncFertiDefaultValuesService
    {
        ///<inheritdoc/>
        protected override BusinessResult<FertiDefaultValuesCollection> LoadEntities(FertiDefaultValuesFilter filter)
        {
            return FertiDefaultValuesDalService.Load(filter);
        }

        ///<inheritdoc/>
        protected override BusinessResult AddEntities(FertiDefaultValuesCollection addedEntities, FertiDefaultValuesFilter filter)
        {
            // This changes the filter object that was passed in, so later uses of the same filter
            // also see the synchronization level.
            filter.FilterInfoLevels = Lanlavik.PV.Common.BusinessFilter.FilterInfoLevels.Synchronization;
            return FertiDefaultValuesDalService.Add(addedEntities, filter);
        }

        ///<inheritdoc/>
        protected override BusinessResult DeleteEntities(List<Guid> deletedEntityIds, FertiDefaultValuesFilter filter)
        {
            filter.FilterInfoLevels = Lanlavik.PV.Common.BusinessFilter.FilterInfoLevels.Synchronization;
            return FertiDefaultValuesDalService.Delete(deletedEntityIds, filter);
        }

        ///<inheritdoc/>
        protected override BusinessResult UpdateEntities(FertiDefaultValuesCollection updatedEntities, FertiDefaultValuesFilter filter)
        {
            filter.FilterInfoLevels = Lanlavik.PV.Common.BusinessFilter.FilterInfoLevels.Synchronization;
            return FertiDefaultValuesDalService.Update(updatedEntities, filter);
        }

        ///<inheritdoc/>
        protected override BusinessResult LogUnexistingData(IEnumerable<FertiDefaultValues> entities, IEnumerable<Guid> ids)
        {
            BusinessResult businessResult = new BusinessResult();

            // If either sequence is empty there is nothing to log, and an empty result is
            // returned.
            if (!entities.Any() || !ids.Any())
            {
                return businessResult;
            }

            foreach (Guid unexistingId in ids)
            {
                // Every id must match one of the entities, because First throws
                // InvalidOperationException when none does.
                FertiDefaultValues fertiDefaultValues = entities.First(e => e.Id == unexistingId);
                SyncFertiDefaultValuesRuleService ruleService = new();

                // The DeletedModified kind makes the rule service put the entity's
                // RegionLevel2Code into the message text; a null connection is passed, and
                // GetSyncMessage as shown never reads it.
                ruleService.AddBusinessSyncMessage(fertiDefaultValues, new SyncFertiDefaultValuesMessageParameters
                {
                    MessageId = "Core.Fertilizing.FertiDefaultValues.Message",
                    ErrorKind = Lanlavik.Data.BusinessErrorKindsPV.Sync.CommonRef.DeletedModified
                }, (Connect)null, businessResult);
            }

            return businessResult;
        }
    }
}
