using System;
using Lanlavik.PV.Common;

namespace Lanlavik.PV.Core.Supply.Phyto.EPhy
{
    /// <summary>
    /// Représente un gestionnaire de l'affichage de l'ePhy par défaut.
    /// </summary>
    public sealed class DefaultEPhyViewer : IEPhyViewer
    {
        #region Champs

        /// <summary>Motif à remplacer par le code du produit phyto dans l'url.</summary>
        public static readonly string SupplyCodePattern = "[%SupplyCode%]";
        #endregion

        #region Variables d'instances

        /// <summary>Url à ouvrir.</summary>
        private readonly string _url;

        /// <summary>Code de la SA à afficher.</summary>
        private readonly string _phytoCode;

        /// <summary>Gère les appels à des programmes externes.</summary>
        private readonly IProcessHelper _process;
        #endregion

        #region Constructeurs

        /// <summary>
        /// Initialise une nouvelle instance de la classe <see cref="DefaultEPhyViewer"/>.
        /// </summary>
        /// <param name="url">Url d'accès à l'EPhy.</param>
        /// <param name="phytoCode">Code de la SA à passer dans l'url.</param>
        /// <param name="process">Gère les appels à des programmes externes.</param>
        public DefaultEPhyViewer(string url, string phytoCode, IProcessHelper process)
        {
            _url = url;
            _phytoCode = phytoCode;
            _process = process;
        }
        #endregion

        #region Méthodes d'instances

        /// <see cref="IEPhyViewer.View" />
        public void View()
        {
            // The process helper opens the built address, so it must be a complete address that
            // this helper can start.
            string defaultEpipUrl = BuildCompleteUrl();
            _process.Start(defaultEpipUrl);
        }

        /// <summary>
        /// Renvoie l'url à ouvrir.
        /// </summary>
        /// <returns>Url de l'EPhy contenant le code de la SA.</returns>
        internal string BuildCompleteUrl()
        {
            // Every occurrence of the pattern is replaced, and the match is case-sensitive. An
            // address without the pattern is opened unchanged. Example: "…?code=[%SupplyCode%]"
            // with code 1234 gives "…?code=1234".
            return _url.Replace(SupplyCodePattern, _phytoCode);
        }
        #endregion
    }
}
