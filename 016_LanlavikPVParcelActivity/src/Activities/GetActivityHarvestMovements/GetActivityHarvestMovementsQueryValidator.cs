/*
 * Checks a harvest movements query, requiring a non-empty ActivityId and UserId.
 */
using FluentValidation;
using Lanlavik.PV.Shared.ErrorHandler;

namespace Lanlavik.PV.ParcelActivity.Activities.GetActivityHarvestMovements;

internal sealed class GetActivityHarvestMovementsQueryValidator : AbstractValidator<GetActivityHarvestMovementsQuery>
{
    public GetActivityHarvestMovementsQueryValidator()
    {
        // Both rules run even after one fails, so every empty id is reported in the same result.
        ClassLevelCascadeMode = CascadeMode.Continue;
        
        RuleFor(x => x.ActivityId)
            .NotEmpty()
            .WithResultError(ActivityErrors.EmptyId());

        RuleFor(x => x.UserId)
            .NotEmpty()
            .WithErrorCode(nameof(GetActivityHarvestMovementsQuery.UserId));
    }
}
