/*
 * Declares async permission checks on activities, each answered with a Result that the caller
 * inspects for errors.
 */
using Lanlavik.PV.ParcelActivity.Activities.BusinessEntities;
using Lanlavik.PV.Shared.ErrorHandler;

namespace Lanlavik.PV.ParcelActivity.Activities.Interfaces;

/// <summary>
/// Checks the current user's rights on activities.
/// </summary>
public interface IActivityPermissionChecker
{
    /// <summary>
    /// Only the select check takes no activity and accepts a cancellation token.
    /// </summary>
    Task<Result> HasPermissionToSelectAsync(CancellationToken cancellationToken = default);

    Task<Result> HasPermissionToAddAsync(Activity activity);

    Task<Result> HasPermissionToUpdateAsync(Activity activity);

    Task<Result> HasPermissionToDeleteAsync(Activity activity);
}
