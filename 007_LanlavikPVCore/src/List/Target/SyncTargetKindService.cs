namespace Lanlavik.PV.Core.List.Target
{
    using System.Collections;
    using System.Collections.Generic;
    using Lanlavik.Data;
    using Lanlavik.PV.Common;
    using Lanlavik.PV.Common.BusinessFilter;
    using Lanlavik.PV.Common.List.Target;
    using Lanlavik.PV.Common.Sync;
    using Lanlavik.PV.Core.List.Target;
    using Lanlavik.PV.Sync;
    using Lanlavik.ServiceModel;

    /// <summary>
    /// Fournit les méthodes de synchronisation pour les types de cibles.
    /// </summary>
    public class SyncTargetKindService : SyncServiceBase, ISyncTargetKindService
    {
        #region OVERRIDE METHODS

        /// <summary>
        /// Charge les types de cibles du référentiel à synchroniser.
        /// </summary>
        /// <param name="syncContext">Paramètre de synchronisation pour le filtre.</param>
        /// <param name="addedEntities">Collection des types de cibles chargés.</param>
        /// <param name="updatedEntities">Collection des types de cibles modifiés.</param>
        /// <param name="deletedEntityIds">Collection des ids des types de cibles supprimés.</param>
        /// <param name="businessResult">Résultat métier.</param>
        /// <returns>syncContext.</returns>
        public override SyncContext LoadData(SyncContext syncContext, out IEnumerable addedEntities, out IEnumerable updatedEntities, out IEnumerable deletedEntityIds, out BusinessResult businessResult)
        {
            ParameterHelper.CheckNullParameter(syncContext, "syncContext");

            // Updated and deleted collections are always empty. All referential target kinds are
            // returned as added.
            addedEntities = null;
            updatedEntities = new TargetKindCollection();
            deletedEntityIds = new List<int>();
            businessResult = new BusinessResult();

            // on charge les types de cibles du référentiel.
            TargetKindFilter filter = new TargetKindFilter();
            // Only referential target kinds are loaded, filtered by the sync parameters.
            filter.SyncFilter = syncContext.Parameters;
            filter.FilterInfoLevels = FilterInfoLevels.IsReferential;

            // The shared sync context is set and marked as loading referential data before the DAL
            // call so the queries can read it.
            SyncSqlQueryService.CurrentSyncContext = syncContext;
            SyncSqlQueryService.CurrentSyncContext.SyncAction = SyncAction.LoadingReferentialData;

            TargetKindDalService service = new TargetKindDalService();
            // A null business result is passed; errors reach the caller through the merge of the
            // returned result.
            BusinessResult<TargetKindCollection> result = service.LoadTargetKinds(filter, null);

            addedEntities = result.Value;
            businessResult.Merge(result);
            // The last-entity markers are cleared, so no position from a previous batch is kept in
            // the returned context.
            syncContext.LastAddedEntityId = null;
            syncContext.LastUpdatedEntityId = null;
            syncContext.LastDeletedEntityId = null;

            return syncContext;
        }

        #endregion
    }
}
