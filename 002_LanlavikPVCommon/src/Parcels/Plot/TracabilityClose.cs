using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Parcels.Plot
{
    /// <summary>The closing of a plot's traceability: whether it is closed, when (UTC), when it was synchronised and by whom.</summary>
    public class TracabilityClose
    {
        public bool IsClosed { get; set; }

        public DateTime? SyncDateUtc { get; set; }

        public DateTime? UTCDate { get; set; }

        public Guid? UserId { get; set; }

        /// <summary>True when the closing holds nothing: not closed, no date, no synchronisation date and no user.</summary>
        public bool IsEmpty()
        {
            return !IsClosed && UTCDate == null && SyncDateUtc == null && UserId == null;
        }

        /// <summary>A copy of the closing, for the plot cut or merged from this one.</summary>
        public TracabilityClose Clone()
        {
            return (TracabilityClose)MemberwiseClone();
        }
    }
}
