/*
 * Requires a non-empty ActivityId and UserId on a seeds-and-plants query.
 */
using FluentValidation;
using Lanlavik.PV.Shared.ErrorHandler;

namespace Lanlavik.PV.ParcelActivity.Activities.GetActivitySeedsPlants;

internal sealed class GetActivitySeedsPlantsQueryValidator : AbstractValidator<GetActivitySeedsPlantsQuery>
{
    public GetActivitySeedsPlantsQueryValidator()
    {
        // Stop ends validation at the first failing rule, so an empty ActivityId yields only the
        // EmptyId error.
        ClassLevelCascadeMode = CascadeMode.Stop;

        RuleFor(x => x.ActivityId)
            .NotEmpty()
            .WithResultError(ActivityErrors.EmptyId());

        RuleFor(x => x.UserId)
            .NotEmpty()
            .WithErrorCode("UserId");
    }
}
