using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Lanlavik.Data;
using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.PV.Common.Sync;

namespace Lanlavik.PV.Sync
{
    /// <summary>
    /// Base typée des services de synchro offline : le contexte de synchro devient un filtre de chargement ou de
    /// mise à jour portant les paramètres de la synchro (SyncFilter), les listes non typées deviennent des
    /// collections d'entités et des listes d'ids typées, et le résultat typé redevient le résultat attendu par la
    /// synchro. Le contexte est rendu courant pour les requêtes (SyncSqlQueryService) le temps de l'appel.
    /// </summary>
    public abstract class SyncServiceBase<TEntity, TCollection, TKey, TSyncFilter, TLoadDataFilter, TUpdateDataFilter> : SyncServiceBase
        where TCollection : ICollection<TEntity>, new()
        where TSyncFilter : SyncFilter
        where TLoadDataFilter : FilterBase, new()
        where TUpdateDataFilter : FilterBase, new()
    {
        /// <summary>Contexte de la synchro en cours ; null hors synchro.</summary>
        protected SyncContext SyncContext { get; private set; }

        protected abstract BusinessResult<LoadDataResult<TCollection, TKey>> LoadData(TLoadDataFilter filter);

        public abstract BusinessResult<UpdateDataResult<TCollection, TKey>> UpdateData(TUpdateDataFilter filter, TCollection addedEntities, TCollection updatedEntities, List<TKey> deletedEntityIds, Dictionary<TKey, TKey> switchedEntityIds);

        /// <summary>Filtre de chargement portant les paramètres de la synchro ; un service le complète en le redéfinissant.</summary>
        protected virtual TLoadDataFilter GetLoadDataFilter(TSyncFilter syncFilter)
        {
            return new TLoadDataFilter { SyncFilter = syncFilter };
        }

        /// <summary>Filtre de mise à jour portant les paramètres de la synchro ; un service le complète en le redéfinissant.</summary>
        protected virtual TUpdateDataFilter GetUpdateDataFilter(TSyncFilter syncFilter)
        {
            return new TUpdateDataFilter { SyncFilter = syncFilter };
        }

        public override SyncContext LoadData(SyncContext syncContext, out IEnumerable addedEntities, out IEnumerable updatedEntities, out IEnumerable deletedEntityIds, out BusinessResult businessResult)
        {
            SyncContext = syncContext;
            SyncSqlQueryService.CurrentSyncContext = syncContext;

            TLoadDataFilter filter = GetLoadDataFilter(syncContext?.Parameters as TSyncFilter);
            BusinessResult<LoadDataResult<TCollection, TKey>> result = LoadData(filter);

            LoadDataResult<TCollection, TKey> value = result.Value;
            addedEntities = value == null ? null : (IEnumerable)value.AddedEntities;
            updatedEntities = value == null ? null : (IEnumerable)value.UpdatedEntities;
            deletedEntityIds = value == null ? null : value.DeletedEntityIds;
            businessResult = result;
            return syncContext;
        }

        public override UpdateDataResult UpdateData(SyncContext syncContext, IEnumerable addedEntities, IEnumerable updatedEntities, IEnumerable deletedEntityIds, Dictionary<object, object> switchedEntityIds, out BusinessResult businessResult)
        {
            SyncContext = syncContext;
            SyncSqlQueryService.CurrentSyncContext = syncContext;

            TUpdateDataFilter filter = GetUpdateDataFilter(syncContext?.Parameters as TSyncFilter);
            BusinessResult<UpdateDataResult<TCollection, TKey>> result = UpdateData(
                filter,
                ToCollection(addedEntities),
                ToCollection(updatedEntities),
                deletedEntityIds == null ? new List<TKey>() : deletedEntityIds.Cast<TKey>().ToList(),
                switchedEntityIds == null ? new Dictionary<TKey, TKey>() : switchedEntityIds.ToDictionary(item => (TKey)item.Key, item => (TKey)item.Value));

            businessResult = result;
            UpdateDataResult<TCollection, TKey> value = result.Value;
            if (value == null)
            {
                return new UpdateDataResult { SynchronizedElementsInfos = new SynchronizedElementsInfos() };
            }

            return new UpdateDataResult
            {
                EntitiesToAdd = value.EntitiesToAdd,
                EntitiesToUpdate = value.EntitiesToUpdate,
                EntityIdsToDelete = value.EntityIdsToDelete,
                EntityIdsToSwitch = value.EntityIdsToSwitch?.ToDictionary(item => (object)item.Key, item => (object)item.Value),
                SynchronizedElementsInfos = value.SynchronizedElementsInfos ?? new SynchronizedElementsInfos()
            };
        }

        private static TCollection ToCollection(IEnumerable entities)
        {
            var collection = new TCollection();
            if (entities != null)
            {
                foreach (TEntity entity in entities)
                {
                    collection.Add(entity);
                }
            }
            return collection;
        }
    }
}
