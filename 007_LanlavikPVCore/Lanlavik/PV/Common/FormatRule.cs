using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using Lanlavik.Data;

namespace Lanlavik.PV.Common
{
    /// <summary>Formatting rules of the services: text made fit for a file name, text without accents, the format of a
    /// third's national identification or of a person's INSEE number. The PC-format
    /// conversions of the mobile synchronisation add their rules to the same class (partial, in this assembly).</summary>
    public partial class FormatRule
    {
        /// <summary>The current local time as a time stamp a file name can hold: year to second, digits only
        /// (yyyyMMddHHmmss), whatever the user's culture.</summary>
        public static string GetStrTimeStamp()
        {
            return DateTime.Now.ToString("yyyyMMddHHmmss", CultureInfo.InvariantCulture);
        }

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

        /// <summary>
        /// Checks the format of a national identification for the country of the third's postal address: in France
        /// (FR) a SIRET, 14 digits whose Luhn key is right. An empty identification, or one of a country whose format
        /// is not known here, is not checked. A wrong one adds the InputFormat error
        /// "Common.Message.NationalIdentificationFormatError" on NationalIdentification.
        /// </summary>
        public void CheckIdentificationFormat(string nationalIdentification, string countryCodeISO, BusinessResult businessResult)
        {
            if (string.IsNullOrWhiteSpace(nationalIdentification) || !string.Equals(countryCodeISO, "FR", StringComparison.OrdinalIgnoreCase))
                return;

            string siret = nationalIdentification.Replace(" ", string.Empty);
            bool isValid = siret.Length == 14 && siret.All(c => c >= '0' && c <= '9');
            if (isValid)
            {
                // Luhn: from the right, every second digit is doubled (less 9 past 9); the sum is a multiple of 10.
                int sum = 0;
                for (int i = 0; i < 14; i++)
                {
                    int digit = siret[13 - i] - '0';
                    if (i % 2 == 1)
                    {
                        digit *= 2;
                        if (digit > 9)
                            digit -= 9;
                    }
                    sum += digit;
                }
                isValid = sum % 10 == 0;
            }

            if (!isValid)
            {
                businessResult.Violations.Add(new Lanlavik.Data.Internal.BusinessViolation(BusinessErrorKindsPV.FieldRef.InputFormat,
                    "Common.Message.NationalIdentificationFormatError", null, "NationalIdentification", BusinessViolationLevel.Error));
            }
        }

        /// <summary>
        /// Checks the format of an INSEE number (a French person's registration number) for the country of the postal
        /// address: in France (FR) 13 digits (the department may be 2A or 2B, Corsica) and their two-digit key, 97 less
        /// the number modulo 97 (2A counted as 19, 2B as 18); the key may be left out. An empty number, or one of
        /// another country, is not checked. A wrong one adds the InputFormat error "Common.Message.InseeFormatError".
        /// </summary>
        public void CheckInseeFormat(string insee, string countryCodeISO, BusinessResult businessResult)
        {
            if (string.IsNullOrWhiteSpace(insee) || !string.Equals(countryCodeISO, "FR", StringComparison.OrdinalIgnoreCase))
                return;

            string number = insee.Replace(" ", string.Empty).ToUpperInvariant();
            bool isValid = number.Length == 13 || number.Length == 15;
            if (isValid)
            {
                string department = number.Substring(5, 2);
                string body = number.Substring(0, 13);
                if (department == "2A" || department == "2B")
                    body = body.Substring(0, 5) + (department == "2A" ? "19" : "18") + body.Substring(7);
                isValid = body.All(c => c >= '0' && c <= '9') && number.Substring(13).All(c => c >= '0' && c <= '9');
                if (isValid && number.Length == 15)
                {
                    long value = long.Parse(body, CultureInfo.InvariantCulture);
                    int key = int.Parse(number.Substring(13), CultureInfo.InvariantCulture);
                    isValid = key == 97 - (int)(value % 97);
                }
            }

            if (!isValid)
            {
                businessResult.Violations.Add(new Lanlavik.Data.Internal.BusinessViolation(BusinessErrorKindsPV.FieldRef.InputFormat,
                    "Common.Message.InseeFormatError", null, "Identification", BusinessViolationLevel.Error));
            }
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
