/*
 * Exposes sync-log operations as a service: each public method forwards its arguments unchanged to
 * SyncLogDalService and returns that call's BusinessResult as is, adding no checks, state or
 * required call order of its own.
 */
using System;
using System.Collections.Generic;
using Lanlavik.Data;
using Lanlavik.PV.Common.Sync;
using Lanlavik.PV.Sync;
using Lanlavik.ServiceModel;

namespace Lanlavik.PV.Core.Sync;

public class SyncLogService : ServiceBase, ISyncLogService
{
    /// <inheritdoc />
    public BusinessResult DeleteSyncLogTable()
    {
        return SyncLogDalService.DeleteSyncLogTable();
    }

    /// <inheritdoc />
    public BusinessResult<List<SyncLog>> LoadSyncLogs(Guid syncLogId)
    {
        return SyncLogDalService.LoadSyncLogs(syncLogId);
    }

    /// <inheritdoc />
    public BusinessResult<List<Guid>> GetSyncLogIds(Guid? thirdId)
    {
        // A null thirdId is passed through unchanged, so how it filters the ids is decided by
        // SyncLogDalService.
        return SyncLogDalService.GetSyncLogIds(thirdId);
    }

    /// <inheritdoc />
    public BusinessResult ActivateAllSyncLogs(bool isActivated)
    {
        return SyncLogDalService.ActivateAllSyncLogs(isActivated);
    }

    /// <inheritdoc />
    public BusinessResult<string> LoadLastSmartSyncInfos(Guid thirdId)
    {
        return SyncLogDalService.LoadLastSmartSyncInfos(thirdId);
    }
}
