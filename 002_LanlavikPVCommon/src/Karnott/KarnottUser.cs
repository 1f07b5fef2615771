using System;

namespace Lanlavik.PV.Common.Karnott
{
    /// <summary>The Karnott account of a farm group (PV.KarnottUsers): its login and the token the exchanges use.</summary>
    public class KarnottUser
    {
        public Guid Id { get; set; }

        public Guid FarmGroupId { get; set; }

        public string Login { get; set; }

        public string Token { get; set; }
    }
}
