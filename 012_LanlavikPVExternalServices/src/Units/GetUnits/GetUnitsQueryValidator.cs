/*
 * Validates a unit-list query with the shared contract-code rules plus a positive DomainId; unlike
 * the single-unit validator it checks no unit id.
 */
using FluentValidation;
using Lanlavik.PV.ExternalServices.Common;
using Lanlavik.PV.Shared.ErrorHandler;

namespace Lanlavik.PV.ExternalServices.Units.GetUnits;

public class GetUnitsQueryValidator : AbstractValidator<GetUnitsQuery>
{
    public GetUnitsQueryValidator(IValidator<IHaveContractCode> contractCodeValidator)
    {
        ClassLevelCascadeMode = CascadeMode.Continue;
        Include(contractCodeValidator);
        RuleFor(x => x.DomainId)
            .GreaterThan(0)
            .WithResultError(Error.Validation(nameof(GetUnitsQuery.DomainId), "Required"));
    }
}
