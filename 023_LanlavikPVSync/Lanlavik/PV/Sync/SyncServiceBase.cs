using System.Collections;
using System.Collections.Generic;
using Lanlavik.Data;
using Lanlavik.PV.Common.Sync;
using Lanlavik.ServiceModel;

namespace Lanlavik.PV.Sync
{
    /// <summary>
    /// Base des services de synchro offline : chaque service charge et met à jour les données de son entité.
    /// Un service qui ne fait qu'un des deux sens garde l'autre tel quel : rien à charger, rien de mis à jour.
    /// </summary>
    public abstract class SyncServiceBase : ServiceBase, ISyncService
    {
        public virtual SyncContext LoadData(SyncContext syncContext, out IEnumerable addedEntities, out IEnumerable updatedEntities, out IEnumerable deletedEntityIds, out BusinessResult businessResult)
        {
            addedEntities = null;
            updatedEntities = null;
            deletedEntityIds = null;
            businessResult = new BusinessResult();
            return syncContext;
        }

        public virtual UpdateDataResult UpdateData(SyncContext syncContext, IEnumerable addedEntities, IEnumerable updatedEntities, IEnumerable deletedEntityIds, Dictionary<object, object> switchedEntityIds, out BusinessResult businessResult)
        {
            businessResult = new BusinessResult();
            return new UpdateDataResult { SynchronizedElementsInfos = new SynchronizedElementsInfos() };
        }
    }
}
