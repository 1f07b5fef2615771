/*
 * List helpers that drop expired consents and turn strings into distinct typed values.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Lanlavik.PV.ExternalServices.ConsentTool
{
    public static class ConsentExtensionMethodsClass
    {
        public static List<ConsentWebDTO> RemoveExpiryConsents(this List<ConsentWebDTO> consents)
        {
            // A null ExpiryDate counts as never expiring. An expiry equal to the current UTC time
            // is kept.
            return consents.Where(consent => consent.ExpiryDate == null || consent.ExpiryDate >= DateTime.UtcNow).ToList();
        }

        /// <summary>
        /// Supports only Guid, int and string targets; any other T yields an empty list. Entries
        /// that fail to parse are skipped, so ["1","x","1"] as int gives [1].
        /// </summary>
        public static List<T> ParseAndDeduplicate<T>(this List<string> datas)
        {
            if (datas.Count == 0)
                return [];

            Type targetType = typeof(T);
            // The HashSet removes duplicate values after parsing.
            HashSet<T> result = [];

            foreach (var data in datas)
            {
                if (targetType == typeof(Guid) && Guid.TryParse(data, out var guidValue))
                {
                    result.Add((T)(object)guidValue);
                }
                else if (targetType == typeof(int) && int.TryParse(data, out var intValue))
                {
                    result.Add((T)(object)(intValue));
                }
                else if (targetType == typeof(string))
                {
                    result.Add((T)(object)data);
                }
            }

            return result.ToList();
        }
    }
}
