/*
 * Validates a contractors query before it is handled, rejecting an empty ActivityId or an empty
 * UserId.
 */
using FluentValidation;
using Lanlavik.PV.Shared.ErrorHandler;

namespace Lanlavik.PV.ParcelActivity.Activities.GetActivityAgriculturalContractors;

internal sealed class GetActivityAgriculturalContractorsQueryValidator : AbstractValidator<GetActivityAgriculturalContractorsQuery>
{
    public GetActivityAgriculturalContractorsQueryValidator()
    {
        // Continue runs both rules even when the first fails, so a query with both ids empty
        // reports two errors.
        ClassLevelCascadeMode = CascadeMode.Continue;
        
        RuleFor(x => x.ActivityId)
            .NotEmpty()
            .WithResultError(ActivityErrors.EmptyId());
        
        RuleFor(x => x.UserId)
            .NotEmpty()
            .WithErrorCode(nameof(GetActivityAgriculturalContractorsQuery.UserId));
    }
}
