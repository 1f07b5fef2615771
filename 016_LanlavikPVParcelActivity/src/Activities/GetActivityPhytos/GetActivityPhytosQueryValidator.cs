/*
 * Requires a non-empty ActivityId and UserId on a phyto query.
 */
using FluentValidation;
using Lanlavik.PV.Shared.ErrorHandler;

namespace Lanlavik.PV.ParcelActivity.Activities.GetActivityPhytos;

internal sealed class GetActivityPhytosQueryValidator : AbstractValidator<GetActivityPhytosQuery>
{
    public GetActivityPhytosQueryValidator()
    {
        // Stop halts at the first failing rule, so at most one error comes back.
        ClassLevelCascadeMode = CascadeMode.Stop;

        RuleFor(x => x.ActivityId)
            .NotEmpty()
            .WithResultError(ActivityErrors.EmptyId());

        RuleFor(x => x.UserId)
            .NotEmpty()
            .WithErrorCode("UserId");
    }
}
