using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Third;

namespace Lanlavik.PV.Core.Third
{
    /// <summary>
    /// Classe définissant les règles de gestion concernant une adresse postale.
    /// </summary>
    public static class PostalAddressRule
    {
        /// <summary>
        /// Renseigner les propriétés par défaut d'une nouvelle adresse postale.
        /// </summary>
        /// <param name="newPostalAddress">La nouvelle adresse postale à renseigner.</param>
        /// <param name="countryCodeISO">Le code ISO du pays</param>
        public static void InitializeDefaultValues(PostalAddress newPostalAddress, string countryCodeISO)
        {
            // Throws on a null address. A null or empty countryCodeISO is copied as is.
            ParameterHelper.CheckNullParameter(newPostalAddress, "newPostalAddress");

            newPostalAddress.CountryCodeISO = countryCodeISO;
        }
    }
}
