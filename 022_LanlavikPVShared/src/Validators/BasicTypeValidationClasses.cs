/*
 * Extension method that checks a string is not blank. Null becomes empty, the value is trimmed,
 * and an inline NotEmpty rule reports failure using propertyName as both the display name and the
 * error code.
 */
namespace Lanlavik.PV.Shared.Validators
{
    using FluentValidation;
    using FluentValidation.Results;

    public static class BasicTypeValidationClasses
    {
        public static ValidationResult NotNullOrNotEmptyOrNotWhiteSpaceStringValidator(this string valueToTest, string propertyName)
        {
            if (valueToTest == null)
            {
                valueToTest = string.Empty;
            }

            // Trimming turns a whitespace-only value such as "   " into an empty string, so
            // NotEmpty rejects it.
            valueToTest = valueToTest.Trim();

            var validator = new InlineValidator<string>
            {
                v => v.RuleFor(x => x)
                    .NotEmpty()
                    .WithName(propertyName)
                    .WithErrorCode(propertyName)
            };

            return validator.Validate(valueToTest);
        }
    }
}
