using System;

namespace Lanlavik.PV.Common.Karnott
{
    /// <summary>The Karnott account of a farm group (PV.KarnottUsers): its login and the token the exchanges use.</summary>
    public class KarnottUser
    {
        public Guid Id { get; set; }

        public Guid FarmGroupId { get; set; }

        public string Login { get; set; }

        /// <summary>The password typed at sign-in, sent to the Karnott sign-in for the token; it is not stored.</summary>
        public string Password { get; set; }

        public string Token { get; set; }
    }
}
