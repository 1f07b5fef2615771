/*
 * Validates a single-unit query: the shared contract-code rules are included, DomainId must be
 * positive and UnitId non-empty, each failure mapped to a result error.
 */
using FluentValidation;
using Lanlavik.PV.ExternalServices.Common;
using Lanlavik.PV.Shared.ErrorHandler;

namespace Lanlavik.PV.ExternalServices.Units.GetUnit;

public class GetUnitQueryValidator : AbstractValidator<GetUnitQuery>
{
    public GetUnitQueryValidator(IValidator<IHaveContractCode> contractCodeValidator)
    {
        // Continue lets every rule run, so one response can report contract-code, DomainId and
        // UnitId failures together.
        ClassLevelCascadeMode = CascadeMode.Continue;
        Include(contractCodeValidator);
        RuleFor(x => x.DomainId)
            .GreaterThan(0)
            .WithResultError(Error.Validation(nameof(GetUnitQuery.DomainId), "Required"));
            
        RuleFor(x => x.UnitId)
            .NotEmpty()
            .WithResultError(Error.Validation(nameof(GetUnitQuery.UnitId), "Must not be empty"));
    }
}
