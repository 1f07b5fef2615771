/*
 * FluentValidation rules for partner DTOs, limiting Name to 35 characters.
 */
using FluentValidation;

namespace Lanlavik.PV.Consent
{
    public class InputPartnerWebDto : AbstractValidator<PartnerWebDto>
    {
        public InputPartnerWebDto()
        {
            RuleFor(item => item.Name).MaximumLength(35);
        }
    }
}
