/*
 * Checks a crop-list query against the shared contract-code rules and a DomainId above zero,
 * reporting every failing rule rather than stopping at the first.
 */
using FluentValidation;
using Lanlavik.PV.ExternalServices.Common;
using Lanlavik.PV.Shared.ErrorHandler;

namespace Lanlavik.PV.ExternalServices.Crops.GetCrops;

public class GetCropsQueryValidator : AbstractValidator<GetCropsQuery>
{
    public GetCropsQueryValidator(IValidator<IHaveContractCode> contractCodeValidator)
    {
        ClassLevelCascadeMode = CascadeMode.Continue;

        Include(contractCodeValidator);

        RuleFor(x => x.DomainId)
            .GreaterThan(0).WithResultError(Error.Validation("DomainId", "Required"));
    }
}
