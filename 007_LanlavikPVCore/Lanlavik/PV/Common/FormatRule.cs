using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

namespace Lanlavik.PV.Common
{
    /// <summary>Formatting rules of the services: text made fit for a file name, text without accents. The PC-format
    /// conversions of the mobile synchronisation add their rules to the same class (partial, in this assembly).</summary>
    public partial class FormatRule
    {
        /// <summary>The text with each character a file name cannot hold (on any of the systems the files go to:
        /// \ / : * ? " &lt; &gt; | and the control characters) replaced by an underscore; null stays null.</summary>
        public static string SanitizeFileName(string fileName)
        {
            if (fileName == null)
                return null;

            char[] invalid = Path.GetInvalidFileNameChars().Concat(new[] { '\\', '/', ':', '*', '?', '"', '<', '>', '|' }).ToArray();
            var sanitized = new StringBuilder(fileName.Length);
            foreach (char c in fileName)
                sanitized.Append(char.IsControl(c) || Array.IndexOf(invalid, c) >= 0 ? '_' : c);
            return sanitized.ToString();
        }

        /// <summary>The text without its accents and other diacritics (é gives e, ç gives c); null stays null.</summary>
        public static string RemoveDiacritics(string text)
        {
            if (text == null)
                return null;

            string decomposed = text.Normalize(NormalizationForm.FormD);
            var result = new StringBuilder(decomposed.Length);
            foreach (char c in decomposed)
            {
                if (CharUnicodeInfo.GetUnicodeCategory(c) != UnicodeCategory.NonSpacingMark)
                    result.Append(c);
            }
            return result.ToString().Normalize(NormalizationForm.FormC);
        }
    }
}
