/*
 * Validates paged consent lookups. The contract id must not be the empty Guid, the concept id must
 * be non-empty and at most 40 characters, and Page and Limit must each be at least 1.
 */
using FluentValidation;

namespace Lanlavik.PV.Consent
{
    public class InputGetconsentWebDTOValidator : AbstractValidator<InputGetConsentWebDTO>
    {
        public InputGetconsentWebDTOValidator()
        {
            RuleFor(item => item.ContractId).NotEmpty();
            // MaximumLength is checked only after NotEmpty has passed for the concept id.
            RuleFor(item => item.ConsentConceptId).NotEmpty()
                .DependentRules(() => { RuleFor(item => item.ConsentConceptId).MaximumLength(40); });
            RuleFor(item => item.Page).InclusiveBetween(1, int.MaxValue);
            RuleFor(item => item.Limit).InclusiveBetween(1, int.MaxValue);
        }
    }
}
