namespace Lanlavik.PV.Core.Supply.Phyto.EPhy
{
    /// <summary>
    /// Gère l'affichage de l'ePhy.
    /// </summary>
    public sealed class EPhyViewerManager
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
        /// Initialise une nouvelle instance de la classe <see cref="EPhyViewerManager"/>.
        /// </summary>
        /// <param name="url">Url d'accès à l'EPhy.</param>
        /// <param name="phytoCode">Code de la SA à passer dans l'url.</param>
        /// <param name="country">Code du pays.</param>
        /// <param name="language">Langue d'utilisation des données de l'utilisateur</param>
        public EPhyViewerManager(string url, string phytoCode, string country, string language)
        {
            _url = url;
            _phytoCode = phytoCode;
            _country = country;
            _language = language;
        }
        #endregion

        #region Méthodes d'instances

        /// <summary>
        /// Affiche l'ePhy.
        /// </summary>
        public void View()
        {
            // A null, empty or blank address skips viewing for every country, even Spain and
            // Canada, which build or fall back to their own addresses.
            if (string.IsNullOrWhiteSpace(_url))
            {
                return;
            }

            // A new factory and viewer are created on each call, so nothing is cached between
            // views.
            var viewerFactory = new EPhyViewerFactory(_url, _phytoCode, _country, _language);
            viewerFactory.Create()
                         .View();
        }
        #endregion
    }
}
