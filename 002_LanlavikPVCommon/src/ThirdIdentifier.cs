using System;

namespace Lanlavik.PV.Common
{
    /// <summary>Who a third is: its own id and the id of the user attached to it (003 keys the first admin user by these names).</summary>
    public class ThirdIdentifier
    {
        public Guid ThirdId { get; set; }

        public Guid UserId { get; set; }
    }
}
