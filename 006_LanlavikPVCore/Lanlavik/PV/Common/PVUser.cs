using System;

namespace Lanlavik.PV.Common
{
    /// <summary>A user of the PV application.</summary>
    public class PVUser
    {
        public Guid Id { get; set; }

        public string Email { get; set; }

        public string FirstName { get; set; }
    }
}
