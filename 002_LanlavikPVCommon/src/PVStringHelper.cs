namespace Lanlavik.PV.Common
{
    /// <summary>Text helpers of the product (the cadastral plot rule cuts imported values to their column lengths with it).</summary>
    public static class PVStringHelper
    {
        /// <summary>The text cut to at most maxLength characters; null stays null.</summary>
        public static string Trunc(string value, int maxLength)
        {
            if (value == null || value.Length <= maxLength)
                return value;
            return value.Substring(0, maxLength);
        }

        /// <summary>The text without its accents and other diacritics (é gives e, ç gives c), as the lookups compare what
        /// the user types with their items; null stays null.</summary>
        public static string RemoveDiacritics(this string value)
        {
            if (value == null)
                return null;
            string decomposed = value.Normalize(System.Text.NormalizationForm.FormD);
            var result = new System.Text.StringBuilder(decomposed.Length);
            foreach (char c in decomposed)
            {
                if (System.Globalization.CharUnicodeInfo.GetUnicodeCategory(c) != System.Globalization.UnicodeCategory.NonSpacingMark)
                    result.Append(c);
            }
            return result.ToString().Normalize(System.Text.NormalizationForm.FormC);
        }

        /// <summary>True when the text holds a character XML 1.0 does not allow (control characters, lone surrogates).</summary>
        public static bool HasXmlProhibitedChar(this string value)
        {
            if (string.IsNullOrEmpty(value))
                return false;
            for (int index = 0; index < value.Length; index++)
            {
                if (IsProhibitedAt(value, index, out bool isPair))
                    return true;
                if (isPair)
                    index++;
            }
            return false;
        }

        /// <summary>The text with each character XML 1.0 does not allow replaced by a space; null stays null.</summary>
        public static string ReplaceXmlProhibitedChars(string value)
        {
            if (!HasXmlProhibitedChar(value))
                return value;
            var builder = new System.Text.StringBuilder(value.Length);
            for (int index = 0; index < value.Length; index++)
            {
                if (IsProhibitedAt(value, index, out bool isPair))
                {
                    builder.Append(' ');
                    continue;
                }
                builder.Append(value[index]);
                if (isPair)
                {
                    builder.Append(value[++index]);
                }
            }
            return builder.ToString();
        }

        private static bool IsProhibitedAt(string value, int index, out bool isPair)
        {
            isPair = false;
            char current = value[index];
            if (char.IsHighSurrogate(current))
            {
                isPair = index + 1 < value.Length && char.IsLowSurrogate(value[index + 1]);
                return !isPair;
            }
            return !System.Xml.XmlConvert.IsXmlChar(current);
        }
    }
}
