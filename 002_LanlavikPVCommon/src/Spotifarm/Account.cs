using System;

namespace Lanlavik.PV.Common.Spotifarm
{
    /// <summary>The Spotifarm account of the current user (PV.SpotifarmAccount): login, password and the farm group it works for.</summary>
    public class Account
    {
        public Guid? FarmGroupId { get; set; }

        public string Login { get; set; }

        public string Password { get; set; }
    }
}
