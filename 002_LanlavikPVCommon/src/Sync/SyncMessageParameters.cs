using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Sync
{
    /// <summary>
    /// The kinds of changes a synchronization message asks for.
    /// </summary>
    public class SyncMessageParameters : Lanlavik.PV.Common.BusinessFilter.SyncFilter
    {
        public bool LoadAddedEntities { get; set; } = true;

        public bool LoadUpdatedEntities { get; set; } = true;

        public bool LoadDeletedEntities { get; set; } = true;

        /// <summary>Error kind of the warning a business synchronisation message is added as.</summary>
        public int ErrorKind { get; set; }

        /// <summary>Key of the resource of the message text.</summary>
        public string MessageId { get; set; }

        /// <summary>The value the entity had before the change the message tells of.</summary>
        public string OldValue { get; set; }

        /// <summary>The users of the thirds synchronised.</summary>
        public List<Guid> ThirdUserIds { get; set; }
    }
}
