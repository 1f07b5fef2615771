using System;

namespace Lanlavik.PV.Core.Economic.Supply
{
    /// <summary>
    /// Classe permettant de passer un mode de prix d'un composant à un autre via un notifier 
    /// </summary>
    public class ChangeHarvestPriceKindEventArgs : EventArgs
    {
        #region Properties

        /// <summary>
        /// Identifiant du mode de prix de récolte sélectionné 
        /// </summary>
        public short HarvestPriceKindId { get; set; }

        #endregion

    }
}
