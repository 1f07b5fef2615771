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

        /// <summary>Resource id of the text of the synchronisation message.</summary>
        public string MessageId { get; set; }

        /// <summary>The former value the message tells of (a renamed farm group, a changed name...).</summary>
        public string OldValue { get; set; }

        /// <summary>The users of the thirds synchronised.</summary>
        public List<Guid> ThirdUserIds { get; set; }

        public Lanlavik.PV.Common.Action.Support.SupportKinds OperationSupportKinds { get; set; }

        public Lanlavik.PV.Common.Equipment.EquipmentInfoLevels EquipmentInfoLevels { get; set; }

        /// <summary>The blocks of the actions a synchronisation loads, writes and sends.</summary>
        public Lanlavik.PV.Common.Action.ActionInfoLevels ActionInfoLevels { get; set; }

        public Lanlavik.PV.Common.Third.CompanyLabor.CompanyLaborInfoLevels CompanyLaborInfoLevels { get; set; }

        /// <summary>The action times are left out of the synchronisation.</summary>
        public bool IsActionTimeExcluded { get; set; }
    }
}
