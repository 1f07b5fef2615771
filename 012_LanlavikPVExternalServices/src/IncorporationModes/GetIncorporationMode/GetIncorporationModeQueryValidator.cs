/*
 * Validates a single incorporation-mode query against the shared contract-code rules, a DomainId
 * above zero and a non-empty UserId. Each failure maps to a Validation error named after its
 * field.
 */
using Lanlavik.PV.Shared.ErrorHandler;
using FluentValidation;
using Lanlavik.PV.ExternalServices.Common;

namespace Lanlavik.PV.ExternalServices.IncorporationModes.GetIncorporationMode;

public class GetIncorporationModeQueryValidator : AbstractValidator<GetIncorporationModeQuery>
{
    public GetIncorporationModeQueryValidator(IValidator<IHaveContractCode> contractCodeValidator)
    {
        // Continue lets every rule run after a failure, so one response lists all failing fields.
        ClassLevelCascadeMode = CascadeMode.Continue;

        Include(contractCodeValidator);

        RuleFor(x => x.DomainId)
            .GreaterThan(0)
            .WithResultError(Error.Validation(nameof(GetIncorporationModeQuery.DomainId), "Required"));
        
        RuleFor(x => x.UserId)
            .NotEmpty()
            .WithResultError(Error.Validation(nameof(GetIncorporationModeQuery.UserId), "Required"));
    }
}
