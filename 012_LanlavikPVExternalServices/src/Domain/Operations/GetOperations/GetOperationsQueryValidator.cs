/*
 * Validates a list query with the shared contract-code rules and a positive DomainId. Unlike the
 * single-operation validator, it has no OperationId rule.
 */
using FluentValidation;
using Lanlavik.PV.ExternalServices.Common;
using Lanlavik.PV.Shared.ErrorHandler;

namespace Lanlavik.PV.ExternalServices.Domain.Operations.GetOperations;

public class GetOperationsQueryValidator : AbstractValidator<GetOperationsQuery>
{
    public GetOperationsQueryValidator(IValidator<IHaveContractCode> contractCodeValidator)
    {
        // Continue runs every rule, so errors from all failed rules are returned together.
        ClassLevelCascadeMode = CascadeMode.Continue;

        Include(contractCodeValidator);

        RuleFor(x => x.DomainId)
            .GreaterThan(0)
            .WithResultError(Error.Validation("DomainId", "Required"));
    }
}
