/*
 * Supplies the entity load for farming-practice synchronisation. The last entity id in the shared
 * sync state is cleared, and rows are read from the database only during a simple download.
 */
using System.Collections.Generic;

using Lanlavik.Data;
using Lanlavik.Progiciel.Data;

using Lanlavik.PV.Common;
using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.PV.Common.Sync;
using Lanlavik.PV.Sync;

namespace Lanlavik.PV.Core.List.FarmingPractice
{
    public class SyncFarmingPracticeService :
        SyncPCServiceBase<Lanlavik.PV.Common.List.FarmingPractice.FarmingPractice, List<Lanlavik.PV.Common.List.FarmingPractice.FarmingPractice>, int, SyncFilter, FilterBase>,
        ISyncFarmingPracticeService
    {

        #region Méthodes abstract définies dans SyncPCServiceBase

        protected override BusinessResult<List<Lanlavik.PV.Common.List.FarmingPractice.FarmingPractice>> LoadEntities(FilterBase filter)
        {
            // Chargement uniquement en synchro simple descendante, sinon résultat vide
            SyncSqlQueryService.CurrentLastEntityId = null;
            // For any other sync action a new result is returned without touching the database and
            // without any value being set.
            if (SyncSqlQueryService.CurrentSyncContext.SyncAction != SyncAction.SynchroSimpleDownload)
            {
                return new BusinessResult<List<Lanlavik.PV.Common.List.FarmingPractice.FarmingPractice>>();
            }

            return FarmingPracticeDalService.Load(filter);
        }

        #endregion

    }
}
