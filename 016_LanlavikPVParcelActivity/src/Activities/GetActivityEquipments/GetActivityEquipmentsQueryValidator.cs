/*
 * Validates an equipment query: ActivityId and UserId must both be non-empty.
 */
using FluentValidation;
using Lanlavik.PV.Shared.ErrorHandler;

namespace Lanlavik.PV.ParcelActivity.Activities.GetActivityEquipments;

internal sealed class GetActivityEquipmentsQueryValidator : AbstractValidator<GetActivityEquipmentsQuery>
{
    public GetActivityEquipmentsQueryValidator()
    {
        // Stop halts validation at the first failing rule, so an empty ActivityId reports only its
        // own error and UserId goes unchecked.
        ClassLevelCascadeMode = CascadeMode.Stop;

        RuleFor(x => x.ActivityId)
            .NotEmpty()
            .WithResultError(ActivityErrors.EmptyId());

        RuleFor(x => x.UserId)
            .NotEmpty()
            .WithErrorCode("UserId");
    }
}
