using System;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Localization;

namespace Lanlavik.PV.Core.Supply.Phyto.EPhy
{
    /// <summary>
    /// Représente l'usine à gestionnaires de l'affichage de l'ePhy.
    /// </summary>
    public sealed class EPhyViewerFactory
    {
        #region Variables d'instances

        /// <summary>Code du pays.</summary>
        private readonly string _country;

        /// <summary>Url d'accès à l'EPhy.</summary>
        private readonly string _url;

        /// <summary>Code de la SA à afficher.</summary>
        private readonly string _phytoCode;

        /// <summary>Langue d'utilisation des données de l'utilisateur</summary>
        private readonly string _language;

        #endregion

        #region Constructeurs

        /// <summary>
        /// Initialise une nouvelle instance de la classe <see cref="EPhyViewerFactory"/>.
        /// </summary>
        /// <param name="url">Url d'accès à l'EPhy.</param>
        /// <param name="phytoCode">Code de la SA à passer dans l'url.</param>
        /// <param name="country">Code du pays.</param>
        /// <param name="language">Langue d'utilisation des données de l'utilisateur</param>
        public EPhyViewerFactory(string url, string phytoCode, string country, string language)
        {
            _url = url;
            _phytoCode = phytoCode;
            _country = country;
            _language = language;
        }

        #endregion

        #region Méthodes d'instances

        /// <summary>
        /// Crée un gestionnaire d'affichage de l'ePhy en fonction du pays.
        /// </summary>
        /// <returns>Un gestionnaire d'affichage de l'ePhy.</returns>
        public IEPhyViewer Create()
        {
            // Each viewer gets its own process helper instance.
            var process = new ProcessHelper();

            // Country codes are matched ignoring case; a null or unknown country falls through to
            // the default viewer, which substitutes the code into the address.
            if (string.Equals(_country, ManagedCountryList.Es, StringComparison.OrdinalIgnoreCase))
            {
                return new SpainEPhyViewer(_url, _phytoCode, process);
            }

            // Canada receives the language as well, because it chooses its fallback page by
            // language.
            if (string.Equals(_country, ManagedCountryList.Ca, StringComparison.OrdinalIgnoreCase))
            {
                return new CanadaEPhyViewer(_url, _phytoCode, _language, process);
            }

            return new DefaultEPhyViewer(_url, _phytoCode, process);
        }
        #endregion
    }
}
