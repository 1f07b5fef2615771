/*
 * Exposes loading and clearing of a user's tracker notifications. Each call creates a new result,
 * hands it to a new TrackerDal, and returns it, so any DAL error appears in that result.
 */
using Lanlavik.IC.Common;
using Lanlavik.IC.Common.Linq;
using Lanlavik.Data;
using Lanlavik.PV.Common.Action.Tracker;
using Lanlavik.ServiceModel;

namespace Lanlavik.PV.Core.Action.Tracker
{
    public class TrackerService : ITrackerService, IServiceBase
    {
        public BusinessResult<List<ActionTrackerNotification>> Load(Guid userId, List<Guid>? harvestYearIds)
        {
            var result = new BusinessResult<List<ActionTrackerNotification>>();
            var dal = new TrackerDal { BusinessResult = result };
            // Value is assigned whatever the outcome, so callers should check the result for
            // errors.
            result.Value = dal.Load(userId, harvestYearIds);
            return result;
        }

        public BusinessResult Clear(Guid userId, Guid harvestYearId)
        {
            var result = new BusinessResult();
            var dal = new TrackerDal { BusinessResult = result };
            // Clearing removes just one harvest year, through the user-and-years delete.
            dal.Delete(userId, harvestYearId.Yield().ToList());
            return result;
        }
    }
}
