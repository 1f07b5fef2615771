/*
 * Connects the export history data classes to the SyncPCServiceBase synchronization hooks. Loading
 * runs ExportHistoryLoader in sync mode with a dynamic threshold, and reads only ids when the
 * current sync action is IdsSync. Adding, updating and deleting each run one component and return
 * that component's BusinessResult.
 */
using Lanlavik.Data;
using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.PV.Common.Export;
using Lanlavik.PV.Common.Sync;
using Lanlavik.PV.Common.Threshold;
using Lanlavik.PV.Core.Export.ExportHistory.Adder;
using Lanlavik.PV.Core.Export.ExportHistory.Deleter;
using Lanlavik.PV.Core.Export.ExportHistory.Loader;
using Lanlavik.PV.Core.Export.ExportHistory.Updater;
using Lanlavik.PV.Sync;
using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Core.Export.ExportHistory.Sync
{
    public sealed class SyncExportHistoryService : SyncPCServiceBase<Common.Export.ExportHistory, List<Common.Export.ExportHistory>, FilterBase>, ISyncExportHistoryService
    {
        protected override BusinessResult<List<Common.Export.ExportHistory>> LoadEntities(FilterBase filter)
        {
            // The typed result is passed as BR, so the loader's errors and the loaded list end up
            // in one object.
            var br = new BusinessResult<List<Common.Export.ExportHistory>>();
            var loader = new ExportHistoryLoader
            {
                BR = br,
                IsSync = true,
                LoadOnlyId = SyncSqlQueryService.GetSyncAction() == SyncAction.IdsSync,
                Threshold = ThresholdService.GetDynamicThreshold()
            };

            loader.Execute();

            br.Value = loader.Result;

            return br;
        }

        protected override BusinessResult AddEntities(List<Common.Export.ExportHistory> addedEntities, FilterBase filter)
        {
            // No Connect or BR is set, so the component creates its own BusinessResult on first
            // use; an empty list makes Execute throw instead of returning a result.
            var adder = new ExportHistoryAdder
            {
                Items = addedEntities,
            };

            adder.Execute();
            return adder.BR;
        }

        protected override BusinessResult UpdateEntities(List<Common.Export.ExportHistory> updatedEntities, FilterBase filter)
        {
            var updater = new ExportHistoryUpdater()
            {
                Items = updatedEntities,
            };

            updater.Execute();
            return updater.BR;
        }

        protected override BusinessResult DeleteEntities(List<Guid> deletedEntityIds, FilterBase filter)
        {
            // As with adding, the deleter's BR is created lazily and returned after Execute.
            var deleter = new ExportHistoryDeleter()
            {
                ExportHistoryIds = deletedEntityIds
            };

            deleter.Execute();
            return deleter.BR;
        }
    }
}
