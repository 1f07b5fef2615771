using System;

using System.Windows;

using Lanlavik.PV.Common;

namespace Lanlavik.PV.Core.Referential
{
    public static class ReferentialPublicationHelper
    {
        /// <summary>
        /// Retourne si on utilise l'adresse de prod
        /// </summary>
        public static bool IsProdAddress(string address)
        {
            // Only addresses starting with this exact prefix count as production; the comparison
            // is culture-sensitive and case-sensitive, and a null address throws.
            if (address.StartsWith(@"https://app-ref-"))
            {
                return true;
            }

            return false;
        }
    }
}
