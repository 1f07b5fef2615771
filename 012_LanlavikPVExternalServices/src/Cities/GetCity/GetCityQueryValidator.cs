/*
 * Validates a single-city query: contract-code rules plus a positive DomainId and a non-empty
 * CityId.
 */
using FluentValidation;
using Lanlavik.PV.ExternalServices.Common;
using Lanlavik.PV.Shared.ErrorHandler;

namespace Lanlavik.PV.ExternalServices.Cities.GetCity;

public class GetCityQueryValidator: AbstractValidator<GetCityQuery>
{
    public GetCityQueryValidator(IValidator<IHaveContractCode> contractCodeValidator)
    {
        // Continue lets every rule run, so all field errors are collected together.
        ClassLevelCascadeMode =  CascadeMode.Continue;
        
        Include(contractCodeValidator);

        RuleFor(x => x.DomainId)
            .GreaterThan(0)
            .WithResultError(Error.Validation("DomainId", "Required"));

        // NotEmpty rejects null and the type's default or empty value.
        RuleFor(x => x.CityId)
            .NotEmpty()
            .WithResultError(Error.Validation("CityId", "Must not be empty"));
    }
}
