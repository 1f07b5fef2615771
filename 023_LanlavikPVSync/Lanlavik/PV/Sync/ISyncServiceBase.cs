/*
 * Declares the two steps of syncing one entity. LoadData returns the context and hands out added
 * and updated entities, deleted ids and a BusinessResult through out parameters. UpdateData takes
 * collections of the same three kinds, plus a map of switched ids, and returns an
 * UpdateDataResult.
 */
using System.Collections;
using System.Collections.Generic;
using Lanlavik.Data;
using Lanlavik.PV.Common.Sync;

namespace Lanlavik.PV.Sync
{
    /// <summary>
    /// Chargement et mise à jour des données d'une entité synchronisée
    /// </summary>
    public interface ISyncServiceBase
    {
        SyncContext LoadData(SyncContext syncContext, out IEnumerable addedEntities, out IEnumerable updatedEntities, out IEnumerable deletedEntityIds, out BusinessResult businessResult);

        UpdateDataResult UpdateData(SyncContext syncContext, IEnumerable addedEntities, IEnumerable updatedEntities, IEnumerable deletedEntityIds, Dictionary<object, object> switchedEntityIds, out BusinessResult businessResult);
    }
}
