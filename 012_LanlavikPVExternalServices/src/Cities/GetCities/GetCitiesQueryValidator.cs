/*
 * Validates a cities list query by running the included contract-code rules and requiring a
 * positive DomainId.
 */
using FluentValidation;
using Lanlavik.PV.ExternalServices.Common;
using Lanlavik.PV.Shared.ErrorHandler;

namespace Lanlavik.PV.ExternalServices.Cities.GetCities;

public class GetCitiesQueryValidator : AbstractValidator<GetCitiesQuery>
{
    public GetCitiesQueryValidator(IValidator<IHaveContractCode> contractCodeValidator)
    {
        // Continue makes every rule run, so all failing fields are reported together.
        ClassLevelCascadeMode = CascadeMode.Continue;

        Include(contractCodeValidator);

        // Zero or a negative DomainId fails with the "Required" error.
        RuleFor(x => x.DomainId)
            .GreaterThan(0)
            .WithResultError(Error.Validation("DomainId", "Required"));
    }
}
