/*
 * Runs the single-entry consent validator on each list element, so an empty list passes with no
 * errors.
 */
using FluentValidation;

namespace Lanlavik.PV.Consent;

public class PartnerContractConsentMultiPostWebdDtoListValidator : AbstractValidator<List<PartnerContractConsentMultiPostWebdDto>>
{
    public PartnerContractConsentMultiPostWebdDtoListValidator()
    {
        RuleForEach(list => list).SetValidator(new PartnerContractConsentMultiPostWebdDtoValidator());
    }
}
