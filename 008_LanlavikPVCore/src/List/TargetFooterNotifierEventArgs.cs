using Lanlavik.PV.Common;
using Lanlavik.PV.Common.List.Target;

namespace Lanlavik.PV.Core.List
{
    /// <summary>
    /// Représente EventArgs de la notification de pied de <see cref="TargetFooter"/>
    /// </summary>
    public sealed class TargetFooterNotifierEventArgs : FooterNotifierEventArgs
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

        /// <summary>
        /// Type d'objectif
        /// </summary>
        public TargetKinds TargetKinds
        {
            // Tells handlers which kind of target the footer is working on.
            get;
            set;
        }
    }
}
