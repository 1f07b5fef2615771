/*
 * Adds FluentValidation rule-builder extensions for sort strings, nullable dates, enums, negated
 * predicates and character-class checks on strings. Each extension wraps one predicate in Must and
 * attaches a fixed message that uses the property name. Sort and ValidateSortFormat both delegate
 * to CheckSort, so a validator rule and a direct boolean call accept exactly the same input. The
 * regex checks pass an explicit timeout so a slow match cannot run without limit.
 */
namespace Lanlavik.PV.Shared
{
    using System;
    using System.Text.RegularExpressions;
    using FluentValidation;

    /// <summary>
    /// Contains extensions for condition validation.
    /// </summary>
    public static class MyCustomValidators
    {
        /// <summary>
        /// Validates the given sort value using a regex.
        /// </summary>
        /// <typeparam name="T">Instance of the class to be validated.</typeparam>
        /// <param name="ruleBuilder">The <see cref="IRuleBuilder{T, TProperty}"/> instance.</param>
        /// <param name="allowEmptyStrings">Allow empty.</param>
        /// <param name="maxLength">Max length.</param>
        /// <param name="maxRegexComputingTimeStampInMs">Max regex computing timestamp in ms.</param>
        /// <returns>The <see cref="IRuleBuilder{T, TProperty}"/> instance.</returns>
        public static IRuleBuilderOptions<T, string> Sort<T>(this IRuleBuilder<T, string> ruleBuilder, bool allowEmptyStrings = true, int maxLength = 50, double maxRegexComputingTimeStampInMs = 50)
        {
            // Every way CheckSort can reject (blank, too long, no match, timeout) produces this
            // same message, so the user cannot tell which step failed.
            return ruleBuilder
                .Must(sortValue => CheckSort(sortValue, allowEmptyStrings, maxLength, maxRegexComputingTimeStampInMs))
                .WithMessage("The format of the field is invalid.");
        }

        /// <summary>
        /// Check if value sort format is corecte.
        /// </summary>
        /// <param name="sortValue">Sort value.</param>
        /// <param name="allowEmptyStrings">Allow empty.</param>
        /// <param name="maxLength">Max length.</param>
        /// <param name="maxRegexComputingTimeStampInMs">Max regex computing timestamp in ms.</param>
        /// <returns>A boolean.</returns>
        public static bool ValidateSortFormat(string sortValue, bool allowEmptyStrings = true, int maxLength = 50, double maxRegexComputingTimeStampInMs = 50)
        {
            return CheckSort(sortValue, allowEmptyStrings, maxLength, maxRegexComputingTimeStampInMs);
        }

        /// <summary>
        /// The checks run in a fixed order: blank input, then length, then the regex. Blank input
        /// is settled by allowEmptyStrings alone, and the length cap runs before the regex so the
        /// pattern never sees oversized input. For example, "name.desc, id" is 13 characters, which
        /// is within the default 50, and it matches.
        /// </summary>
        private static bool CheckSort(string sortValue, bool allowEmptyStrings = true, int maxLength = 50, double maxRegexComputingTimeStampInMs = 50)
        {
            if (allowEmptyStrings && string.IsNullOrWhiteSpace(sortValue))
            {
                return true;
            }

            if (!allowEmptyStrings && string.IsNullOrWhiteSpace(sortValue))
            {
                return false;
            }

            // Null and whitespace-only values have already returned, so the null-forgiving
            // operator holds here. With the default cap, a 51-character value fails before any
            // regex work.
            if (sortValue!.Length > maxLength)
            {
                return false;
            }

            // The pattern accepts one or more alphanumeric field names, each optionally followed
            // by ".ASC" or ".DESC" in any letter case. The names are separated by commas, and
            // spaces are allowed only around those commas. "Name.asc , Id" matches, while
            // "Name.up", "first_name" and " Name" (with a leading space) do not.
            var pattern = @"^([a-zA-Z0-9]+(?:\.(?i:ASC|DESC))?)( *, *([a-zA-Z0-9]+(?:\.(?i:ASC|DESC))?))*$";
            try
            {
                return Regex.IsMatch(
                        sortValue!,
                        pattern,
                        RegexOptions.None,
                        TimeSpan.FromMilliseconds(maxRegexComputingTimeStampInMs));
            }
            catch (RegexMatchTimeoutException)
            {
                // A regex that runs past the time limit counts as invalid input and does not let
                // the exception escape to the caller.
                return false;
            }
        }

        public static IRuleBuilderOptions<T, DateTime?> IsUTCFormat<T>(this IRuleBuilder<T, DateTime?> ruleBuilder)
        {
            // A missing value passes. A present value passes only when its Kind is Utc, so Local
            // and Unspecified values both fail.
            return ruleBuilder.Must(value => !value.HasValue || value.Value.Kind == DateTimeKind.Utc).WithMessage("{PropertyName} must be in UTC Format.");
        }

        public static IRuleBuilderOptions<T, TEnum> IsDefinedEnum<T, TEnum>(this IRuleBuilder<T, TEnum> ruleBuilder)
            where TEnum : struct, Enum
        {
            // The value must be a declared member and also must not equal zero, so a member
            // declared with value 0 is still rejected.
            return ruleBuilder
                .Must(value => Enum.IsDefined(typeof(TEnum), value) && Convert.ToInt64(value) != 0)
                .WithMessage("The value of {PropertyName} is not valid.");
        }

        public static IRuleBuilderOptions<T, TEnum?> IsNullOrDefinedEnum<T, TEnum>(this IRuleBuilder<T, TEnum?> ruleBuilder)
            where TEnum : struct, Enum
        {
            // Null passes. A present value gets the same rule as IsDefinedEnum: it must be
            // declared and must be non-zero.
            return ruleBuilder
                .Must(value => !value.HasValue || (Enum.IsDefined(typeof(TEnum), value) && Convert.ToInt64(value) != 0))
                .WithMessage("The value of {PropertyName} is not valid.");
        }

        public static IRuleBuilderOptions<T, TProperty> MustNot<T, TProperty>(this IRuleBuilder<T, TProperty> ruleBuilder, Func<TProperty, bool> predicate)
        {
            // A null predicate fails at the moment the rule is built, not later during validation.
            ArgumentNullException.ThrowIfNull(predicate);
            // No message is attached here, so the library's default predicate message applies
            // unless the caller chains WithMessage.
            return ruleBuilder.Must((T _, TProperty val) => !predicate(val));
        }

        public static IRuleBuilderOptions<T, string> IsAlphaNumeric<T>(this IRuleBuilder<T, string> ruleBuilder)
        {
            // Only ASCII letters and digits pass, and at least one character is required, so an
            // empty string fails. Unlike CheckSort, a RegexMatchTimeoutException is not caught
            // here.
            return ruleBuilder
                .Must(value => Regex.IsMatch(value, @"^[a-zA-Z0-9]+$", RegexOptions.None, TimeSpan.FromMilliseconds(10)))
                .WithMessage("The value {PropertyName} must be an alphanumeric.");
        }

        public static IRuleBuilderOptions<T, string> WithoutSpace<T>(this IRuleBuilder<T, string> ruleBuilder)
        {
            // \S* rejects any whitespace character, including tabs and newlines, while an empty
            // string passes.
            return ruleBuilder
                .Must(value => Regex.IsMatch(value, @"^\S*$", RegexOptions.None, TimeSpan.FromMilliseconds(10)))
                .WithMessage("The value {PropertyName} cannot contain spaces.");
        }
    }
}
