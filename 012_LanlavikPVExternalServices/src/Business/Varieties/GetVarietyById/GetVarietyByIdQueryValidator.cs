/*
 * Checks a single-variety query before the handler builds its strategy, by combining the shared
 * contract-code rules with rules for DomainId and VarietyId.
 */
using Lanlavik.PV.ExternalServices.Common;
using Lanlavik.PV.Shared.ErrorHandler;

using FluentValidation;

namespace Lanlavik.PV.ExternalServices.Business.Varieties.GetVarietyById;

/// <summary>
/// Validator for GetVarietyByIdQuery.
/// </summary>
internal class GetVarietyByIdQueryValidator : AbstractValidator<GetVarietyByIdQuery>
{
    public GetVarietyByIdQueryValidator(IValidator<IHaveContractCode> contractCodeValidator)
    {
        ClassLevelCascadeMode = CascadeMode.Continue;
        Include(contractCodeValidator);
        RuleFor(x => x.DomainId).GreaterThan(0).WithResultError(Error.Validation("DomainId", "Required"));

        // NotEmpty rejects null, empty or default values, so the handler never reaches the adapter
        // without an identifier.
        RuleFor(x => x.VarietyId)
            .NotEmpty()
            .WithResultError(Error.Validation("VarietyId", "Must not be empty"));
    }
}
