using System;
using System.Collections.Generic;
using Lanlavik.PV.Sync;

namespace Lanlavik.PV.Common.Sync
{
    /// <summary>
    /// A synchronisation set up for a customer: the sync server it runs against, the domain its standard data and its
    /// referential data are synchronised in, and its tasks (here in 023 with <see cref="SyncTask"/>, which it holds).
    /// </summary>
    public class Synchronization
    {
        public Guid SyncServerId { get; set; }

        public int SyncDomainId { get; set; }

        public int ReferentialDomainId { get; set; }

        public List<SyncTask> Tasks { get; set; } = new List<SyncTask>();
    }
}
