using FluentValidation;
using Lanlavik.PV.ExternalServices.Common;
using Lanlavik.PV.Shared.ErrorHandler;

namespace Lanlavik.PV.ExternalServices.Motivation.GetMotivations;

/// <summary>
/// Validator for the GetMotivationsQuery.
/// </summary>
public class GetMotivationsQueryValidator : AbstractValidator<GetMotivationsQuery>
{
    /// <summary>
    /// Initializes a new instance of the <see cref="GetMotivationsQueryValidator"/> class.
    /// </summary>
    /// <param name="contractCodeValidator">The contract code validator.</param>
    public GetMotivationsQueryValidator(IValidator<IHaveContractCode> contractCodeValidator)
    {
        // All rules run even after a failure, so every error is collected.
        ClassLevelCascadeMode = CascadeMode.Continue;
        // Contract code rules come from the shared validator and guard the Guid parse in the
        // strategy.
        Include(contractCodeValidator);
        // Only positive domain ids pass; there is no per-item id to check here.
        RuleFor(x => x.DomainId)
            .GreaterThan(0)
            .WithResultError(Error.Validation("DomainId", "Required"));
    }
}
