using System;

namespace Lanlavik.PV.Common.Action.Tracker
{
    /// <summary>A notice to a user that actions of a harvest year changed: the oldest date (UTC) from which the actions
    /// changed (a row of PV.ActionTrackerNotification).</summary>
    public class ActionTrackerNotification
    {
        public Guid UserId { get; set; }

        public Guid HarvestYearId { get; set; }

        public DateTime OldestActionDateUtc { get; set; }
    }
}
