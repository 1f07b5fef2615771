using System;

namespace Lanlavik.PV.Core.Economic.Supply
{
    /// <summary>
    /// Classe permettant de passer un mode de prix d'un composant à un autre via un notifier 
    /// </summary>
    public class ChangeSupplyPriceKindEventArgs : EventArgs
    {
        #region Properties

        /// <summary>
        /// Identifiant du mode de prix d'approvisionnement sélectionné 
        /// </summary>
        public int SupplyPriceKindId { get; set; }

        #endregion

    }
}
