using System;
using System.Collections.Generic;
using Lanlavik.Data;
using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.PV.Sync;

namespace Lanlavik.PV.Core.Sync
{
    /// <summary>
    /// What the client's synchronisation engine asks of a side's sync manager service (the database's, or a device's
    /// through the PC-format sync manager): the versions synchronised so far, the version reached, and the end of a
    /// synchronisation.
    /// </summary>
    public interface ISyncManagerServiceBase
    {
        BusinessResult<Dictionary<Guid, HashSet<SyncVersions>>> GetLastSynchronizationVersions(Synchronization synchronization, SyncFilter syncFilter);

        BusinessResult UpdateSynchronizationState(Synchronization synchronization, SyncFilter syncFilter);

        BusinessResult<int> GetCurrentVersion();
    }
}
