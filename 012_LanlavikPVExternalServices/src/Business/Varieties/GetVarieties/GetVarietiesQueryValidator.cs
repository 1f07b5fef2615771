/*
 * Checks a variety-list query before the handler builds its strategy, by combining the shared
 * contract-code rules with a rule that DomainId must be positive.
 */
using Lanlavik.PV.ExternalServices.Common;
using Lanlavik.PV.Shared.ErrorHandler;

using FluentValidation;

namespace Lanlavik.PV.ExternalServices.Business.Varieties.GetVarieties;

/// <summary>
/// Validator implementation for GetVarietiesQuery.
/// </summary>
internal class GetVarietiesQueryValidator : AbstractValidator<GetVarietiesQuery>
{
    public GetVarietiesQueryValidator(IValidator<IHaveContractCode> contractCodeValidator)
    {
        // Continue runs every rule, so all failures are reported together.
        ClassLevelCascadeMode = CascadeMode.Continue;
        Include(contractCodeValidator);
        RuleFor(x => x.DomainId).GreaterThan(0).WithResultError(Error.Validation("DomainId", "Required"));
    }
}
