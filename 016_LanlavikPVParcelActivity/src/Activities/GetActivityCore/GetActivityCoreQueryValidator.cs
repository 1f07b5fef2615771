/*
 * Rejects a core query whose ActivityId or UserId is empty. The class-level Stop cascade halts
 * after the first failing rule, so at most one error comes back.
 */
using FluentValidation;

using Lanlavik.PV.Shared.ErrorHandler;

namespace Lanlavik.PV.ParcelActivity.Activities.GetActivityCore;

internal sealed class GetActivityCoreQueryValidator : AbstractValidator<GetActivityCoreQuery>
{
    public GetActivityCoreQueryValidator()
    {
        ClassLevelCascadeMode = CascadeMode.Stop;

        RuleFor(x => x.ActivityId)
        .NotEmpty().WithResultError(ActivityErrors.EmptyId());

        RuleFor(x => x.UserId)
        .NotEmpty().WithErrorCode(nameof(GetActivityCoreQuery.UserId));
    }
}
