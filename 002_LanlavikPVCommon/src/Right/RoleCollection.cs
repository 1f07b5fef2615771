/*
 * Gives roles a named list type that keeps every List behaviour, including order and duplicates.
 */
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Right
{
    /// <summary>A list of roles.</summary>
    public class RoleCollection : List<Role>
    {
        public RoleCollection()
        {
        }

        /// <summary>
        /// The given roles are copied in at construction, and a null sequence throws.
        /// </summary>
        public RoleCollection(IEnumerable<Role> roles)
            : base(roles)
        {
        }
    }
}
