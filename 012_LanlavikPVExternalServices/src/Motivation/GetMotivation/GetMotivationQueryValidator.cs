using FluentValidation;
using Lanlavik.PV.ExternalServices.Common;
using Lanlavik.PV.Shared.ErrorHandler;

namespace Lanlavik.PV.ExternalServices.Motivation.GetMotivation;

/// <summary>
/// Validator for the GetMotivationQuery.
/// </summary>
public class GetMotivationQueryValidator : AbstractValidator<GetMotivationQuery>
{
    /// <summary>
    /// Initializes a new instance of the <see cref="GetMotivationQueryValidator"/> class.
    /// </summary>
    /// <param name="contractCodeValidator">The contract code validator.</param>
    public GetMotivationQueryValidator(IValidator<IHaveContractCode> contractCodeValidator)
    {
        // Continue lets every rule run, so one response can report all failures at once.
        ClassLevelCascadeMode = CascadeMode.Continue;
        // The shared contract code rules are included so that ContractCode can later be parsed as
        // a Guid.
        Include(contractCodeValidator);
        // Zero and negative domain ids are both reported as missing.
        RuleFor(x => x.DomainId)
            .GreaterThan(0)
            .WithResultError(Error.Validation("DomainId", "Required"));
        RuleFor(x => x.MotivationId)
            .NotEmpty()
            .WithResultError(Error.Validation("MotivationId", "Must not be empty"));
    }
}
