/*
 * Rejects ownership queries whose partner id is null or empty, or whose domain id is missing or
 * negative; for example, a domain id of -1 fails.
 */
using FluentValidation;

namespace Lanlavik.PV.Consent;

/// <summary>
/// Validator for the <see cref="InputGetPartnerDomainOwnershipWebDTO"/> class.
/// </summary>
public class InputGetPartnerDomainOwnershipWebDTOValidator : AbstractValidator<InputGetPartnerDomainOwnershipWebDTO>
{
    public InputGetPartnerDomainOwnershipWebDTOValidator()
    {
        RuleFor(item => item.PartnerId).NotEmpty();
        RuleFor(item => item.OwnershipDomainId).NotNull().InclusiveBetween(0, Int32.MaxValue);
    }
}
