/*
 * Validates a single-specification query by combining the shared contract-code rules with checks
 * on the domain and the specification id, and reports every failure as a result error.
 */
using FluentValidation;

using Lanlavik.PV.ExternalServices.Common;
using Lanlavik.PV.Shared.ErrorHandler;

namespace Lanlavik.PV.ExternalServices.Specification.GetSpecification;

public class GetSpecificationQueryValidator : AbstractValidator<GetSpecificationQuery>
{
    public GetSpecificationQueryValidator(IValidator<IHaveContractCode> contractCodeValidator)
    {
        // Continue runs every rule even after one fails, so the caller gets all errors together.
        ClassLevelCascadeMode = CascadeMode.Continue;

        Include(contractCodeValidator);

        // Zero or any negative DomainId fails.
        RuleFor(x => x.DomainId)
        .GreaterThan(0)
        .WithResultError(Error.Validation("DomainId", "Required"));

        RuleFor(x => x.SpecificationId)
        .NotEmpty()
        .WithResultError(Error.Validation("SpecificationId", "Must not be empty"));
    }
}
