/*
 * Contract for a user's action tracker notifications, which it loads for an optional list of
 * harvest years or clears for one year.
 */
using Lanlavik.IC.Common.Linq;
using Lanlavik.Data;
using Lanlavik.PV.Common.Action.Tracker;
using Lanlavik.ServiceModel;

namespace Lanlavik.PV.Core.Action.Tracker
{
    /// <summary>Contract of the service TrackerService.</summary>
    public interface ITrackerService
    {
        BusinessResult<List<ActionTrackerNotification>> Load(Guid userId, List<Guid>? harvestYearIds);

        BusinessResult Clear(Guid userId, Guid harvestYearId);
    }
}
