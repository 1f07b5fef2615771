/*
 * Validates a single-operation query with the shared contract-code rules plus checks on DomainId
 * and OperationId.
 */
using FluentValidation;
using Lanlavik.PV.ExternalServices.Common;
using Lanlavik.PV.Shared.ErrorHandler;

namespace Lanlavik.PV.ExternalServices.Domain.Operations.GetOperation;

public class GetOperationQueryValidator : AbstractValidator<GetOperationQuery>
{
    public GetOperationQueryValidator(IValidator<IHaveContractCode> contractCodeValidator)
    {
        // With Continue, every rule runs, so one response can report several failures at once.
        ClassLevelCascadeMode = CascadeMode.Continue;

        Include(contractCodeValidator);

        // A DomainId of 0 or less fails with "Required".
        RuleFor(x => x.DomainId)
            .GreaterThan(0)
            .WithResultError(Error.Validation("DomainId", "Required"));

        RuleFor(x => x.OperationId)
            .NotEmpty()
            .WithResultError(Error.Validation("OperationId", "Must not be empty"));
    }
}
