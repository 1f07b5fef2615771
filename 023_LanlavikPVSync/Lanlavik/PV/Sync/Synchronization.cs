using System;
using System.Collections.Generic;
using Lanlavik.PV.Common;

namespace Lanlavik.PV.Sync
{
    /// <summary>
    /// A synchronisation set up for a customer (its id is its PV task's): the sync server it runs against, the domain its
    /// standard data and its referential data are synchronised in, and its tasks (here in 023 with <see cref="SyncTask"/>,
    /// which it holds).
    /// </summary>
    public class Synchronization
    {
        public Guid Id { get; set; }

        public string Name { get; set; }

        public string Code { get; set; }

        /// <summary>The kind of the PV task the synchronisation is.</summary>
        public TaskPVKind Kind { get; set; }

        /// <summary>The login the synchronisation runs as (empty: the authenticated user's).</summary>
        public string Login { get; set; }

        /// <summary>The synchronisation context of the client on its sync server.</summary>
        public Guid ContextId { get; set; }

        public DateTime? LastSyncDate { get; set; }

        public Guid SyncServerId { get; set; }

        /// <summary>The full name of the contract of the client's sync manager service (an ISyncManagerServiceBase: its
        /// versions), and its assembly; none: the client's own sync manager.</summary>
        public string ClientSyncManagerContract { get; set; }

        public string ClientSyncManagerContractAssembly { get; set; }

        /// <summary>The full name of the contract of the server's sync manager service, and its assembly; none: the
        /// server's own sync manager.</summary>
        public string ServerSyncManagerContract { get; set; }

        public string ServerSyncManagerContractAssembly { get; set; }

        public int SyncDomainId { get; set; }

        public int ReferentialDomainId { get; set; }

        public List<SyncTask> Tasks { get; set; } = new List<SyncTask>();
    }

    /// <summary>Synchronisations.</summary>
    public class SynchronizationCollection : List<Synchronization>
    {
        public SynchronizationCollection()
        {
        }

        public SynchronizationCollection(IEnumerable<Synchronization> synchronizations)
            : base(synchronizations)
        {
        }
    }
}
