/*
 * Checks a single-consent query. Both string ids must be non-empty and, only once that passes, at
 * most 40 characters long, and the contract id must not be the empty Guid.
 */
namespace Lanlavik.PV.Consent
{
    using FluentValidation;

    public class InputQueryConsentWebDTOValidator : AbstractValidator<InputQueryConsentWebDTO>
    {
        public InputQueryConsentWebDTOValidator()
        {
            RuleFor(item => item.ConceptId)
                .NotEmpty().DependentRules(() => { RuleFor(item => item.ConceptId).MaximumLength(40); });
            RuleFor(item => item.ConceptInstanceId)
                .NotEmpty().DependentRules(() => { RuleFor(item => item.ConceptInstanceId).MaximumLength(40); });
            RuleFor(item => item.ContractId).NotEmpty();
        }
    }
}
