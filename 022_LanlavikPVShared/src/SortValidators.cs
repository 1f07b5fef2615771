namespace Lanlavik.PV.Shared
{
    using System.Linq;
    using FluentValidation;

    /// <summary>
    /// More forms of <see cref="MyCustomValidators.Sort{T}"/>, with the same sort format
    /// ("name", "name.asc, id.desc").
    /// </summary>
    public static class SortValidators
    {
        /// <summary>
        /// A required sort may not be empty; otherwise as <see cref="MyCustomValidators.Sort{T}"/>
        /// with its defaults.
        /// </summary>
        public static IRuleBuilderOptions<T, string> Sort<T>(this IRuleBuilder<T, string> ruleBuilder, bool required)
            => ruleBuilder.Sort(allowEmptyStrings: !required);

        /// <summary>
        /// At most <paramref name="maxDepth"/> sort fields, each at most <paramref name="maxWidth"/>
        /// characters long.
        /// </summary>
        public static IRuleBuilderOptions<T, string> Sort<T>(this IRuleBuilder<T, string> ruleBuilder, bool allowEmptyString, int maxDepth, int maxWidth)
        {
            return ruleBuilder
                .Must(sortValue => IsValid(sortValue, allowEmptyString, maxDepth, maxWidth))
                .WithMessage("The format of the field is invalid.");
        }

        private static bool IsValid(string sortValue, bool allowEmptyString, int maxDepth, int maxWidth)
        {
            if (string.IsNullOrWhiteSpace(sortValue))
                return allowEmptyString;

            var fields = sortValue.Split(',');
            if (fields.Length > maxDepth || fields.Any(field => field.Trim().Split('.')[0].Length > maxWidth))
                return false;

            // Each field is at most maxWidth long plus ".desc" and the separators.
            var maxLength = fields.Length * (maxWidth + ".desc".Length + 3);
            return MyCustomValidators.ValidateSortFormat(sortValue, allowEmptyString, maxLength);
        }
    }
}
