using System;

namespace Lanlavik.PV.Common.Right
{
    /// <summary>A role as a user holds it: whether it is given to the user (1) and whether it is a role of the system.</summary>
    public class UserRole
    {
        public Guid Id { get; set; }

        public short IsSystem { get; set; }

        public UserRoleKinds UserRoleKindCode { get; set; }

        public short IsAffected { get; set; }
    }
}
