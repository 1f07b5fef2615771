using System.Collections.Generic;
using Lanlavik.PV.Common.Right;

namespace Lanlavik.PV.Common.Third
{
    /// <summary>A user of the PV application: a user of the directory, with the roles of the application it holds.</summary>
    public class PVUser : Lanlavik.Progiciel.Data.Domain.User
    {
        public List<UserRole> Roles { get; set; }

        /// <summary>The third linked to the user, if any.</summary>
        public System.Guid? ThirdId { get; set; }

        /// <summary>The kind of the user's roles.</summary>
        public UserRoleKinds UserRoleKind { get; set; }

        /// <summary>True for a user of the API (no person).</summary>
        public bool IsAPIUser { get; set; }
    }
}
