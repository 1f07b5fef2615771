using Lanlavik.PV.Common;

namespace Lanlavik.PV.Core.List
{
    /// <summary>
    /// Représente EventArgs de la notification de pied de <see cref="ClaimFooter"/>
    /// </summary>
    public sealed class ClaimFooterNotifierEventArgs : FooterNotifierEventArgs
    {
        /// <summary>
        /// Valeur assurée par la propriété <see cref="CancelAdd"/>
        /// </summary>
        private bool _cancelAdd;

        /// <summary>
        /// Obtient ou définit si l'utilisateur à décider d'annuler la création.
        /// </summary>
        public bool CancelAdd
        {
            // Handlers set this to stop the addition. Later handlers can reset it, and the last
            // value written wins.
            get { return this._cancelAdd; }
            set { this._cancelAdd = value; }
        }
    }
}
