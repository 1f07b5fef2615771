/*
 * Validates a single-farm query with the included contract-code rules, a DomainId above zero
 * (reported as "Required" when it is 0 or negative) and a FarmId that NotEmpty accepts, meaning
 * not null, not the default value and not blank.
 */
using FluentValidation;
using Lanlavik.PV.ExternalServices.Common;
using Lanlavik.PV.Shared.ErrorHandler;

namespace Lanlavik.PV.ExternalServices.Farms.GetFarm;

public class GetFarmQueryValidator : AbstractValidator<GetFarmQuery>
{
    public GetFarmQueryValidator(IValidator<IHaveContractCode> contractCodeValidator)
    {
        ClassLevelCascadeMode = CascadeMode.Continue;

        Include(contractCodeValidator);

        RuleFor(x => x.DomainId)
            .GreaterThan(0)
            .WithResultError(Error.Validation(nameof(GetFarmQuery.DomainId), "Required"));

        RuleFor(x => x.FarmId)
            .NotEmpty()
            .WithResultError(Error.Validation(nameof(GetFarmQuery.FarmId), "Must not be empty"));
    }
}
