/*
 * Checks a specification list query with the shared contract-code rules plus a positive DomainId,
 * and reports every failure as a result error.
 */
using FluentValidation;

using Lanlavik.PV.ExternalServices.Common;
using Lanlavik.PV.Shared.ErrorHandler;

namespace Lanlavik.PV.ExternalServices.Specification.GetSpecifications;

public class GetSpecificationsQueryValidator : AbstractValidator<GetSpecificationsQuery>
{
    public GetSpecificationsQueryValidator(IValidator<IHaveContractCode> contractCodeValidator)
    {
        // Continue keeps evaluating rules after a failure, so all errors are collected.
        ClassLevelCascadeMode = CascadeMode.Continue;

        Include(contractCodeValidator);

        RuleFor(x => x.DomainId)
            .GreaterThan(0)
            .WithResultError(Error.Validation("DomainId", "Required"));
    }
}
