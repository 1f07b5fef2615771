// Stand-in for the maker's framework class Lanlavik.StringHelper.
namespace Lanlavik
{
    public static class StringHelper
    {
        public static bool IsNullOrEmpty(string value) => string.IsNullOrEmpty(value);

        /// <summary>Appends the message, on a line of its own when the builder already holds text; an empty message adds nothing.</summary>
        public static System.Text.StringBuilder AppendMessage(System.Text.StringBuilder builder, string message)
        {
            if (string.IsNullOrEmpty(message))
                return builder;
            if (builder.Length > 0)
                builder.AppendLine();
            return builder.Append(message);
        }

        /// <summary>True when both texts are the same but for case (two nulls are the same).</summary>
        public static bool EqualsIgnoreCase(this string value, string other) => string.Equals(value, other, System.StringComparison.OrdinalIgnoreCase);

        /// <summary>The text with every occurrence of a pattern removed (the text as it is when the pattern is empty).</summary>
        public static string RemoveTextPatternOccurences(string value, string pattern)
        {
            if (string.IsNullOrEmpty(value) || string.IsNullOrEmpty(pattern))
                return value;

            return value.Replace(pattern, string.Empty, System.StringComparison.Ordinal);
        }

        /// <summary>The text with the last occurrence of a part replaced (the text as it is when the part is not in it).</summary>
        public static string ReplaceLast(this string value, string oldValue, string newValue)
        {
            if (string.IsNullOrEmpty(value) || string.IsNullOrEmpty(oldValue))
                return value;

            int index = value.LastIndexOf(oldValue, System.StringComparison.Ordinal);
            return index < 0 ? value : value.Substring(0, index) + newValue + value.Substring(index + oldValue.Length);
        }
    }
}
