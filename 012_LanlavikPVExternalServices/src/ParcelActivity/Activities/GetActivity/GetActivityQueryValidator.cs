/*
 * Validates a get-activity query: it applies the shared contract-code rules and requires a
 * non-empty ActivityId.
 */
using FluentValidation;
using Lanlavik.PV.ExternalServices.Common;
using Lanlavik.PV.Shared.ErrorHandler;

namespace Lanlavik.PV.ExternalServices.ParcelActivity.Activities.GetActivity;

internal sealed class GetActivityQueryValidator : AbstractValidator<GetActivityQuery>
{
    public GetActivityQueryValidator(IValidator<IHaveContractCode> contractCodeValidator)
    {
        // Continue lets every rule run, so a single result can report both contract-code and
        // ActivityId failures.
        ClassLevelCascadeMode = CascadeMode.Continue;
        Include(contractCodeValidator);

        RuleFor(a => a.ActivityId)
            .NotEmpty()
            .WithResultError(Error.Validation(nameof(GetActivityQuery.ActivityId), "Must not be empty"));
    }
}
