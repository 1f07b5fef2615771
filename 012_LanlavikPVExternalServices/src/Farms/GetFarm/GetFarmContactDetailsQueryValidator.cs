/*
 * Defines validation for a farm contact-details query: the shared contract-code rules, a positive
 * domain and a non-empty farm.
 */
using FluentValidation;
using Lanlavik.PV.ExternalServices.Common;
using Lanlavik.PV.Shared.ErrorHandler;

namespace Lanlavik.PV.ExternalServices.Farms.GetFarm;

public class GetFarmContactDetailsQueryValidator : AbstractValidator<GetFarmContactDetailsQuery>
{
    public GetFarmContactDetailsQueryValidator(IValidator<IHaveContractCode> contractCodeValidator)
    {
        // Continue lets every rule run even after an earlier one fails, so the caller gets all
        // errors at once.
        ClassLevelCascadeMode = CascadeMode.Continue;

        Include(contractCodeValidator);

        RuleFor(x => x.DomainId)
            .GreaterThan(0)
            .WithResultError(Error.Validation(nameof(GetFarmContactDetailsQuery.DomainId), "Required"));


        RuleFor(x => x.FarmId)
            .NotEmpty()
            .WithResultError(Error.Validation(nameof(GetFarmContactDetailsQuery.FarmId), "Must not be empty"));
    }
}
