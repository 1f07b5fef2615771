/*
 * Checks one consent entry: both ids must be non-empty and at most 40 characters, and both dates
 * must pass the shared IsUTCFormat rule.
 */
using FluentValidation;

using Lanlavik.PV.Shared;

namespace Lanlavik.PV.Consent;

public class PartnerContractConsentMultiPostWebdDtoValidator : AbstractValidator<PartnerContractConsentMultiPostWebdDto>
{
    public PartnerContractConsentMultiPostWebdDtoValidator()
    {
        // An id of 41 characters fails.
        RuleFor(item => item.ConceptId).NotEmpty().MaximumLength(40);
        RuleFor(item => item.ConceptInstanceId).NotEmpty().MaximumLength(40);
        RuleFor(item => item.StartingDate).IsUTCFormat();
        RuleFor(item => item.ExpiryDate).IsUTCFormat();

    }
}
