/*
 * Declares the loading of synchronisations by id, in two overloads that differ by out result and
 * return type, and the saving of a synchronisation's state.
 */
using System;
using System.Collections.Generic;
using Lanlavik.Data;
using Lanlavik.PV.Sync;

namespace Lanlavik.PV.Core.Sync
{
    /// <summary>
    /// Contrat du service InputSyncService
    /// </summary>
    public interface IInputSyncService
    {
        List<Synchronization> LoadSynchronizations(List<Guid> synchronizationIds, out BusinessResult<Synchronization> result);

        SynchronizationCollection LoadSynchronizations(List<Guid> synchronizationIds, out BusinessResult result);

        BusinessResult UpdateSynchronizationState(Synchronization synchronization);
    }
}
