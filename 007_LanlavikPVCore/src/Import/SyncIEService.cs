/*
 * Adapts import parameters to the shared synchronization base by mapping its load, add, update and
 * delete steps onto IEDalService. Loading goes through a new IEDalService instance, while the save
 * and delete calls are static.
 */
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Import;
using Lanlavik.PV.Sync;
using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Core.Import
{
    public class SyncIEService : SyncPCServiceBase<ImportParameters, ImportParametersCollection, IEFilter>, ISyncIEService
    {
        protected override BusinessResult<ImportParametersCollection> LoadEntities(IEFilter filter)
        {
            IEDalService dalService = new IEDalService();

            return dalService.LoadImportsParameters(filter, null, null);
        }

        protected override BusinessResult AddEntities(ImportParametersCollection addedEntities, IEFilter filter)
        {
            return IEDalService.SaveImportsParameters(addedEntities, filter, false);
        }

        protected override BusinessResult UpdateEntities(ImportParametersCollection updatedEntities, IEFilter filter)
        {
            // Adds and updates use the same save call with identical arguments, so the call itself
            // does not tell new entities from changed ones.
            return IEDalService.SaveImportsParameters(updatedEntities, filter, false);
        }

        protected override BusinessResult DeleteEntities(List<Guid> deletedEntityIds, IEFilter filter)
        {
            return IEDalService.DeleteImportsParameters(deletedEntityIds, null);
        }
    }
}
