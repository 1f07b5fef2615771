using System;

namespace Lanlavik.PV.Common.Right
{
    /// <summary>A user role, by id and name.</summary>
    public class Role
    {
        public Guid Id { get; set; }

        public string Name { get; set; }

        public UserRoleKinds UserRoleKindCode { get; set; }

        /// <summary>Name of the kind of the role, as shown.</summary>
        public string UserRoleKindName { get; set; }

        /// <summary>1 for a role of the system, which users hold without being given it.</summary>
        public short IsSystem { get; set; }

        public string Comment { get; set; }

        /// <summary>The thirds holding the role.</summary>
        public ThirdUserCollection ThirdUsers { get; set; }

        /// <summary>Key of the resource of the name of a system role.</summary>
        public string NameResourceId { get; set; }

        /// <summary>Key of the resource of the comment of a system role.</summary>
        public string CommentResourceId { get; set; }
    }
}
