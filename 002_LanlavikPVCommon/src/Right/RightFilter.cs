using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Right
{
    /// <summary>Filter of a load of the rights of a user (its loading level: LoadingLevels.WithIds for the rights of Ids only).</summary>
    public class RightFilter : Lanlavik.PV.Common.BusinessFilter.FilterBase
    {
        public UserRoleKinds RoleKind { get; set; }

        public bool AllUserRole { get; set; }

        public bool AllRoleRights { get; set; }

        public List<Guid> RoleIds { get; set; }

        /// <summary>Ids of the rights (or instance rights) asked for.</summary>
        public new HashSet<Guid> Ids { get; set; }

        public OrganismMobilityMode OrganismMobilityMode { get; set; }

        /// <summary>Environment the client runs in ("PROD" in production), handed on to the service context.</summary>
        public string RuntimeEnvironment { get; set; }

        public bool OnlyTechnicalRightsOfPersonalLicenceActivities { get; set; }

        public bool Initialization { get; set; }

        /// <summary>The licence gives read-only access: no role holds more than ReadOnlyAccess.</summary>
        public bool IsLicenceReadOnly { get; set; }

        /// <summary>The licence gives a limited read-only access.</summary>
        public bool IsLimitedReadOnly { get; set; }
    }
}
