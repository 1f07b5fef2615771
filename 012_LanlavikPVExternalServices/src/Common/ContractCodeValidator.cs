/*
 * Checks that a contract code is present and parses as a GUID, reporting a single validation error
 * either way.
 */
using FluentValidation;
using Lanlavik.PV.Shared.ErrorHandler;

namespace Lanlavik.PV.ExternalServices.Common;

public class ContractCodeValidator : AbstractValidator<IHaveContractCode>
{
    public ContractCodeValidator()
    {
        const string errorMessage = "The contract does not exist for the partner in the domain of the authenticated user";

        RuleFor(x => x.ContractCode)
            .NotEmpty()
            .WithErrorCode("ContractCode")
            .DependentRules(() =>
                RuleFor(x => x.ContractCode)
                    .Must(BeValidGuid)
                    .WithResultError(Error.Validation("ContractCode", errorMessage))
            );
    }
    
    private static bool BeValidGuid(string contractCode)
    {
        return Guid.TryParse(contractCode, out _);
    }
}
