/*
 * Decides whether the current user may read, add, update or delete an activity, and returns either
 * success or a Forbidden error. Reading needs only a right. Add, update and delete first need the
 * activity's farm group to be among the user's authorized farms, and then need a right of a given
 * kind. Both adapters are called again on every check, with nothing cached between calls.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Lanlavik.PV.ParcelActivity.Activities.BusinessEntities;
using Lanlavik.PV.ParcelActivity.Activities.Interfaces;
using System.Linq;
using Lanlavik.PV.Shared;
using Lanlavik.PV.Shared.ErrorHandler;

namespace Lanlavik.PV.ParcelActivity.Activities
{
    internal sealed class ActivityPermissionChecker : IActivityPermissionChecker
    {
        private readonly IRightAdapter _rightAdapter;
        private readonly IAuthorizedFarmAdapter _authorizedFarmAdapter;

        public ActivityPermissionChecker(IRightAdapter rightAdapter, IAuthorizedFarmAdapter authorizedFarmAdapter)
        {
            _rightAdapter = rightAdapter;
            _authorizedFarmAdapter = authorizedFarmAdapter;
        }

        public async Task<Result> HasPermissionToSelectAsync(CancellationToken cancellationToken = new())
        {
            if (!await DoesUserHaveRightsAsync(RightKind.Reading, cancellationToken))
            {
                return Error.Forbidden("ACTIVITY_GET_FORBIDDEN", "The account you are accessing does not have sufficient permissions to perform this operation.");
            }

            return Result.Success();
        }

        public async Task<Result> HasPermissionToAddAsync(Activity activity)
        {
            // The farm check runs first, so a user outside the activity's farm group gets that
            // Forbidden result and the right adapter is never called.
            var farmGroupAuthorizationResult = await IsActivityAuthorizedAsync(activity);

            if (!farmGroupAuthorizationResult.IsSuccess)
            {
                return farmGroupAuthorizationResult;
            }

            if (!await DoesUserHaveRightsAsync(RightKind.Creation))
            {
                return Error.Forbidden("ACTIVITY_CREATION_FORBIDDEN", "The account you are accessing does not have sufficient permissions to perform this operation.");
            }

            return Result.Success();
        }

        public async Task<Result> HasPermissionToUpdateAsync(Activity activity)
        {
            var authorizationResult = await IsActivityAuthorizedAsync(activity);

            if (!authorizationResult.IsSuccess)
            {
                return authorizationResult;
            }

            if (!await DoesUserHaveRightsAsync(RightKind.Modification))
            {
                return Error.Forbidden("ACTIVITY_PUT_FORBIDDEN", "This user is not permitted to update activities.");
            }

            return Result.Success();
        }

        public async Task<Result> HasPermissionToDeleteAsync(Activity activity)
        {
            var authorizationResult = await IsActivityAuthorizedAsync(activity);

            if (!authorizationResult.IsSuccess)
            {
                return authorizationResult;
            }

            if (!await DoesUserHaveRightsAsync(RightKind.Creation))
            {
                return Error.Forbidden("ACTIVITY_DELETE_FORBIDDEN", "This user is not permitted to delete activities.");
            }

            return Result.Success();
        }

        /// <summary>
        /// Loads the authorized farms and succeeds only if one of them has the activity's
        /// FarmGroupId, so an empty farm list always yields Forbidden.
        /// </summary>
        private async Task<Result> IsActivityAuthorizedAsync(Activity activity)
        {
            var authorizedFarms = (await _authorizedFarmAdapter.GetAuthorizedFarmsAsync()).ToList();

            if (!authorizedFarms.Exists(f => f.FarmGroupId.Equals(activity.FarmGroupId)))
            {
                return Error.Forbidden("ACTIVITY_FIELD_FORBIDDEN", "The account you are accessing does not have sufficient permissions to perform this operation.");
            }

            return Result.Success();
        }

        /// <summary>
        /// Asks the right adapter about the single right id "99" for the requested kind, and reads
        /// the answer back under that same key, so the id in the request and the key in the lookup
        /// must stay the same.
        /// </summary>
        private async Task<bool> DoesUserHaveRightsAsync(RightKind rightKind, CancellationToken cancellationToken = default)
        {
            var parameters = new List<HasRightParameter>()
            {
                new()
                {
                    RightId = "99",
                    RightKind = (int)rightKind,
                    IsRightKindOnly = false
                }
            };

            var rights = await _rightAdapter.GetRightsAsync(parameters, cancellationToken);
            // A missing entry in the returned rights reads as false, so the user is denied.
            return rights.GetValueOrDefault("99");
        }
    }
}
