using System;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Localization;

namespace Lanlavik.PV.Core.Supply.Phyto.EPhy
{
    /// <summary>
    /// Représente un gestionnaire de l'affichage de l'ePhy pour le Canada.
    /// </summary>
    public sealed class CanadaEPhyViewer : IEPhyViewer
    {
        #region Constantes

        /// <summary>
        /// Url de l'ePhy par défaut
        /// </summary>
        internal const string DefaultBaseEPhyUrl = @"https://pr-rp.hc-sc.gc.ca/ls-re";

        /// <summary>
        /// Url de l'ePhy par défaut en français
        /// </summary>
        internal const string DefaultFrEPhyUrl = @"https://pr-rp.hc-sc.gc.ca/ls-re/result-fra.php";

        /// <summary>
        /// Url de l'ePhy par défaut en anglais
        /// </summary>
        internal const string DefaultEnEPhyUrl = @"https://pr-rp.hc-sc.gc.ca/ls-re/result-eng.php";

        #endregion


        #region Variables d'instances

        /// <summary>Url d'accès à l'ePhy.</summary>
        private readonly string _url;

        /// <summary>Code de la SA à afficher.</summary>
        private readonly string _phytoCode;

        /// <summary>Langue d'utilisation des données de l'utilisateur</summary>
        private readonly string _language;

        /// <summary>Gère les appels à des programmes externes.</summary>
        private readonly IProcessHelper _process;

        #endregion


        #region Constructeurs

        /// <summary>
        /// Initialise une nouvelle instance de la classe <see cref="CanadaEPhyViewer"/>.
        /// </summary>
        /// <param name="url">Url d'accès à l'EPhy.</param>
        /// <param name="phytoCode">Code de la SA à passer dans l'url.</param>
        /// <param name="language">Langue d'utilisation des données de l'utilisateur</param>
        /// <param name="process">Gère les appels à des programmes externes.</param>
        public CanadaEPhyViewer(string url, string phytoCode, string language, IProcessHelper process)
        {
            _url = url;
            _phytoCode = phytoCode;
            _language = language;
            _process = process;
        }

        #endregion


        #region Méthodes d'instances

        /// <summary>
        /// Retourne l'URL d'accès à l'ePhy correspondant à la langue d'utilisation
        /// </summary>
        /// <returns>Url de l'ePhy par défaut</returns>
        internal string GetDefaultEPhyUrl()
        {
            // Any language other than English, including null or empty, falls back to the French
            // page; the comparison ignores case.
            if (string.Equals(_language, ManagedLanguageList.En, StringComparison.OrdinalIgnoreCase))
            {
                return DefaultEnEPhyUrl;
            }

            return DefaultFrEPhyUrl;
        }

        /// <see cref="IEPhyViewer.View" />
        public void View()
        {
            // A null, empty or blank code opens the language-specific search page and ignores the
            // configured address entirely.
            if (string.IsNullOrWhiteSpace(_phytoCode))
            {
                // L'ePhy n'ayant pas de champ de recherche on ouvre donc simplement la page d'accueil
                _process.Start(GetDefaultEPhyUrl());
            }
            else
            {
                // Délègue le process au viewer par défaut.
                new DefaultEPhyViewer(_url, _phytoCode, _process).View();
            }
        }

        #endregion
    }
}
