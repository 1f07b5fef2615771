/*
 * Validates the decision-tool data query: the shared contract-code rules are included, and
 * DomainId must be above zero.
 */
using FluentValidation;
using Lanlavik.PV.ExternalServices.Common;
using Lanlavik.PV.Shared.ErrorHandler;

namespace Lanlavik.PV.ExternalServices.Fertilizing.GetFertiPlotsDecisionToolData;

public sealed class GetFertiPlotsDecisionToolDataQueryValidator : AbstractValidator<GetFertiPlotsDecisionToolDataQuery>
{
    public GetFertiPlotsDecisionToolDataQueryValidator(IValidator<IHaveContractCode> contractCodeValidator)
    {
        // Continue lets every rule run after a failure, so the caller gets all errors at once.
        ClassLevelCascadeMode = CascadeMode.Continue;
        Include(contractCodeValidator);

        RuleFor(x => x.DomainId)
            .GreaterThan(0)
            .WithResultError(Error.Validation("DomainId", "Required"));
    }
}
