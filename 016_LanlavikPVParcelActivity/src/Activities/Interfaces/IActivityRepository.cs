/*
 * Declares async reads of activities: a paged list of ActionDTO by criteria, one activity at a
 * chosen loading level, its farm group id, an existence check, its harvest movements and the ids
 * deleted in a domain.
 */
using Lanlavik.PV.ParcelActivity.Activities.BusinessEntities;
using Lanlavik.PV.ParcelActivity.Activities.DTOEntities;
using Lanlavik.PV.ParcelActivity.Activities.Enums;
using Lanlavik.PV.ParcelActivity.Activities.GetActivitiesFilters;
using Lanlavik.PV.Shared.Pagination;

namespace Lanlavik.PV.ParcelActivity.Activities.Interfaces;

/// <summary>
/// Reads of activities over the EF model.
/// </summary>
public interface IActivityRepository
{
    Task<IPaginationOffset<ActionDTO>> GetActivitiesAsync(GetActivitiesCriteria criteria, CancellationToken cancellationToken = default);

    /// <summary>
    /// Loads at the Low level unless another level is given, and the nullable result lets the
    /// caller see that no activity came back.
    /// </summary>
    Task<ActionDTO?> GetActivityAsync(Guid activityId, ActivityLoadingLevel loadingLevel = ActivityLoadingLevel.Low, CancellationToken cancellationToken = default);

    Task<Guid?> GetActivityFarmGroupIdAsync(Guid activityId, CancellationToken cancellationToken = default);

    Task<bool> ActivityExistAsync(Guid activityId, CancellationToken cancellationToken = default);

    Task<IEnumerable<HarvestMovement>> GetActivityHarvestMovementsAsync(Guid activityId, CancellationToken cancellationToken);

    /// <summary>
    /// Returns a set, so each deleted id appears once; fromDateTime defaults to null.
    /// </summary>
    Task<IReadOnlySet<Guid>> GetDeletedActivityIdsAsync(int domainId, DateTime? fromDateTime = null, CancellationToken cancellationToken = default);
}
