using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Right
{
    /// <summary>Filter of a load of the rights of a user.</summary>
    public class RightFilter
    {
        public UserRoleKinds RoleKind { get; set; }

        public bool AllUserRole { get; set; }

        public bool AllRoleRights { get; set; }

        public List<Guid> RoleIds { get; set; }

        public List<Guid> Ids { get; set; }

        public OrganismMobilityMode OrganismMobilityMode { get; set; }

        /// <summary>Environment the client runs in ("PROD" in production), handed on to the service context.</summary>
        public string RuntimeEnvironment { get; set; }

        public bool OnlyTechnicalRightsOfPersonalLicenceActivities { get; set; }

        public bool Initialization { get; set; }

        /// <summary>The licence gives read-only access: no role holds more than ReadOnlyAccess.</summary>
        public bool IsLicenceReadOnly { get; set; }

        /// <summary>The licence gives a limited read-only access.</summary>
        public bool IsLimitedReadOnly { get; set; }

        /// <summary>What the load takes into account (WithIds: only the rights of RightFilter.Ids).</summary>
        public LoadingLevels LoadingLevel { get; set; }
    }
}
