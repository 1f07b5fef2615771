using System;

namespace Lanlavik.PV.Common.Right.InstanceRight
{
    /// <summary>The value of an instance right held by a role.</summary>
    public class RoleInstanceRight
    {
        public Guid InstanceRightId { get; set; }

        public Guid RoleId { get; set; }

        public string RoleName { get; set; }

        public short InstanceRightValue { get; set; }

        public bool IsUserRoleSystem { get; set; }

        public UserRoleKinds UserRoleKindCode { get; set; }
    }
}
