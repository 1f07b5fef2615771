/*
 * FluentValidation validator that checks both dates of a ConsentPutWebDto with the shared
 * IsUTCFormat rule.
 */
using FluentValidation;
using Lanlavik.PV.Shared;

namespace Lanlavik.PV.Consent;

public class InputConsentPutWebDto : AbstractValidator<ConsentPutWebDto>
{
    public InputConsentPutWebDto()
    {
        RuleFor(item => item.StartingDate).IsUTCFormat();
        RuleFor(item => item.ExpiryDate).IsUTCFormat();
    }
}
