using System;
using Lanlavik.PV.Common.Right;

namespace Lanlavik.PV.Common.Initialization
{
    /// <summary>
    /// What a new domain's roles are initialised from: the given roles, or the system administrator role given to a third.
    /// </summary>
    public class RoleInitializationInfo
    {
        public RoleCollection Roles { get; set; }

        /// <summary>The third given the administrator role when no roles are given.</summary>
        public Guid ThirdId { get; set; }
    }
}
