using System;
using System.Collections.Generic;
using Lanlavik.PV.Common.Database;

namespace Lanlavik.PV.Common.Sync
{
    /// <summary>The state of a synchronisation in progress: the concept synchronised and the version ranges to read.</summary>
    public class SyncContext
    {
        public SyncContext()
        {
        }

        /// <summary>A context for the parameters of a sync message (null: none given yet).</summary>
        public SyncContext(SyncMessageParameters parameters)
        {
            Parameters = parameters;
        }

        public SyncConcept SyncConcept { get; set; }

        public HashSet<SyncVersion> LastVersions { get; set; }

        public Guid ContextId { get; set; }

        /// <summary>Suffix of the names of this context's temporary change tables.</summary>
        public Guid TempId { get; set; }

        public SyncAction SyncAction { get; set; }

        public int SyncDomainId { get; set; }

        public LoadingMode LoadingMode { get; set; }

        public SyncMessageParameters Parameters { get; set; }

        /// <summary>Id of the last added entity sent; empty when paging is over.</summary>
        public string LastAddedEntityId { get; set; }

        /// <summary>Id of the last updated entity sent; empty when paging is over.</summary>
        public string LastUpdatedEntityId { get; set; }

        /// <summary>Id of the last deleted entity sent; empty when paging is over.</summary>
        public string LastDeletedEntityId { get; set; }

        public IList<TableDescription> TableDescriptions { get; set; }

        public bool OptimizeThreshold { get; set; }

        /// <summary>Rows per block asked by the synchronising client; 0 keeps the stored thresholds.</summary>
        public int DynamicThreshold { get; set; }

        public int PackageId { get; set; }

        /// <summary>The database's change tracking version when the synchronisation started.</summary>
        public int CurrentVersion { get; set; }

        /// <summary>True while the conflicted data of the synchronisation are written back.</summary>
        public bool IsUpdatingConflictedData { get; set; }

        /// <summary>The kind of data the synchronisation carries.</summary>
        public DataKinds DataKind { get; set; }

        /// <summary>Code of the synchronisation running; empty outside a synchronisation.</summary>
        public string SynchronizationCode { get; set; }

        /// <summary>True when farm groups were merged since the last synchronisation.</summary>
        public bool FarmGroupMerged { get; set; }
    }
}
