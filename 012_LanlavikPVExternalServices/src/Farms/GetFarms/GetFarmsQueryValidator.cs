/*
 * Validates a farm-list query with the shared contract-code rules and a DomainId that must exceed
 * zero. Continue runs all the rules, so every error is reported together.
 */
using FluentValidation;
using Lanlavik.PV.ExternalServices.Common;
using Lanlavik.PV.Shared.ErrorHandler;

namespace Lanlavik.PV.ExternalServices.Farms.GetFarms;

public class GetFarmsQueryValidator : AbstractValidator<GetFarmsQuery>
{
    public GetFarmsQueryValidator(IValidator<IHaveContractCode> contractCodeValidator)
    {
        ClassLevelCascadeMode = CascadeMode.Continue;
        
        Include(contractCodeValidator);
        
        RuleFor(x => x.DomainId)
            .GreaterThan(0)
            .WithResultError(Error.Validation(nameof(GetFarmsQuery.DomainId), "Required"));
    }
}
