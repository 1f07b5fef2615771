/*
 * Holds one third's identity and name details, with an optional user id.
 */
using System;

namespace Lanlavik.PV.Common.Right
{
    /// <summary>A third holding a role.</summary>
    public class ThirdUser
    {
        public Guid ThirdId { get; set; }

        /// <summary>
        /// This is nullable, so a third can exist without a user id.
        /// </summary>
        public Guid? UserId { get; set; }

        public string FirstName { get; set; }

        public string LastName { get; set; }

        public string Login { get; set; }
    }
}
