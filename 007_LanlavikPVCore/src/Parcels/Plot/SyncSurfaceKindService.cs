using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.PV.Common.Sync;
using Lanlavik.PV.Sync;
using System.Collections;
using System.Collections.Generic;

namespace Lanlavik.PV.Core.Parcels.Plot
{
    /// <summary>
    /// Service de synchronisation pour les surfaces
    /// </summary>
    public class SyncSurfaceKindService : SyncServiceBase, ISyncSurfaceKindService
    {
        #region ISyncService Membres

        /// <summary>
        /// Récupérer les données à synchroniser sur le serveur
        /// </summary>
        /// <param name="syncContext">Infos pour la synchro (sur-ensemble des données de synchronisation)</param>
        /// <param name="addedEntities">Enity ajoutées depuis la dernière synchro</param>
        /// <param name="updatedEntities">Entity modifiées depuis la dernière synchro</param>
        /// <param name="deletedEntityIds">Entity supprimées depuis la dernière synchro</param>
        /// <param name="businessResult">Retour avec un ensemble de flag</param>
        /// <returns>Le syncContext mis à jor</returns>
        public override SyncContext LoadData(
            SyncContext syncContext,
            out IEnumerable addedEntities,
            out IEnumerable updatedEntities,
            out IEnumerable deletedEntityIds,
            out Data.BusinessResult businessResult)
        {
            // Fails fast on a null context before anything is loaded.
            ParameterHelper.CheckNullParameter(syncContext, "syncContext");
            // Surface kinds are always sent in full as additions; updates and deletions stay
            // empty.
            addedEntities = null;
            updatedEntities = new SurfaceKindCollection();
            deletedEntityIds = new List<int>();
            businessResult = new BusinessResult();

            SurfaceKindFilter filter = new SurfaceKindFilter()
            {
                SyncFilter = syncContext.Parameters,
                FilterInfoLevels = FilterInfoLevels.IncludeChildren
            };
            SyncSqlQueryService.CurrentSyncContext = syncContext;
            // The add action is set without checking LastAddedEntityId, so every call loads the
            // whole list of surface kinds.
            SyncSqlQueryService.CurrentSyncContext.SyncAction = SyncAction.Add;

            BusinessResult<SurfaceKindCollection> loadingAddedBusinessResult =
                new SurfaceKindDalService().LoadSurfaceKinds(filter);

            addedEntities = loadingAddedBusinessResult.Value;
            businessResult.Merge(loadingAddedBusinessResult);
            // All markers are cleared so that no incremental state is kept for this entity between
            // syncs.
            syncContext.LastAddedEntityId = null;
            syncContext.LastUpdatedEntityId = null;
            syncContext.LastDeletedEntityId = null;

            return syncContext;
        }

        #endregion
    }
}
