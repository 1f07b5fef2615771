/*
 * Requires a non-empty ActivityId, reported with the shared empty-id activity error, and a
 * non-empty UserId, coded as UserId. The Stop cascade skips the UserId rule once the ActivityId
 * rule fails.
 */
using FluentValidation;

using Lanlavik.PV.Shared.ErrorHandler;

namespace Lanlavik.PV.ParcelActivity.Activities.GetActivityFertilizers;

internal sealed class GetActivityFertilizersQueryValidator : AbstractValidator<GetActivityFertilizersQuery>
{
    public GetActivityFertilizersQueryValidator()
    {
        ClassLevelCascadeMode = CascadeMode.Stop;

        RuleFor(x => x.ActivityId)
        .NotEmpty().WithResultError(ActivityErrors.EmptyId());

        RuleFor(x => x.UserId)
        .NotEmpty().WithErrorCode(nameof(GetActivityFertilizersQuery.UserId));
    }
}
