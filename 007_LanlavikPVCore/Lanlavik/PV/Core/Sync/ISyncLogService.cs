/*
 * Declares the reading and upkeep of sync logs; every member returns a BusinessResult, and
 * GetSyncLogIds accepts a null third id.
 */
using System;
using System.Collections.Generic;
using Lanlavik.Data;
using Lanlavik.PV.Common.Sync;

namespace Lanlavik.PV.Core.Sync
{
    /// <summary>
    /// Contrat du service SyncLogService
    /// </summary>
    public interface ISyncLogService
    {
        BusinessResult DeleteSyncLogTable();

        BusinessResult<List<SyncLog>> LoadSyncLogs(Guid syncLogId);

        BusinessResult<List<Guid>> GetSyncLogIds(Guid? thirdId);

        BusinessResult ActivateAllSyncLogs(bool isActivated);

        BusinessResult<string> LoadLastSmartSyncInfos(Guid thirdId);
    }
}
