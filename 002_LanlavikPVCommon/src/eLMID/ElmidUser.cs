using System;

namespace Lanlavik.PV.Common.eLMID
{
    /// <summary>The eLMID sign-in of a user (its third and user), with the version of the application that signs in; the
    /// password is stored encrypted.</summary>
    public class ElmidUser
    {
        public Guid ThirdId { get; set; }

        public string Login { get; set; }

        public string Password { get; set; }

        public Guid UserId { get; set; }

        public string ApplicationVersion { get; set; }
    }
}
