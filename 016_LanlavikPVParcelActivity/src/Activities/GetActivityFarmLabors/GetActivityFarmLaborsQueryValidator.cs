/*
 * Checks that a farm-labors query carries a non-empty ActivityId and UserId. With the Stop
 * cascade, an empty ActivityId ends validation before UserId is checked, leaving a single error.
 */
using FluentValidation;

using Lanlavik.PV.Shared.ErrorHandler;

namespace Lanlavik.PV.ParcelActivity.Activities.GetActivityFarmLabors;

internal sealed class GetActivityFarmLaborsQueryValidator : AbstractValidator<GetActivityFarmLaborsQuery> 
{
    public GetActivityFarmLaborsQueryValidator()
    {
        ClassLevelCascadeMode = CascadeMode.Stop;

        RuleFor(x => x.ActivityId)
        .NotEmpty().WithResultError(ActivityErrors.EmptyId());

        RuleFor(x => x.UserId)
        .NotEmpty().WithErrorCode(nameof(GetActivityFarmLaborsQuery.UserId));
    }
}
