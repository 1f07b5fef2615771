using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Parcels.Plot
{
    /// <summary>The last change of one of a plot's actions: its date (UTC), the user and where it came from.</summary>
    public class LastActionModification
    {
        public Lanlavik.PV.Common.Action.ActionOrigins Cause { get; set; }

        public DateTime? UTCDate { get; set; }

        public Guid? UserId { get; set; }
    }
}
