/*
 * Rejects an other supplies query whose ActivityId or UserId is empty.
 */
using FluentValidation;
using Lanlavik.PV.Shared.ErrorHandler;

namespace Lanlavik.PV.ParcelActivity.Activities.GetActivityOtherSupplies;

internal sealed class GetActivityOtherSuppliesQueryValidator : AbstractValidator<GetActivityOtherSuppliesQuery>
{
    public GetActivityOtherSuppliesQueryValidator()
    {
        ClassLevelCascadeMode = CascadeMode.Continue;
        
        RuleFor(x => x.ActivityId)
            .NotEmpty()
            .WithResultError(ActivityErrors.EmptyId());

        // UserId failures use the property name as their error code, while an empty ActivityId
        // reports the shared ActivityErrors empty id error.
        RuleFor(x => x.UserId)
            .NotEmpty()
            .WithErrorCode(nameof(GetActivityOtherSuppliesQuery.UserId));
    }
}
