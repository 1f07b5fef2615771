/*
 * Validates a single external third query. It applies the shared contract code rules, requires a
 * non-empty ExternalThirdId and requires a DomainId above zero.
 */
using FluentValidation;
using Lanlavik.PV.ExternalServices.Common;
using Lanlavik.PV.Shared.ErrorHandler;

namespace Lanlavik.PV.ExternalServices.ExternalThirds.GetExternalThird;

internal sealed class GetExternalThirdQueryValidator : AbstractValidator<GetExternalThirdQuery>
{
    public GetExternalThirdQueryValidator(IValidator<IHaveContractCode> contractCodeValidator)
    {
        // Continue keeps evaluating after a failure, so an empty ExternalThirdId and a DomainId of
        // 0 are reported together.
        ClassLevelCascadeMode = CascadeMode.Continue;
        Include(contractCodeValidator);

        RuleFor(x => x.ExternalThirdId)
            .NotEmpty()
            .WithResultError(GetExternalThirdErrors.InvalidExternalThirdId());

        RuleFor(x => x.DomainId)
            .GreaterThan(0)
            .WithResultError(GetExternalThirdErrors.InvalidDomainId());
    }
}
