/*
 * Validates the other-supplies query with the shared contract-code rules and a DomainId above
 * zero, running every rule so all errors come back together. A DomainId of 0 yields a Validation
 * error labelled Required.
 */
using Lanlavik.PV.ExternalServices.Common;
using Lanlavik.PV.Shared.ErrorHandler;
using FluentValidation;

namespace Lanlavik.PV.ExternalServices.OtherSupplies.GetOtherSupplies;

public class GetOtherSuppliesQueryValidator : AbstractValidator<GetOtherSuppliesQuery>
{
    public GetOtherSuppliesQueryValidator(IValidator<IHaveContractCode> contractCodeValidator)
    {
        ClassLevelCascadeMode = CascadeMode.Continue;

        Include(contractCodeValidator);

        RuleFor(x => x.DomainId)
            .GreaterThan(0)
            .WithResultError(Error.Validation(nameof(GetOtherSuppliesQuery.DomainId), "Required"));
    }
}
